using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Converters;

namespace Dravavik.Monitoring.Converters;

/// <summary>
/// Binds the tab strip's detach command to the selected tab's view and the strip that holds it.
/// </summary>
internal class DetachViewCommandParamConverter : ViewCommandParamConverterBase<IDetachableView, IViewContainer>
{
}
