/*
 * Dialog view model for choosing a secured or unsecured connection for one NVR. Each command
 * writes Secured on the linked NvrDeviceDetailsVm, sets CanSelect to true and runs CloseCommand.
 * Both NvrDeviceDetailsVm and CloseCommand must be assigned before either command executes.
 */
using Prism.Commands;
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
    public class SelectIpAddressDialogVm
    {
        public NvrDeviceDetailsVm NvrDeviceDetailsVm { get; set; }
        private ICommand _unSecuredCommand;

        public ICommand UnSecuredCommand => _unSecuredCommand ?? (_unSecuredCommand = new DelegateCommand(() =>
        {
            this.NvrDeviceDetailsVm.Secured = false;
            CanSelect = true;
            CloseCommand.Execute(null);
        }));

        private ICommand _SecuredCommand;
        public ICommand SecuredCommand => _SecuredCommand ?? (_SecuredCommand = new DelegateCommand(() =>
        {
            // The chained assignment sets CanSelect to true first, then copies that true into
            // Secured.
            this.NvrDeviceDetailsVm.Secured = CanSelect = true;
            CloseCommand.Execute(null);
        }));

        public bool CanSelect { get; set; }
        public ICommand CloseCommand { get; set; }
    }
}
