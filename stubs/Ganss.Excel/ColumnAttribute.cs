// Stand-in for the ExcelMapper package's column attribute (package Ganss.Excel, not served here), written from
// 006's BulkAlarmDataModel: [Column("header text", MappingDirections.Both)] names the spreadsheet column a
// property maps to and whether it is read, written or both. The caller uses the attributes only, and nothing
// reads them, so the attribute keeps neither value.
namespace Ganss.Excel
{
    [Flags]
    public enum MappingDirections
    {
        ExcelToObject = 1,
        ObjectToExcel = 2,
        Both = ExcelToObject | ObjectToExcel
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name, MappingDirections directions = MappingDirections.Both)
        {
        }
    }
}
