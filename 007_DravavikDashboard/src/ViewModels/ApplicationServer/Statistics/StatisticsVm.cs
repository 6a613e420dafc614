/*
 * Hosts two chart widgets, cameras by model and cameras by recorder, which are built once in the
 * constructor from the resource and file services. Each lifecycle call is forwarded to every
 * widget in list order. Load and CleanUp run the base first, while Dispose runs the widgets first.
 */
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

namespace Dravavik.Dashboard.ViewModels.ApplicationServer.Statistics
{
    /// <summary>
    /// Statistics tab of the application server: cameras by model, and cameras by recorder.
    /// </summary>
    public class StatisticsVm : BaseVm
    {
        public StatisticsVm(IDashboardService dashboardService, IResourceService resourceService, INotificationService notificationService, IFileService fileService)
        {
            Header = DashboardConstants.Statistics;
            WidgetVms = new List<WidgetVm>
            {
                new CameraDistribution(resourceService, fileService),
                new NvrAndCamera(resourceService, fileService),
            };
        }

        public List<WidgetVm> WidgetVms { get; }

        public override void Load()
        {
            base.Load();
            WidgetVms.ForEach(v => v.Load());
        }

        public override void CleanUp()
        {
            base.CleanUp();
            WidgetVms.ForEach(v => v.CleanUp());
        }

        public override void Dispose()
        {
            // Widgets are disposed before the base, so their resources are released while this
            // view model is still intact.
            WidgetVms.ForEach(v => v.Dispose());
            base.Dispose();
        }
    }
}
