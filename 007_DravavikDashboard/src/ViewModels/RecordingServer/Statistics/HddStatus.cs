/*
 * Shows the SMART status of one recorder's recording drives and exports it. Load asks the
 * notification service for the drives of the recorder whose id comes from the StatisticsItemVm
 * passed in, and appends them to RecordingHDDCollection. The Excel and HTML exports read that
 * collection, so they show whatever Load has gathered so far, and CleanUp empties it. The Excel
 * export writes an All sheet plus one sheet per drive model. Both exports hand their output to the
 * file service under a timestamped name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

public class HddStatus : WidgetVm
{
    /// <summary>
    /// nameof yields the bare identifier, so these constants are the header texts "All", "Model",
    /// "Serial", "Type" and "Status" used in both exports. All also names the first worksheet, and
    /// when passed as param it selects the five-column layout.
    /// </summary>
    private const string All = nameof(All);
    private const string Model = nameof(Model);
    private const string Serial = nameof(Serial);
    private const string Type = nameof(Type);
    private const string Status = nameof(Status);
    private ObservableCollection<HddDatum> _recordingHDDCollection = new();
    private readonly IDashboardNotificationService _dashboardNotificationService;
    private readonly StatisticsItemVm _contentVm;
    private IDisposable _disposable;
    /// <summary>
    /// Next worksheet row to write. Row 1 holds the headers, so each AddExcelContent call sets this
    /// back to 2 before writing.
    /// </summary>
    private int count = 2;
    private IFileService _fileService;

    public ObservableCollection<HddDatum> RecordingHDDCollection
    {
        get => _recordingHDDCollection;
        set => SetProperty(ref _recordingHDDCollection, value);
    }

    public string Header { get; set; }
    public int TotalFreeSize { get; set; }
    public int TotalSize { get; set; }
    public int UsedSize { get; set; }
    public HddStatus(IDashboardNotificationService dashboardNotificationService, StatisticsItemVm contentVm, IFileService fileService)
    {
        Header = "NVR Recording HDD SMART Status";
        _fileService = fileService;
        _dashboardNotificationService = dashboardNotificationService;
        _contentVm = contentVm;
    }

    public override void Load()
    {
        base.Load();

        // The result may be null, or its Data may be null or empty; in each of these cases the
        // collection is left unchanged.
        var recordinghdds = _dashboardNotificationService.GetRecordingHdd(_contentVm.NvrId);

        if (recordinghdds?.Data != null && recordinghdds.Data.Any())
        {
            // Appends rather than replaces, so calling Load again without CleanUp adds to what an
            // earlier Load put there.
            _recordingHDDCollection.AddRange(recordinghdds.Data);
        }

    }

    public override void ExecuteExportCommand(string format)
    {
        // Only "XLS" is handled; any other format string does nothing.
        if (format == "XLS")
        {
            ExportExcel();
        }
    }
    public override void ExecuteHTMLExportCommand(string chartImageInBase64)
    {
        var html = string.Empty;

        try
        {
            // Placeholder 0 is the title and 1 to 4 are the column headings. The cells come from
            // rowtemplate, with one tr per drive in collection order.
            var head =
                @"<html><head></head><body><div style=""margin:15px;""><h2>{0}</h2> <table><tbody><tr><td><table><tbody><tr><th> <span style=""background-color:#000000;margin-right:10px;""></span><span>{1}</span></th><th style=""padding-left:15px;"">{2}</th><th style=""padding-left:15px;"">{3}</th><th style=""padding-left:15px;"">{4}</th></tr>";

            var headerparam = "Recording HDD SMART Status";
            var rowtemplate =
                @"<td><span>{0}</span></td><td style=""padding-left:15px;"">{1}</td><td style=""padding-left:15px;"">{2}</td><td style=""padding-left:15px;"">{3}</td>";

            string header = string.Format(head, headerparam, Model, Serial, Type, Status);
            var stringBuilder = new StringBuilder();
            stringBuilder = stringBuilder.Append(header);

            foreach (var prop in RecordingHDDCollection)
            {
                stringBuilder = stringBuilder.Append("<tr>");

                stringBuilder.Append(string.Format(rowtemplate, prop.Model, prop.Serial, prop.InterfaceType, prop.Status));

                stringBuilder = stringBuilder.Append("</tr>");
            }

            stringBuilder = stringBuilder.Append("</table>");
            html = stringBuilder.ToString();

           
            // The name carries local time to the minute in yyyy.MM.dd_HH.mm form, so two exports
            // within the same minute get the same name.
            _fileService.SaveTextAs(new FileDetails() { Content = html, Name = $"Dashboard_Appserver_Recording_HDD_SMART_Status_{DateTime.Now:yyyy.MM.dd_HH.mm}.html" });

        }
        catch (Exception ex)
        {

        }
       
    }
    private void ExportExcel()
    {
        {
            // Only cancellation exceptions are caught below; any other failure while building or
            // saving the workbook reaches the caller.
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add(All);
                    // The header is written first, so RangeUsed covers only row 1 (A1:E1) and the
                    // autofilter is anchored on the header row.
                    AddExcelHeader(worksheet, All);
                    worksheet.RangeUsed().SetAutoFilter(true);
                    AddExcelContent(worksheet, RecordingHDDCollection.ToList(), All);
                    // Grouping ignores case: models "abc" and "ABC" share one sheet named by the
                    // upper-cased key "ABC". Sheets are added in order of the upper-cased model.
                    foreach (var group in RecordingHDDCollection.GroupBy(a => a.Model.ToUpperInvariant())
                             .Select(group => new { group.Key, Data = group.OrderBy(x => x.Model) })
                             .OrderBy(group => group.Data.First().Model.ToUpperInvariant()))
                    {
                        worksheet = workbook.Worksheets.Add(group.Key);
                        AddExcelHeader(worksheet);
                        worksheet.RangeUsed().SetAutoFilter(true);
                        AddExcelContent(worksheet, group.Data.ToList());
                    }
                    _fileService.SaveWorkbookAs(new FileDetails() { Name = $"Dashboard_Appserver_Recording_HDD_SMART_Status_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx" }, workbook);
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {

            }
        }
    }
    /// <summary>
    /// A non-empty param selects the five-column layout with a leading All column. Otherwise the
    /// four headings start at column A.
    /// </summary>
    private void AddExcelHeader(IXLWorksheet worksheet, string param = "")
    {
        if (!string.IsNullOrEmpty(param))
        {
            worksheet.Cell($"A1").Value = All;
            worksheet.Cell($"B1").Value = Model;
            worksheet.Cell($"C1").Value = Serial;
            worksheet.Cell($"D1").Value = Type;
            worksheet.Cell($"E1").Value = Status;
        }
        else
        {
            worksheet.Cell($"A1").Value = Model;
            worksheet.Cell($"B1").Value = Serial;
            worksheet.Cell($"C1").Value = Type;
            worksheet.Cell($"D1").Value = Status;
        }     
    }
    /// <summary>
    /// The param rule matches AddExcelHeader so the data lines up under the headings. With param
    /// set, columns A and B both receive the model, and the remaining values shift one column to
    /// the right.
    /// </summary>
    private void AddExcelContent(IXLWorksheet worksheet, List<HddDatum> deviceinfo, string param = "")
    {
        if (string.IsNullOrEmpty(param))
        {
            // Each path resets the row counter to 2 before writing rows.
            count = 2;

            for (int j = 0; j < deviceinfo.Count; j++)
            {
                var hdd = deviceinfo[j];
               
                worksheet.Cell($"A{count}").Value = hdd.Model;
                worksheet.Cell($"B{count}").Value = hdd.Serial;
                worksheet.Cell($"C{count}").Value = hdd.InterfaceType;
                worksheet.Cell($"D{count}").Value = hdd.Status;
                count++;
            }
        }
        else
        {
            count = 2;

            for (int j = 0; j < deviceinfo.Count; j++)
            {
                var hdd = deviceinfo[j];

                worksheet.Cell($"A{count}").Value = hdd.Model;
                worksheet.Cell($"B{count}").Value = hdd.Model;
                worksheet.Cell($"C{count}").Value = hdd.Serial;
                worksheet.Cell($"D{count}").Value = hdd.InterfaceType;
                worksheet.Cell($"E{count}").Value = hdd.Status;
                count++;
            }           
        }
    }
    /// <summary>
    /// Empties the drive list so that a later Load starts from an empty collection.
    /// </summary>
    public override void CleanUp()
    {
        base.CleanUp();
        RecordingHDDCollection?.Clear();
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
