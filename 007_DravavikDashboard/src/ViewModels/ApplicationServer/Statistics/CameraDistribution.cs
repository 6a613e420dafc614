/*
 * Tallies cameras by model name for a dashboard widget and exports the tally as an HTML page or an
 * Excel workbook. Each device list from the resource service's stream rebuilds CameraDistributions
 * on the UI dispatcher and assigns every entry a colour group. The HTML export reads that colour
 * group and the name and count fields. The Excel export writes a combined sheet plus one sheet per
 * case-insensitive model name. Dispose ends the stream subscription, so later device lists no
 * longer change the collection.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Text;
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;
using Dravavik.Common.Helpers;
using Dravavik.Dashboard.Helper;

namespace Dravavik.Dashboard.ViewModels.ApplicationServer.Statistics;

public class CameraDistribution : WidgetVm
{
    private const string All = "All";
    private const string CameraModels = "Camera Models";
    private const string CameraCount = "Camera Count";
    readonly IFileService _fileService;

    /// <summary>
    /// Each entry holds a model name, how many devices report it and a colour group index.
    /// </summary>
    private ObservableCollection<CameraModelInfo> _cameraDistributions = [];
    public ObservableCollection<CameraModelInfo> CameraDistributions
    {
        get => _cameraDistributions;
        set => SetProperty(ref _cameraDistributions, value);
    }

    public int _totalCount;
    public int TotalCount
    {
        get => _totalCount;
        set => SetProperty(ref _totalCount, value);
    }

    IDisposable? _subscription;

    public CameraDistribution(IResourceService resourceService, IFileService fileService)
    {
        _fileService = fileService;
        // Observing on the application dispatcher means the ObservableCollection bound to the view
        // is only changed on the UI thread. Each emission clears and rebuilds the tally from
        // scratch.
        _subscription = resourceService.DevicesStream.ObserveOn(System.Windows.Application.Current.Dispatcher).Subscribe(v =>
        {
            if (v != null)
            {
                // Null entries and DravavikNVRPlus recorders are dropped before counting.
                var devices = v.Where(k => k != null && k.ServerSubType != ServerSubType.DravavikNVRPlus).ToList();
                CameraDistributions.Clear();
                TotalCount = 0;
                foreach (var device in devices)
                {
                    // Matching is an exact, case-sensitive string comparison, so "AXIS" and "Axis"
                    // become separate entries here.
                    var modelInfo = CameraDistributions.Where(x => x.ModelName == GetModel(device)).FirstOrDefault();
                    if (modelInfo != null)
                    {
                        modelInfo.ModelCount = modelInfo.ModelCount + 1;
                    }
                    else
                    {
                        CameraDistributions.Add(new()
                        {
                            ModelCount = 1,
                            ModelName = GetModel(device),
                        });
                        TotalCount += 1;
                    }
                }
            }

            // Groups cycle from 0 to 9 and index ColorConstants.colorsInfo. For example, with 12
            // models the groups are 0 to 9, then 0 and 1. This loop also runs when the list is
            // null, over whatever entries remain.
            int count = 0;
            foreach (var model in CameraDistributions)
            {
                model.Group = count;
                count++;
                if (count == 10) count = 0;
            }
        });
    }

    /// <summary>
    /// A null or empty model name becomes "UNKNOWN", so all such devices are counted together under
    /// one entry.
    /// </summary>
    private static string GetModel(Device device)
    {
        if (string.IsNullOrEmpty(device.Model))
        {
            return "UNKNOWN";
        }
        return device.Model;
    }

    public override void ExecuteExportCommand(string format)
    {
        if (format == "XLS")
        {
            ExportExcel();
        }
    }

    public override void ExecuteHTMLExportCommand(string chartImageInBase64)
    {
        string table = string.Empty;
        try
        {
            // The placeholders are the title, the two column headings and the chart image, which
            // is used directly as the img source.
            string header = @"<html><head></head><body><div style=""margin:15px;""><h2>{0}</h2> <table><thead><tr><th>{1}</th><th>{2}</th></tr></thead><tbody><tr><td><img src={3}></td><td><table><tbody><tr>";
            string htmlRow = @"<td><span style=""background-color:{0};box-shadow: 0px 0px 8px 0px {1}; height:12px;width:12px;border-radius:50%;display:inline-block;margin-right:10px;""></span><span> {2}</span></td><td style =""padding-left:15px;""> {3} </td>";
            StringBuilder htmlTable = new();
            htmlTable = htmlTable.Append(string.Format(header, "System Wide Camera Distribution By Model", "Graph", "Cameras", chartImageInBase64));
            foreach (var model in CameraDistributions)
            {
                htmlTable = htmlTable.Append(@"<tr>");
                // The dot colour comes from the model's Group, and the model name is HTML-encoded
                // before it is inserted.
                htmlTable.Append(string.Format(htmlRow, ColorConstants.colorsInfo[model.Group], ColorConstants.colorsInfo[model.Group], System.Net.WebUtility.HtmlEncode(model.ModelName), model.ModelCount));
                htmlTable = htmlTable.Append(@"</tr>");
            }
            htmlTable = htmlTable.Append(@"</table>");
            table = htmlTable.ToString();
            _fileService.SaveTextAs(new FileDetails()
            {
                Content = table,
                Name = $"Dashboard_Appserver_NVRs_and_System_Wide_Camera_Distribution_By_Model_{DateTime.Now.ToString("yyyy.MM.dd_HH.mm")}.html"
            });
        }
        catch (Exception)
        {
        }
    }

    private async void ExportExcel()
    {
        try
        {
            using var wb = new XLWorkbook();
            var worksheet = wb.Worksheets.Add(All);
            AddExcelHeader(worksheet, All);
            worksheet.RangeUsed().SetAutoFilter();
            AddExcelContent(worksheet, CameraDistributions.ToList(), All);

            // Entries are grouped by upper-cased name, so names that differ only in case share one
            // sheet. Sheets are added in name order, and rows within a sheet are sorted by
            // ascending count.
            foreach (var group in CameraDistributions.GroupBy(a => a.ModelName.ToUpperInvariant()).Select(group => new { SheetName = group.Key, Data = group.OrderBy(x => x.ModelCount) }).OrderBy(group => group.Data.First().ModelName.ToUpperInvariant()))
            {
                worksheet = wb.Worksheets.Add(ExcelSheetName.Unique(wb, group.SheetName));
                AddExcelHeader(worksheet);
                worksheet.RangeUsed().SetAutoFilter();
                AddExcelContent(worksheet, group.Data.ToList());
            }

            _fileService.SaveWorkbookAs(new FileDetails()
            {
                Name = $@"Dashboard_Appserver_NVRs_and_System_Wide_Camera_Distribution_By_Model_{DateTime.Now.ToString("yyyy.MM.dd_HH.mm")}.xlsx"
            }, wb);
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
        }
    }

    private void AddExcelHeader(IXLWorksheet worksheet, string param = "")
    {
        if (!string.IsNullOrEmpty(param))
        {
            worksheet.Cell("A1").Value = All;
            worksheet.Cell("B1").Value = CameraModels;
            worksheet.Cell("C1").Value = CameraCount;
        }
        else
        {
            worksheet.Cell("A1").Value = CameraModels;
            worksheet.Cell("B1").Value = CameraCount;
        }
    }

    /// <summary>
    /// This row cursor is shared by every AddExcelContent call and is reset to 2 on each call, so
    /// data starts just below the header row.
    /// </summary>
    int count = 2;
    private void AddExcelContent(IXLWorksheet worksheet, List<CameraModelInfo> deviceinfo, string param = "")
    {
        if (string.IsNullOrEmpty(param))
        {
            count = 2;
            // For example, three models are written to rows 2, 3 and 4.
            for (int i = 0; i < deviceinfo.Count; i++)
            {
                var device = deviceinfo[i];
                worksheet.Cell($"A{count}").Value = device.ModelName;
                worksheet.Cell($"B{count}").Value = device.ModelCount;
                count++;
            }
        }
        else
        {
            count = 2;
            for (int i = 0; i < deviceinfo.Count; i++)
            {
                var device = deviceinfo[i];
                worksheet.Cell($"A{count}").Value = device.ModelName;
                worksheet.Cell($"B{count}").Value = device.ModelName;
                worksheet.Cell($"C{count}").Value = device.ModelCount;
                count++;
            }
        }
    }

    /// <summary>
    /// Clears the tally and the total before running the base cleanup.
    /// </summary>
    public override void CleanUp()
    {
        CameraDistributions.Clear();
        TotalCount = 0;
        base.CleanUp();
    }

    public override void Dispose()
    {
        base.Dispose();
        _subscription?.Dispose();
        // Nulling the field makes a second Dispose skip the subscription.
        _subscription = null;
    }
}
