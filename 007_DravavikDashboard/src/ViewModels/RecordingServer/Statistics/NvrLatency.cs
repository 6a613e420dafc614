/*
 * A dashboard widget that loads an NVR's latency samples into GraphInfoList and exports them to
 * Excel or HTML through the file service. LoadResources replaces the graph points on each call,
 * and the Excel export reads whatever GraphInfoList holds at that moment. The Excel export writes
 * an "All" sheet, then one sheet per case-insensitive category. The HTML export wraps a chart
 * image supplied by the caller.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using System.Windows;
using System.Text;
using Dravavik.Common.Models;
using System.Threading.Tasks;
using Dravavik.Common.Extensions;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics
{
    public class NvrLatency : WidgetVm
    {
        private const string All = "All";
        private const string Minutes = "Minutes";
        private const string LatencyMS = "Latency MS";

        public string Header { get; set; }
        private string NVRId = string.Empty;
        private IDashboardService dashboardService;
        IFileService _fileService;
        /// <summary>
        /// Next worksheet row to write. It starts at 2 because row 1 holds the header, and
        /// AddExcelContent resets it on every call.
        /// </summary>
        int count = 2;

        public NvrLatency(IDashboardService dashboardService, StatisticsItemVm contentVm, IFileService fileService)
        {
            Header = "NVR Latency";
            this.NVRId = contentVm.NvrId.ToString();
            this._fileService = fileService;
            this.dashboardService = dashboardService;
            ServerCPUValue = 10;
        }

        public override void Load()
        {
            LoadResources();
        }

        /// <summary>
        /// This is async void, so callers cannot await it or catch its exceptions. The sampleType
        /// argument is not read.
        /// </summary>
        public async void LoadResources(string sampleType = "")
        {
            // The list is cleared before the await, so the graph stays empty while the fetch runs
            // and also when the service returns null.
            GraphInfoList.Clear();
            List<GraphInfo> tempInfo = new List<GraphInfo>();
            var samplingInfo = await dashboardService.GetDashboardSampling(1, NVRId, 10001);
            if (samplingInfo == null)
            {
                return;
            }
            double minutesCount = 0;
            foreach (var samples in samplingInfo)
            {
                samples.SampleTime.ToLocalTime();
                // Each sample becomes a point whose first GraphInfo argument is its zero-based
                // position ("0", "1", "2"…), with the value rounded to two decimals, e.g. 12.3456
                // becomes 12.35.
                tempInfo.Add(new GraphInfo(minutesCount.ToString(), Math.Round(Convert.ToDouble(samples.SampleValue), 2)) { Title = "ms" });
                minutesCount++;
            }
            // Points are built off the UI thread and added to the bound list in one batch on the
            // dispatcher. Without a running Application, nothing is added.
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                GraphInfoList.AddRange(tempInfo);
            });
        }

        public double ServerCPUValue { get; set; }

        /// <summary>
        /// Only the exact string "XLS" starts an export; any other format does nothing.
        /// </summary>
        public override void ExecuteExportCommand(string format)
        {
            if (format == "XLS")
            {
                ExportExcel();
            }
        }

        private async void ExportExcel()
        {
            // Cancellation exceptions are swallowed here; any other exception escapes this async
            // void method.
            try
            {
                // Create a new Excel file.
                using (var workbook = new XLWorkbook())
                {
                    // Add a new worksheet to the workbook.
                    var worksheet = workbook.Worksheets.Add(All);
                    AddExcelHeader(worksheet, All);
                    // At this point RangeUsed covers only the header row, so the filter is set on
                    // the headers before the data rows are written.
                    worksheet.RangeUsed().SetAutoFilter(true);
                    AddExcelContent(worksheet, GraphInfoList.ToList(), All);
                    // Categories are grouped ignoring case, and each group becomes its own sheet.
                    // Rows within a group are sorted by value, and groups are ordered by their
                    // upper-cased key.
                    var groupedData = GraphInfoList
                        .GroupBy(a => a.Category.ToUpperInvariant())
                        .Select(group => new { SheetName = group.Key, Data = group.OrderBy(x => x.Value) })
                        .OrderBy(group => group.Data.First().Category.ToUpperInvariant());
                    foreach (var deviceGroup in groupedData)
                    {
                        worksheet = workbook.Worksheets.Add(deviceGroup.SheetName);
                        AddExcelHeader(worksheet);
                        worksheet.RangeUsed().SetAutoFilter(true);
                        AddExcelContent(worksheet, deviceGroup.Data.ToList());
                    }
                    // The file name carries a timestamp to the minute, so two exports within the
                    // same minute produce the same name.
                    _fileService.SaveWorkbookAs(new FileDetails { Name = $"Dashboard_NVR_NVR_Latency_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx" }, workbook);
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Any non-empty param gives the three-column "All" header. An empty param gives the
        /// two-column per-group header.
        /// </summary>
        private void AddExcelHeader(IXLWorksheet worksheet, string param = "")
        {
            if (!string.IsNullOrEmpty(param))
            {
                worksheet.Cell("A1").Value = All;
                worksheet.Cell("B1").Value = Minutes;
                worksheet.Cell("C1").Value = LatencyMS;
            }
            else
            {
                worksheet.Cell("A1").Value = Minutes;
                worksheet.Cell("B1").Value = LatencyMS;
            }
        }
        /// <summary>
        /// With a param, columns A and B both receive Category and column C receives Value. Without
        /// one, A gets Category and B gets Value. Rows start at 2 either way.
        /// </summary>
        private void AddExcelContent(IXLWorksheet worksheet, List<GraphInfo> deviceinfo, string param = "")
        {
            count = 2;
            if (string.IsNullOrEmpty(param))
            {
                for (int i = 0; i < deviceinfo.Count; i++)
                {
                    var nvr = deviceinfo[i];
                    worksheet.Cell($"A{count}").Value = nvr.Category;
                    worksheet.Cell($"B{count}").Value = nvr.Value;
                    count++;
                }
            }
            else
            {
                for (int i = 0; i < deviceinfo.Count; i++)
                {
                    var nvr = deviceinfo[i];
                    worksheet.Cell($"A{count}").Value = nvr.Category;
                    worksheet.Cell($"B{count}").Value = nvr.Category;
                    worksheet.Cell($"C{count}").Value = nvr.Value;
                    count++;
                }
            }
        }
        public override void ExecuteHTMLExportCommand(string chartImageInBase64)
        {
            string html = string.Empty;
            try
            {
                string chartTableTopPart = "<html><head></head><body><div style=\"margin:15px;\"><h2>{0}</h2> <table><thead><tr><th>{1}</th><th>{2}</th></tr></thead><tbody><tr><td><img src={3}></td><td><table><tbody><tr>";
                // Placeholders {0}–{3} take the title, the two column headings, and the caller's
                // base64 chart image as the img source.
                string chartTopContentHTML = string.Format(chartTableTopPart, "NVR Latency", "NVR", "Latency", chartImageInBase64);

                StringBuilder sb = new StringBuilder(
                chartTopContentHTML);
                html = sb.Append("</table>").ToString();

                // Any exception while building or saving is caught and ignored, so a failed HTML
                // export gives no feedback.
                _fileService.SaveTextAs(new FileDetails { Content = html, Name = $"Dashboard_NVR_Latency_{DateTime.Now:yyyy.MM.dd_HH.mm}.html" });
            }
            catch (Exception) { }
        }
    }
}
