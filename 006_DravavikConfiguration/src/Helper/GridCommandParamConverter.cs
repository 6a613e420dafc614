using Dravavik.Common.UI.Converters;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Resources.Views;

namespace Dravavik.Configuration.Helper;

/// <summary>
/// Builds the parameter that the views page's SelectLayoutCommand takes from a catalogue entry: its grid (no resource
/// is dropped on the catalogue).
/// </summary>
public class GridCommandParamConverter : ViewCommandParamConverterBase<GridVm, DraggableResource>
{
}
