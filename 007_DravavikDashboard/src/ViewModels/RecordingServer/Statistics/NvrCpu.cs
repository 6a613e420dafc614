/*
 * Shows a recorder's CPU usage over time as graph points and exports them. LoadResources remembers
 * the chosen sample type and fetches samples from the dashboard service when a type is known;
 * otherwise it uses the list given to the constructor or LoadData. It then rebuilds GraphInfoList
 * with one point per sample, labelled by local hour and minute, and sets ServerCPUValue to the
 * rounded-up mean. Both exports read GraphInfoList, so they show the points from the last
 * completed load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using ClosedXML.Excel;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

public class NvrCpu : WidgetVm
{
    private const string All = nameof(All);
    /// <summary>
    /// Header texts for the time column and the value column of the Excel export.
    /// </summary>
    private const string Time = "Time(HH:MM)";
    private const string CPUUsage = "CPU Usage";

    private IDashboardService _dashboardService;
    private IFileService _fileService;
    private List<DashboardSampling> _dashboardSamplings;

    public string Header { get; set; }

    public int majorTickInterval { get; set; } = 5;
    /// <summary>
    /// Last non-blank sample type. An empty argument to LoadResources reuses it, and while it stays
    /// empty no fetch happens.
    /// </summary>
    private string _currentType = "";
    ICommand _getDashboardDataCommand;

    private string NVRId = string.Empty;
    private int count = 2;
    /// <summary>
    /// The command is created once, on first access; its parameter is passed to LoadResources as
    /// the sample type.
    /// </summary>
    public ICommand GetDashBoardDataCommand => _getDashboardDataCommand ??= new DelegateCommand<string>(LoadResources);

    public NvrCpu(IDashboardService dashboardService, StatisticsItemVm contentVm, IFileService fileService, List<DashboardSampling> dashboardSamplings)
    {
        _dashboardService = dashboardService;
        _fileService = fileService;

        _dashboardSamplings = dashboardSamplings;
        Header = "NVR CPU";
        NVRId = contentVm.NvrId.ToString();
        ServerCPUValue = 10;
    }

    /// <summary>
    /// Replaces the sample list and rebuilds the points. If a sample type has already been chosen,
    /// LoadResources fetches again and this list is overwritten.
    /// </summary>
    public void LoadData(List<DashboardSampling> dashboardSamplings)
    {
        _dashboardSamplings = dashboardSamplings;
        LoadResources("");
    }

    public override void Load()
    {
        LoadResources("");
    }

    /// <summary>
    /// Because this is async void, callers cannot await it: the points appear only after the fetch
    /// completes, and exceptions from the fetch are not returned to the caller.
    /// </summary>
    public async void LoadResources(string sampleType = "")
    {
        if (string.IsNullOrWhiteSpace(sampleType))
        {
            sampleType = _currentType;
        }
        else
        {
            _currentType = sampleType;
        }
        // The list is cleared before the await, so the graph stays empty while a fetch is running.
        GraphInfoList.Clear();

        if (!string.IsNullOrWhiteSpace(sampleType))
        {
            // DAY requests range 2 and any other type requests range 1. The NVR id and 10000 are
            // passed unchanged.
            int range = sampleType == "DAY" ? 2 : 1;
            _dashboardSamplings = await _dashboardService.GetDashboardSampling(range, this.NVRId, 10000);
        }

        // HOUR gives a tick interval of 5; every other type, including none, gives 30.
        majorTickInterval = sampleType == "HOUR" ? 5 : 30;

        var list = new List<GraphInfo>();

        var items = _dashboardSamplings;


        if (items == null)
        {
            // A null sample list leaves the graph empty and ServerCPUValue at its previous value.
            return;
        }

        double sum = 0;
        foreach (var item in items)
        {
            sum += item.CpuSampleValue;
            var dt = item.SampleTime.ToLocalTime();
            
            // Labels are not zero-padded: a sample at 9:05 local time becomes "9:5".
            list.Add(new GraphInfo($"{dt.Hour}:{dt.Minute}", item.CpuSampleValue) { Title = "performance" });
        }
        
        GraphInfoList.AddRange(list);

        // This is the rounded-up mean of all samples. For example, 12, 15 and 20 sum to 47, and
        // 47/3 is about 15.67, so the value becomes 16. An empty list divides 0 by 0 and gives
        // NaN.
        ServerCPUValue = Math.Ceiling(sum / items.Count);
    }
    public double ServerCPUValue { get; set; }

    public override void ExecuteExportCommand(string format)
    {
        if (format == "XLS")
        {
            ExportExcel();
        }
    }

    private void ExportExcel()
    {
        {
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add(All);
                    AddExcelHeader(worksheet, All);
                    worksheet.RangeUsed().SetAutoFilter(true);
                    AddExcelContent(worksheet, GraphInfoList.ToList(), All);
                    // Points are grouped by label, ignoring case, so each distinct time label gets
                    // its own sheet.
                    foreach (var group in GraphInfoList.GroupBy(a => a.Category.ToUpperInvariant())
                             .Select(group => new { group.Key, Data = group.OrderBy(x => x.Category) })
                             .OrderBy(group => group.Data.First().Category.ToUpperInvariant()))
                    {
                        // Excel does not allow ":" in sheet names, so "9:5" becomes the sheet
                        // "9_5".
                        worksheet = workbook.Worksheets.Add(group.Key.Replace(":","_"));
                        AddExcelHeader(worksheet);
                        worksheet.RangeUsed().SetAutoFilter(true);
                        AddExcelContent(worksheet, group.Data.ToList());
                    }
                    _fileService.SaveWorkbookAs(new FileDetails() { Name = $"Dashboard_NVR_CPU_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx" }, workbook);
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {

            }
        }
    }
    private void AddExcelHeader(IXLWorksheet worksheet, string param = "")
    {
        // A non-empty param adds a leading All column; otherwise the time and usage headings start
        // at column A.
        if (!string.IsNullOrEmpty(param))
        {
            worksheet.Cell($"A1").Value = All;
            worksheet.Cell($"B1").Value = Time;
            worksheet.Cell($"C1").Value = CPUUsage;            
        }
        else
        {
            worksheet.Cell($"A1").Value = Time;
            worksheet.Cell($"B1").Value = CPUUsage;
        }
    }
    private void AddExcelContent(IXLWorksheet worksheet, List<GraphInfo> deviceinfo, string param = "")
    {
        if (string.IsNullOrEmpty(param))
        {
            count = 2;

            for (int j = 0; j < deviceinfo.Count; j++)
            {
                var graph = deviceinfo[j];

                worksheet.Cell($"A{count}").Value = graph.Category;
                worksheet.Cell($"B{count}").Value = graph.Value;
                count++;
            }
        }
        else
        {
            for (int j = 0; j < deviceinfo.Count; j++)
            {
                var graph = deviceinfo[j];

                // Columns A and B both receive the time label, which fills the All column, and the
                // usage value goes in C.
                worksheet.Cell($"A{count}").Value = graph.Category;
                worksheet.Cell($"B{count}").Value = graph.Category;
                worksheet.Cell($"C{count}").Value = graph.Value;

                count++;
            }
        }
    }

    public override void ExecuteHTMLExportCommand(string chartImageInBase64)
    {
        var html = string.Empty;

        try
        {
            var head =
                @"<html><head></head><body><div style=""margin:15px;""><h2>{0}</h2> <table><thead><tr><th>{1}</th><th>{2}</th></tr></thead><tbody><tr><td><img src={3}></td><td><table><tbody><tr>";

            var headerparam = "CPU Performance";
            // The chart image string is inserted unquoted as the img src, beside the headings
            // "Graph" and "Hour".
            string header = string.Format(head, headerparam, "Graph", "Hour", chartImageInBase64);
            var stringBuilder = new StringBuilder();
            stringBuilder = stringBuilder.Append(header);

            // Adds one empty row per point; no point values are written into the table.
            foreach (var prop in GraphInfoList)
            {
                stringBuilder = stringBuilder.Append("<tr>");              
                stringBuilder = stringBuilder.Append("</tr>");
            }

            stringBuilder = stringBuilder.Append("</table>");
            html = stringBuilder.ToString();

            _fileService.SaveTextAs(new FileDetails() { Content = html, Name = $"Dashboard_NVR_CPU_{DateTime.Now:yyyy.MM.dd_HH.mm}.html" });

        }
        catch (Exception ex)
        {

        }


    }
}
