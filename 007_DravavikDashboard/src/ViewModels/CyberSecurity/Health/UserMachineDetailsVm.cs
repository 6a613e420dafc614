/*
 * A plain data item pairing a machine's id and name with a sign-out command set by its creator.
 */
using System.Windows.Input;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Health
{
    public class UserMachineDetailsVm
    {
        public string MachineId { get; set; }
        public string MachineName { get; set; }
        public ICommand SignoutCommand { get; set; }
    }
}
