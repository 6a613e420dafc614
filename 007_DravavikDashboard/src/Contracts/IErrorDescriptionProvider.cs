/*
 * Declares a contract that returns an error string for an event type string.
 */
namespace Dravavik.Dashboard.Contracts
{
    public interface IErrorDescriptionProvider
    {
        string GetError(string eventType);
    }
}
