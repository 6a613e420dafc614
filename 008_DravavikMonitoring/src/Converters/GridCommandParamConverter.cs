/*
 * Closes the shared view-command parameter converter base over GridVm and DraggableResource,
 * adding no members of its own.
 */
using System.Collections.Concurrent;
using Dravavik.Common.UI.Converters;
using Dravavik.Common.UI.Helpers;
using Dravavik.Monitoring.ViewModels;

namespace Dravavik.Monitoring.Converters;

internal class GridCommandParamConverter : ViewCommandParamConverterBase<GridVm, DraggableResource>
{
}
