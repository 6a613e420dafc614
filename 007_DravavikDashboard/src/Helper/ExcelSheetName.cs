using ClosedXML.Excel;

namespace Dravavik.Dashboard.Helper
{
    /// <summary>
    /// Sheet names that Excel accepts: the characters a sheet name cannot hold become "_", neither
    /// end is an apostrophe, and at most 31 characters are kept.
    /// </summary>
    public static class ExcelSheetName
    {
        public static string Valid(string name)
        {
            var valid = new string(name.Select(c => ":\\/?*[]".Contains(c) ? '_' : c).ToArray()).Trim('\'');
            valid = valid.Length > 31 ? valid[..31].TrimEnd('\'') : valid;
            return valid.Length == 0 ? "_" : valid;
        }

        /// <summary>
        /// A valid name that no sheet of the workbook holds yet, ignoring case: a taken name gets
        /// "_1", "_2" and so on within its 31 characters.
        /// </summary>
        public static string Unique(IXLWorkbook wb, string name)
        {
            var baseName = Valid(name);
            var sheetName = baseName;
            for (int n = 1; wb.Worksheets.Contains(sheetName); n++)
            {
                var suffix = $"_{n}";
                sheetName = baseName[..Math.Min(baseName.Length, 31 - suffix.Length)] + suffix;
            }
            return sheetName;
        }
    }
}
