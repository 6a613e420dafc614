/*
 * Builds a report of the archive job runs and saves it through the file service, either as an HTML
 * table or as an Excel sheet. Both exports take their rows from GetRows and their column titles
 * from Header, so every row has the same nine cells in the same order. The file names carry a
 * local timestamp down to the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AutoArchive
{
	/// <summary>
	/// Exports the report of every archive job run, as an HTML table or an Excel sheet, into the
	/// export folder of the file service.
	/// </summary>
	public class AutoArchiveExportHelper
	{
		/// <summary>
		/// The columns line up by index with the cells GetRows builds, so both lists must change
		/// together.
		/// </summary>
		private static readonly string[] Header = { "Task Name", "Start Time", "End Time", "NVR Name", "NVR IP", "Export Type", "Resources", "Status", "Comments" };

		private readonly IAutoArchiveService _autoArchiveService;
		private readonly IFileService _fileService;

		public AutoArchiveExportHelper(IAutoArchiveService autoArchiveService, IFileService fileService, ILocaleService localeService)
		{
			_autoArchiveService = autoArchiveService;
			_fileService = fileService;
		}

		public async Task ExportHtmlAsync()
		{
			var rows = await GetRows();
			var html = new StringBuilder("<html><head><meta charset='utf-8'><title>Auto Archive Report</title></head><body><table border='1'>");
			// Every header cell and data cell is HTML-encoded, so text such as a "<" in a task
			// name shows as text and not as markup.
			html.Append("<tr>").Append(string.Concat(Header.Select(h => $"<th>{WebUtility.HtmlEncode(h)}</th>"))).Append("</tr>");
			foreach (var row in rows)
			{
				html.Append("<tr>").Append(string.Concat(row.Select(c => $"<td>{WebUtility.HtmlEncode(c)}</td>"))).Append("</tr>");
			}
			html.Append("</table></body></html>");

			// The timestamp has one-second resolution, so two exports in the same second get the
			// same file name.
			_fileService.Save(new FileDetails
			{
				Location = _fileService.GetFolderPath(),
				Name = $"AutoArchiveReport.{DateTime.Now:yyyy.MM.dd.HH.mm.ss}.html",
				Content = html.ToString()
			});
		}

		public async Task ExportExcelAsync()
		{
			var rows = await GetRows();
			// The using declaration disposes the workbook when the method ends, after SaveWorkbook
			// has been called.
			using var workbook = new XLWorkbook();
			var worksheet = workbook.Worksheets.Add("Auto Archive");
			for (var c = 0; c < Header.Length; c++)
			{
				// ClosedXML cells are 1-based, so the header goes in row 1 and data row r goes in
				// row r + 2.
				worksheet.Cell(1, c + 1).Value = Header[c];
			}
			for (var r = 0; r < rows.Count; r++)
			{
				for (var c = 0; c < rows[r].Count; c++)
				{
					worksheet.Cell(r + 2, c + 1).Value = rows[r][c];
				}
			}
			// The used range covers the header and the data, so the filter buttons sit on the
			// header row; with no data, only the header is covered.
			worksheet.RangeUsed().SetAutoFilter();

			// Unlike the HTML export, only a name is set here, and no Location.
			_fileService.SaveWorkbook(new FileDetails { Name = $"AutoArchiveReport.{DateTime.Now:yyyy.MM.dd.HH.mm.ss}.xlsx" }, workbook);
		}

		/// <summary>
		/// One row per job run, newest first.
		/// </summary>
		private async Task<List<List<string>>> GetRows()
		{
			// A null answer gives an empty report; when sorted descending, runs with no StartTime
			// come last, because null sorts lowest.
			var data = await _autoArchiveService.GetArchiveReportData() ?? new List<ArchiveReportModel>();
			return data.OrderByDescending(v => v.StartTime).Select(v => new List<string>
			{
				v.ArchiveTaskName,
				v.StartTime?.ToLocalTime().ToString() ?? string.Empty,
				v.EndTime?.ToLocalTime().ToString() ?? string.Empty,
				v.NVRName,
				v.NVRIp,
				v.ArchiveExportTaskType,
				v.ArchivingResource is null || v.ArchivingResource.AllResources ? "All Resources" : $"{v.ArchivingResource.ArchivingResourceData?.Count ?? 0} Resources",
				v.Status,
				v.Comments
			}).ToList();
		}
	}
}
