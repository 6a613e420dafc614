/*
 * Writes text, copied files and ClosedXML workbooks to disk, and shows folder, open and save
 * dialogs from Microsoft.Win32. Most saves resolve their path through GetTargetPath, which uses
 * the given Location or asks with a save dialog when it is blank. SaveAs with browseLoc and
 * SaveWorkbookAs always ask. A null path from a cancelled dialog makes the save return without
 * writing. GetUniqueFilePath appends " (n)" until the name is free, and ValidateFile uses it after
 * cleaning the name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mime;
using ClosedXML.Excel;
using Microsoft.Win32;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// Writes exported text and workbooks to disk. The "As" forms and a missing Location ask the
    /// user for the place first; a cancelled dialog writes nothing.
    /// </summary>
    public class FileService : IFileService
    {
        public void Save(FileDetails file) => Save(file, false);

        public void Save(FileDetails file, bool uniqueFileName)
        {
            var path = GetTargetPath(file, uniqueFileName);
            if (path != null)
            {
                // Null content writes an empty file rather than failing, and an existing file at
                // the path is overwritten.
                File.WriteAllText(path, file.Content ?? string.Empty);
            }
        }

        public void SaveTextAs(FileDetails file) => SaveAs(file, true);

        public void SaveAs(FileDetails file, bool browseLoc = false)
        {
            // SaveTextAs passes true, so it always asks; otherwise a set Location is used as given
            // and an existing file there is replaced.
            var path = browseLoc ? BrowseSavePath(file.Name) : GetTargetPath(file, false);
            if (path == null)
            {
                return;
            }

            // A non-blank SourceFile is copied to the target, replacing any file there; Content is
            // written only when there is no source.
            if (!string.IsNullOrWhiteSpace(file.SourceFile))
                File.Copy(file.SourceFile, path, true);
            else
                File.WriteAllText(path, file.Content ?? string.Empty);
        }

        public void SaveWorkbook(FileDetails file, XLWorkbook workbook) => SaveWorkbook(file, workbook, false);

        public void SaveWorkbook(FileDetails file, XLWorkbook workbook, bool uniqueFileName)
        {
            var path = GetTargetPath(file, uniqueFileName);
            if (path != null)
            {
                workbook.SaveAs(path);
            }
        }

        public void SaveWorkbookAs(FileDetails file, XLWorkbook workbook)
        {
            var path = BrowseSavePath(file.Name);
            if (path != null)
            {
                workbook.SaveAs(path);
            }
        }

        public string GetFolderPath()
        {
            var dialog = new OpenFolderDialog();
            // ShowDialog returns a nullable bool and only true counts, so a closed or cancelled
            // dialog gives null.
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }

        public string GetFilePath(string title, string defaultExt = ".csv")
        {
            // For defaultExt ".csv" the filter reads "CSV files (*.csv)|*.csv|All files
            // (*.*)|*.*".
            var dialog = new OpenFileDialog
            {
                Title = title,
                DefaultExt = defaultExt,
                Filter = $"{defaultExt.TrimStart('.').ToUpperInvariant()} files (*{defaultExt})|*{defaultExt}|All files (*.*)|*.*"
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Replaces the characters a file name may not hold with '_' and, when the file exists,
        /// returns the next free name ("a.txt" -> "a (1).txt").
        /// </summary>
        public string ValidateFile(string file)
        {
            var folder = Path.GetDirectoryName(file) ?? string.Empty;
            // Only the file-name part is cleaned, e.g. "C:\out\a?b.txt" yields the name "a_b.txt"
            // in folder "C:\out".
            var name = new string(Path.GetFileName(file).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            // A bare name gives an empty folder, so the existence check runs against the current
            // directory.
            return GetUniqueFilePath(folder, name);
        }

        public string ParseFileNameFromContentDisposition(string contentDisposition)
        {
            try
            {
                var disposition = new ContentDisposition(contentDisposition);
                return disposition.FileName?.Trim('"');
            }
            catch (FormatException)
            {
                // When the header does not parse, the fallback takes the first ';'-separated part
                // starting with filename=. For example, 'attachment; filename="r.csv"' gives
                // r.csv, and with no such part the result is null.
                var part = contentDisposition.Split(';').Select(v => v.Trim())
                    .FirstOrDefault(v => v.StartsWith("filename=", StringComparison.OrdinalIgnoreCase));
                return part?.Substring("filename=".Length).Trim('"');
            }
        }

        public string GetUniqueFilePath(string location, string fileName)
        {
            var path = Path.Combine(location, fileName);
            var baseName = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            // Probing starts at 1: with a.txt and a (1).txt present, the result is a (2).txt.
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(location, $"{baseName} ({i}){extension}");
            }

            return path;
        }

        /// <summary>
        /// The user's Downloads folder, ending in a separator so that a file name can follow.
        /// </summary>
        public static string GetDownloadsFolderPath() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads") + Path.DirectorySeparatorChar;

        private string GetTargetPath(FileDetails file, bool uniqueFileName)
        {
            // A blank Location means the user is asked, and uniqueFileName then has no effect.
            if (string.IsNullOrWhiteSpace(file.Location))
            {
                return BrowseSavePath(file.Name);
            }

            // Creates the folder and any missing parents so that the later write finds it; an
            // existing folder is left as it is.
            Directory.CreateDirectory(file.Location);
            return uniqueFileName ? GetUniqueFilePath(file.Location, file.Name) : Path.Combine(file.Location, file.Name);
        }

        private static string BrowseSavePath(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            // The filter offers only the name's own extension, e.g. "report.xlsx" gives "XLSX
            // files (*.xlsx)|*.xlsx", or all files when there is no extension.
            var dialog = new SaveFileDialog
            {
                FileName = fileName,
                DefaultExt = extension,
                Filter = string.IsNullOrEmpty(extension) ? "All files (*.*)|*.*" : $"{extension.TrimStart('.').ToUpperInvariant()} files (*{extension})|*{extension}"
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
