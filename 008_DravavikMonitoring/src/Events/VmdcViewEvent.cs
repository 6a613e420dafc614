using Prism.Events;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Tells the monitoring windows what happened to a VMDC view (maximized, closed).
/// </summary>
public class VmdcViewEvent : PubSubEvent<VmdcViewActions>
{
}
