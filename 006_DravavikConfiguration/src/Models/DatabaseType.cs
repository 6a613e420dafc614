/*
 * Database origin, External or ValnebexProvided; External is the default value.
 */
namespace Dravavik.Configuration.Models
{
    public enum DatabaseType
    {
        External,
        ValnebexProvided
    }
}
