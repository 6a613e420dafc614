/*
 * Change kinds Changed, Deleted, Initialized and New, numbered 0 to 3.
 */
namespace Dravavik.Configuration.Models
{
    public enum Operation
    {
        Changed,
        Deleted,
        Initialized,
        New
    }
}
