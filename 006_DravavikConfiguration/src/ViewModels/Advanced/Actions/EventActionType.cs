/*
 * Event action states: On, which is 0 and the default, and Off, which is 1.
 */
namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    public enum EventActionType
    {
        On,
        Off,
    }
}
