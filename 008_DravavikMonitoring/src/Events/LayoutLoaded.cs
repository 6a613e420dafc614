/*
 * Declares an empty internal class with no members or state.
 */
namespace Dravavik.Monitoring.Events;

internal class LayoutLoaded
{
}
