/*
 * Exports the control's chart: ChartGrid is saved as NVR.png in the downloads folder, and that
 * file's path is handed onward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Chart;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Services;
using Dravavik.Dashboard.Helper;

namespace Dravavik.Dashboard.Controls;

public partial class ServerRamGaugeControl : UserControl
{
    public ServerRamGaugeControl()
    {
        InitializeComponent();
    }
    private void buttonExportHTML_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string imagePath = HTMLReportHelper.GetImagefromControl(FileService.GetDownloadsFolderPath() + "NVR.png", ChartGrid);
            // If no command is bound, the image file is still written but nothing takes its path.
            buttonExportHTMLHidden.Command?.Execute(imagePath);
        }
        catch (Exception ex)
        {
            _ = ex.Message.ToString();
        }
    }
}
