/*
 * Feeds a dashboard widget that shows how cameras are spread across NVR servers, and exports that
 * list. The constructor subscribes to the latest pair of NVR and device lists. It groups NVRs by
 * endpoint host and counts the devices whose parent is each group's first NVR. On the UI scheduler
 * it replaces NvrAndCameraDistributions with the result and gives each row a colour group.
 * ExecuteExportCommand and ExecuteHTMLExportCommand read that collection to build an Excel
 * workbook or an HTML page and hand it to the file service, while Dispose ends the subscription.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml.ExtendedProperties;
using Prism.Ioc;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Extensions;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services;
using Dravavik.Common.Utilities;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;
using Dravavik.Dashboard.Helper;

namespace Dravavik.Dashboard.ViewModels.ApplicationServer.Statistics
{
    public class NvrAndCamera : WidgetVm
    {
        /// <summary>
        /// Serves as the summary sheet name and its first header label. It is also the non-empty
        /// marker that switches the header and content helpers to their three-column layout.
        /// </summary>
        const string All = "All";
        const string NVRName = "NVR Name";
        const string NVRCameraCount = "NVR Camera Count";
        IFileService _fileService;
        ObservableCollection<CameraModelInfo> _nvrAndCameraDistributions = new ObservableCollection<CameraModelInfo>();
        public ObservableCollection<CameraModelInfo> NvrAndCameraDistributions
        {
            get => _nvrAndCameraDistributions;
            set => SetProperty(ref _nvrAndCameraDistributions, value);
        }

        int _totalCount;
        public int TotalCount
        {
            get => _totalCount;
            set => SetProperty(ref _totalCount, value);
        }

        /// <summary>
        /// Row cursor used by AddExcelContent; each call resets it to 2 so data starts beneath the
        /// header in row 1.
        /// </summary>
        int count = 2;

        IDisposable? _subscription;

        public NvrAndCamera(IResourceService resourceService, IFileService fileService)
        {
            _fileService = fileService;

            // CombineLatest emits only once both streams have produced a value, then again
            // whenever either changes, so each update pairs the newest NVR list with the newest
            // device list.
            _subscription = resourceService.NvrStream
            .CombineLatest(resourceService.DevicesStream)
            .ObserveOn(RxApp.MainThreadScheduler!)
            .Subscribe(s =>
            {
                var (nvrs, devices) = s;

                if (nvrs != null && devices != null)
                {
                    // Any exception while building the rows is swallowed; if the query throws,
                    // Clear is never reached and the previous rows stay on screen.
                    try
                    {
                        var listNvrs = nvrs
                        .Where(v => v != null && v.ServerSubType == ServerSubType.NVR && !string.IsNullOrWhiteSpace(v.EndPoint?.Host))
                        .ToList();

                        var listDevices = devices
                        .Where(k => k != null)
                        .ToList();

                        var nvrCameraCounts = listNvrs
                        .GroupBy(v => v.EndPoint.Host)
                        .Select(v => new CameraModelInfo
                        {
                            ModelName = v.Key + " - " + (v.FirstOrDefault()?.Name ?? "NVR"),
                            ModelCount = listDevices
                            .Where(x => x.ParentId == v.FirstOrDefault()?.Id)
                            .GroupBy(r => r.Model)
                            .Select(w => w.Count())
                            .Sum()
                        })
                        .ToList();

                        NvrAndCameraDistributions.Clear();
                        // TotalCount is the number of host rows, not the number of cameras.
                        TotalCount = nvrCameraCounts.Count;
                        NvrAndCameraDistributions.AddRange(nvrCameraCounts);
                    }
                    catch (Exception) { }
                }
                // Runs even when either list is null, renumbering whatever rows are present. Group
                // cycles 0 to 9, so the twelfth row gets 1. The HTML export uses this value to
                // index ColorConstants.colorsInfo.
                int counter = 0;
                foreach (var item in NvrAndCameraDistributions)
                {
                    item.Group = counter;
                    counter++;
                    if (counter == 10)
                    {
                        counter = 0;
                    }
                }
            });
        }

        static IEnumerable<int> GetRandomNumbers(int count)
        {
            var rand = new Random();

            for (int i = 0; i < count; i++)
            {
                yield return rand.Next(1, 11);
            }
        }

        /// <summary>
        /// Builds an All sheet holding every row, then one sheet per distinct sheet name, and saves
        /// the workbook through the file service under a name stamped to the minute.
        /// </summary>
        void ExportExcel()
        {
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    var allWorksheet = workbook.Worksheets.Add(All);
                    AddExcelHeader(allWorksheet, All);
                    allWorksheet.RangeUsed().SetAutoFilter(true);
                    AddExcelContent(allWorksheet, NvrAndCameraDistributions.ToList(), All);

                    // The sheet name is the upper-cased label made valid for Excel, so labels that
                    // reduce to the same sheet name share one sheet. Only cancellation
                    // exceptions are caught below, so any other error leaves this method.
                    var perCategoryList = NvrAndCameraDistributions
                    .GroupBy(a => ExcelSheetName.Valid(a.ModelName.ToUpperInvariant()))
                    .Select(group => new
                    {
                        SheetName = group.Key,
                        Data = group.OrderBy(x => x.ModelCount)
                    })
                    .OrderBy(group => group.Data.First().ModelName.ToUpperInvariant())
                    .ToList();

                    // Sheets are added in order of the upper-cased name of each group's
                    // lowest-count row, since Data is sorted by ModelCount before First is taken.
                    foreach (var item in perCategoryList)
                    {

                        var nvrWorksheet = workbook.Worksheets.Add(item.SheetName);
                        AddExcelHeader(nvrWorksheet);
                        nvrWorksheet.RangeUsed().SetAutoFilter(true);
                        AddExcelContent(nvrWorksheet, item.Data.ToList());
                    }

                    _fileService.SaveWorkbookAs(new FileDetails
                    {
                        Name = $"Dashboard_Appserver_NVRs_and_Cameras_Distribution_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx",
                    }, workbook);
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException) { }
        }

        /// <summary>
        /// Any non-empty param gives the three-column summary header, with the All label in A1
        /// whatever param holds; an empty param gives the two-column header.
        /// </summary>
        void AddExcelHeader(IXLWorksheet worksheet, string param = "")
        {
            if (!string.IsNullOrEmpty(param))
            {
                worksheet.Cell("A1").Value = All;
                worksheet.Cell("B1").Value = NVRName;
                worksheet.Cell("C1").Value = NVRCameraCount;
            }
            else
            {
                worksheet.Cell("A1").Value = NVRName;
                worksheet.Cell("B1").Value = NVRCameraCount;
            }
        }
        /// <summary>
        /// Follows the same layout choice as AddExcelHeader. With a non-empty param, ModelName goes
        /// to both A and B and ModelCount to C; otherwise the name goes to A and the count to B.
        /// Rows follow list order from row 2.
        /// </summary>
        void AddExcelContent(IXLWorksheet worksheet, List<CameraModelInfo> deviceinfo, string param = "")
        {

            if (string.IsNullOrEmpty(param))
            {
                count = 2;
                for (int i = 0; i < deviceinfo.Count; i++)
                {
                    var item = deviceinfo[i];
                    worksheet.Cell($"A{count}").Value = item.ModelName;
                    worksheet.Cell($"B{count}").Value = item.ModelCount;
                    count++;
                }
            }
            else
            {
                count = 2;
                for (int i = 0; i < deviceinfo.Count; i++)
                {
                    var item = deviceinfo[i];
                    worksheet.Cell($"A{count}").Value = item.ModelName;
                    worksheet.Cell($"B{count}").Value = item.ModelName;
                    worksheet.Cell($"C{count}").Value = item.ModelCount;
                    count++;
                }
            }
        }

        public override void ExecuteExportCommand(string format)
        {
            // The comparison is exact and case-sensitive; any other format string does nothing.
            if (format == "XLS")
            {
                ExportExcel();
            }
        }

        public override async void ExecuteHTMLExportCommand(string chartImageInBase64)
        {
            string content = string.Empty;
            // Any failure while building or saving the page is swallowed, so nothing reaches the
            // caller and no file is written.
            try
            {
                // Placeholders: {0} is the title, {1} and {2} are the column headings, and {3} is
                // the chart image, inserted as the img src exactly as passed in.
                var TableBodyStart = "<html><head></head><body><div style = \"margin:15px;\" ><h2>  </ h2 > {0} <table><thead><tr><th>{1}</th><th> {2} </th></tr></thead><tbody><tr><td><img src ='{3}' /></td>";
                var TableBodyFinalStart = string.Format(TableBodyStart, "NVRs and Cameras Distribution", "Graph", "NVRs", chartImageInBase64);

                var TableBodycustom = "<td><span style=\"background-color:{0};box-shadow: 0px 0px 8px 0px {1}; height:12px;width:12px;border-radius:50%;display:inline-block;margin-right:10px;\"></span><span> {2}</span></td><td style =\"padding-left:15px;\"> {3} </td>";
                StringBuilder sb = new StringBuilder();

                sb = sb.Append(TableBodyFinalStart);
                sb = sb.Append("<table><tbody><tr>");
                foreach (var item in NvrAndCameraDistributions)
                {
                    sb = sb.Append("<td><table><tbody><tr><td>");
                    // Each row becomes a legend cell: a dot coloured by the row's Group, then its
                    // name and camera count.
                    sb.Append(string.Format(TableBodycustom, ColorConstants.colorsInfo[item.Group], ColorConstants.colorsInfo[item.Group], item.ModelName, item.ModelCount));
                }
                sb = sb.Append("</tr></tbody></table>");
                sb = sb.Append("</table>");
                content = sb.ToString();
                _fileService.SaveTextAs(new FileDetails
                {
                    Content = content,
                    Name = $"Dashboard_Appserver_NVRs_and_Cameras_Distribution_{DateTime.Now:yyyy.MM.dd_HH.mm}.html"
                });
            }
            catch (Exception) { }
        }



        /// <summary>
        /// Empties the shown rows and resets the total before the base cleanup runs; the stream
        /// subscription is not touched here.
        /// </summary>
        public override void CleanUp()
        {
            NvrAndCameraDistributions.Clear();
            TotalCount = 0;
            base.CleanUp();
        }

        /// <summary>
        /// Disposing the subscription stops further updates; setting it to null makes a second
        /// Dispose skip it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _subscription?.Dispose();
            _subscription = null;
        }
    }
}
