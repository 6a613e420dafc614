/*
 * Actions or events reported for a Vmdc view; Unknown is the default value 0.
 */
namespace Dravavik.Common.UI.Helpers
{
    public enum VmdcViewActions
    {
        Unknown,Loaded,Closed,InitState,WindowMaximized,Close
    }
}
