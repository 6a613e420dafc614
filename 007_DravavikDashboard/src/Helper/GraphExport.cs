/*
 * Builds a ClosedXML workbook with one sheet from chart points and saves it through the file
 * service under a time-stamped name.
 */
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Helper
{
    /// <summary>
    /// Saves chart points as a one-sheet workbook: a header row, then one row a point.
    /// </summary>
    public static class GraphExport
    {
        public static XLWorkbook ToWorkbook(IEnumerable<GraphInfo> points, string categoryHeader, string valueHeader)
        {
            var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("All");
            worksheet.Cell("A1").Value = categoryHeader;
            worksheet.Cell("B1").Value = valueHeader;
            // Data starts on row 2, below the header row, in the same order the points are
            // enumerated.
            var row = 2;
            foreach (var point in points)
            {
                worksheet.Cell($"A{row}").Value = point.Category;
                worksheet.Cell($"B{row}").Value = point.Value;
                row++;
            }
            return workbook;
        }

        public static void SaveExcel(IFileService fileService, string name, IEnumerable<GraphInfo> points, string categoryHeader, string valueHeader)
        {
            // The workbook is disposed once SaveWorkbookAs returns.
            using var workbook = ToWorkbook(points, categoryHeader, valueHeader);
            // The local time, formatted as yyyy.MM.dd_HH.mm, keeps exports of the same chart apart
            // when they are saved in different minutes.
            fileService.SaveWorkbookAs(new FileDetails { Name = $"{name}_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx" }, workbook);
        }
    }
}
