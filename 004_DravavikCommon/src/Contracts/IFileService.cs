/*
 * Saves FileDetails and ClosedXML workbooks. Overloads add a uniqueFileName flag or a save-as
 * form. Helpers return folder and file paths, validate files, parse Content-Disposition headers
 * and build unique file paths.
 */
using ClosedXML.Excel;
using Dravavik.Common.Models;

namespace Dravavik.Common.Contracts;

public interface IFileService
{
    void Save(FileDetails file);
    void SaveTextAs(FileDetails file);
    void Save(FileDetails file, bool uniqueFileName);
    void SaveWorkbook(FileDetails file, XLWorkbook workbook);
    void SaveWorkbookAs(FileDetails file, XLWorkbook workbook);
    void SaveWorkbook(FileDetails file, XLWorkbook workbook, bool uniqueFileName);
    void SaveAs(FileDetails file, bool browseLoc = false);
    string GetFolderPath();
    string GetFilePath(string title, string defaultExt = ".csv");
    string ValidateFile(string file);
    string ParseFileNameFromContentDisposition(string contentDisposition);
    string GetUniqueFilePath(string location, string fileName);
}
