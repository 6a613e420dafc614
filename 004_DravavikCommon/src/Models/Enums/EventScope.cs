/*
 * Visibility scope of an event; Public is 0 and so the default.
 */
namespace Dravavik.Common.Models.Enums
{
    public enum EventScope
    {
        Public,
        System,
        Private,
    }
}
