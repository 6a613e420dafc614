/*
 * Carries a chosen export item and the command that runs the export, plus two fixed string values.
 */
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices
{
    public class CameraAndDevicesExportVm
    {
        public const string HTML = "html";

        public string ExportItem { get; set; }

        public ICommand ExportCommand { get; set; }

        public string Excel = "Excel";
    }
}
