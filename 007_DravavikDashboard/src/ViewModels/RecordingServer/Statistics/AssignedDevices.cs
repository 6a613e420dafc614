/*
 * Builds a per-model breakdown of the devices attached to one recording server and exports it as
 * HTML or Excel. The constructor subscribes to the device stream on the UI dispatcher. Each
 * emission rebuilds NvrAndCameraDistributions, which both export paths read, so an export reflects
 * the latest emission. CleanUp ends the subscription and empties the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Models;
using Dravavik.Common.Helpers;
using Dravavik.Dashboard.Helper;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

public class AssignedDevices : WidgetVm
{
	private const string All = "All";

	private const string CameraName = "Camera Name";

	private const string CameraCount = "Camera Count";

	private IFileService _fileService;

	private IDisposable _subscription;

	/// <summary>
	/// Starts empty, so an export before the first device emission writes only headers.
	/// </summary>
	private ObservableCollection<CameraModelInfo> _nvrAndCameraDistributions = new ObservableCollection<CameraModelInfo>();

	/// <summary>
	/// Next spreadsheet row to write. AddExcelContent resets it to 2 on every call so that data
	/// starts below the header in row 1.
	/// </summary>
	private int count = 2;

	public ObservableCollection<CameraModelInfo> NvrAndCameraDistributions
	{
		get
		{
			return _nvrAndCameraDistributions;
		}
		set
		{
			SetProperty(ref _nvrAndCameraDistributions, value, "NvrAndCameraDistributions");
		}
	}

	/// <summary>
	/// Holds the number of distinct model groups, not the number of devices.
	/// </summary>
	public int TotalCount { get; set; }

	public string Header { get; set; }

	public AssignedDevices(IResourceService resourceService, StatisticsItemVm contentVm, IFileService fileService)
	{
		Header = "Assigned Devices (By Model)";
		_fileService = fileService;
		// ObserveOn the dispatcher runs the handler on the UI thread, where the bound collection
		// is replaced.
		_subscription = resourceService.DevicesStream.ObserveOn(Application.Current.Dispatcher).Subscribe(delegate(List<Device> v)
		{
			// Keeps devices whose ParentId equals this server's NvrId and groups them by Model,
			// labelling a null or empty model as Unknown. For example, models A, A and null give
			// A=2 and Unknown=1.
			List<CameraModelInfo> source = (from r in v.Where((Device r) => r.ParentId == contentVm.NvrId).ToList()
				group r by r.Model).Select((IGrouping<string, Device> k) => new CameraModelInfo
			{
				ModelName = (string.IsNullOrEmpty(k.Key) ? "Unknown" : k.Key),
				ModelCount = k.Count()
			}).ToList();
			TotalCount = source.Count;
			// A new collection is assigned through the setter instead of refilling the old one, so
			// SetProperty sees a changed value.
			NvrAndCameraDistributions = new ObservableCollection<CameraModelInfo>(source);
			// Assigns Group values 0 to 9 in a cycle, so the 11th model gets Group 0 again. The
			// HTML export uses Group to index ColorConstants.colorsInfo.
			int num = 0;
			foreach (CameraModelInfo nvrAndCameraDistribution in NvrAndCameraDistributions)
			{
				nvrAndCameraDistribution.Group = num++;
				if (num == 10)
				{
					num = 0;
				}
			}
		});
	}

	public override void ExecuteHTMLExportCommand(string chartImageInBase64)
	{
		string content = string.Empty;
		// Any exception while building or saving the HTML is caught and ignored.
		try
		{
			// Placeholder 0 is the title, 1 and 2 are the column headings, and 3 is the caller's
			// chart image string, placed unquoted in src.
			string headerTemplate = "<html><head></head><body><div style=\"margin:15px;\"><h2>{0}</h2> <table><thead><tr><th>{1}</th><th>{2}</th></tr></thead><tbody><tr><td><img src={3}></td><td><table><tbody><tr>";
			string header = string.Format(headerTemplate, Header, "Graph", "Cameras", chartImageInBase64);
			string rowTemplate = "<td><span style=\"background-color:{0};box-shadow: 0px 0px 8px 0px {1}; height:12px;width:12px;border-radius:50%;display:inline-block;margin-right:10px;\"></span><span> {2}</span></td><td style =\"padding-left:15px;\"> {3} </td>";
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder = stringBuilder.Append(header);
			foreach (CameraModelInfo item in NvrAndCameraDistributions)
			{
				stringBuilder = stringBuilder.Append("<tr>");
				// The colour is passed twice: once as the dot's fill and once as its glow.
				stringBuilder.Append(string.Format(rowTemplate, ColorConstants.colorsInfo[item.Group], ColorConstants.colorsInfo[item.Group], item.ModelName, item.ModelCount));
				stringBuilder = stringBuilder.Append("</tr>");
			}
			stringBuilder = stringBuilder.Append("</table>");
			content = stringBuilder.ToString();
			_fileService.SaveTextAs(new FileDetails
			{
				Content = content,
				Name = $"Dashboard_NVR_Assigned_Devices_(by_model)_{DateTime.Now:yyyy.MM.dd_HH.mm}.html"
			});
		}
		catch (Exception)
		{
		}
	}

	public override void ExecuteExportCommand(string format)
	{
		// Only XLS is handled; any other format value does nothing.
		if (format == "XLS")
		{
			ExportExcel();
		}
	}

	/// <summary>
	/// Writes an All sheet with every model, then one sheet per upper-cased model name. Only
	/// cancellation exceptions are caught; any other exception reaches the caller.
	/// </summary>
	private void ExportExcel()
	{
		try
		{
			using XLWorkbook workbook = new XLWorkbook();
			IXLWorksheet worksheet = workbook.Worksheets.Add("All");
			AddExcelHeader(worksheet, "All");
			worksheet.RangeUsed().SetAutoFilter();
			AddExcelContent(worksheet, NvrAndCameraDistributions.ToList(), "All");
			// Grouping on the upper-cased ModelName puts models that differ only in case on one
			// sheet, with rows in ascending count order. Sheets are added in order of upper-cased
			// name.
			foreach (var item in from g in NvrAndCameraDistributions.GroupBy((CameraModelInfo a) => a.ModelName.ToUpperInvariant())
				select new
				{
					SheetName = g.Key,
					Data = g.OrderBy((CameraModelInfo x) => x.ModelCount)
				} into sheet
				orderby sheet.Data.First().ModelName.ToUpperInvariant()
				select sheet)
			{
				// The sheet name is passed through ExcelSheetName.Unique together with the
				// workbook before the sheet is added.
				worksheet = workbook.Worksheets.Add(ExcelSheetName.Unique(workbook, item.SheetName));
				AddExcelHeader(worksheet);
				worksheet.RangeUsed().SetAutoFilter();
				AddExcelContent(worksheet, item.Data.ToList());
			}
			_fileService.SaveWorkbookAs(new FileDetails
			{
				Name = $"Dashboard_NVR_Assigned_Devices_(by_model)_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx"
			}, workbook);
		}
		catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
		{
		}
	}

	/// <summary>
	/// A non-empty param selects the three-column All layout; an empty one selects two columns.
	/// </summary>
	private void AddExcelHeader(IXLWorksheet worksheet, string param = "")
	{
		if (!string.IsNullOrEmpty(param))
		{
			worksheet.Cell("A1").Value = "All";
			worksheet.Cell("B1").Value = "Camera Name";
			worksheet.Cell("C1").Value = "Camera Count";
		}
		else
		{
			worksheet.Cell("A1").Value = "Camera Name";
			worksheet.Cell("B1").Value = "Camera Count";
		}
	}

	private void AddExcelContent(IXLWorksheet worksheet, List<CameraModelInfo> deviceinfo, string param = "")
	{
		if (string.IsNullOrEmpty(param))
		{
			count = 2;
			for (int i = 0; i < deviceinfo.Count; i++)
			{
				CameraModelInfo cameraModelInfo = deviceinfo[i];
				worksheet.Cell($"A{count}").Value = cameraModelInfo.ModelName;
				worksheet.Cell($"B{count}").Value = cameraModelInfo.ModelCount;
				count++;
			}
			return;
		}
		count = 2;
		for (int j = 0; j < deviceinfo.Count; j++)
		{
			CameraModelInfo cameraModelInfo = deviceinfo[j];
			worksheet.Cell($"A{count}").Value = cameraModelInfo.ModelName;
			worksheet.Cell($"B{count}").Value = cameraModelInfo.ModelName;
			worksheet.Cell($"C{count}").Value = cameraModelInfo.ModelCount;
			count++;
		}
	}

	/// <summary>
	/// The subscription is disposed first, so no later emission refills the collection after it is
	/// cleared.
	/// </summary>
	public override void CleanUp()
	{
		base.CleanUp();
		_subscription?.Dispose();
		_subscription = null;
		NvrAndCameraDistributions?.Clear();
	}
}
