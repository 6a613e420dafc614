/*
 * Lets a layout picker report its outcome through one event. The select command raises OnSelection
 * with the first item of its parameter, the chosen grid, and the cancel command raises it with
 * null, so subscribers read null as a cancel. Both commands are built on first access and then
 * reused.
 */
using Prism.Commands;
using System;
using System.Windows.Input;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Monitoring.ViewModels;

internal class OverlayLayoutVm
{
    private ICommand _selectLayoutCommand;
    private DelegateCommand _cancelCommand;
    public CatalogueVm CatalogueVm { get; set; } = new CatalogueVm();

    public event EventHandler<GridVm?> OnSelection;

    public ICommand SelectLayoutCommand
    {
        get
        {
            return _selectLayoutCommand ??= new DelegateCommand<ViewCommandParameter<GridVm, DraggableResource>>(ExecuteCommandName);
        }
    }

    private void ExecuteCommandName(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
    {
        this.OnSelection?.Invoke(this, viewCommandParameter.Item1);
    }

    public DelegateCommand CancelCommand
    {
        get
        {
            return _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand);
        }
    }

    private void ExecuteCancelCommand()
    {
        OnSelection?.Invoke(this, null);
    }
}
