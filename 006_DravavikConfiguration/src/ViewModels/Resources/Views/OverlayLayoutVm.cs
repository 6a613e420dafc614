/*
 * Offers the layout catalogue for selection and reports the result through OnSelection. A chosen
 * grid is passed as the event argument. Cancelling raises the same event with null, so handlers
 * treat null as a cancel. Both commands are created on first access.
 */
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Helpers;

using Prism.Commands;

using System;
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    public class OverlayLayoutVm
    {
        public CatalogueVm CatalogueVm { get; set; } = new CatalogueVm();

        ICommand _selectLayoutCommand;

        public ICommand SelectLayoutCommand => _selectLayoutCommand
            ?? (_selectLayoutCommand = new DelegateCommand<ViewCommandParameter<GridVm, DraggableResource>>(ExecuteSelectLayoutCommand));

        /// <summary>
        /// Only Item1, the selected GridVm, is passed on; the DraggableResource part of the
        /// parameter is not used here.
        /// </summary>
        void ExecuteSelectLayoutCommand(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
        => OnSelection?.Invoke(this, viewCommandParameter.Item1);

        DelegateCommand _cancelCommand;

        public DelegateCommand CancelCommand => _cancelCommand
            ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

        void ExecuteCancelCommand()
        => OnSelection?.Invoke(this, null);

        public event EventHandler<GridVm> OnSelection;
    }
}
