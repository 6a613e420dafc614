using System.IO;

namespace Dravavik.Alarms.ViewModels
{
    public static class FilesHelper
    {
        /// <summary>
        /// The file name with the characters a file name may not hold replaced by '_', numbered
        /// "name (2).ext", "name (3).ext" ... when the folder already has a file of that name.
        /// </summary>
        public static string GetValidFileName(string folder, string fileName)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var name = new string((fileName ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            var candidate = name;
            for (var i = 2; File.Exists(Path.Combine(folder, candidate)); i++)
            {
                candidate = $"{Path.GetFileNameWithoutExtension(name)} ({i}){Path.GetExtension(name)}";
            }

            return candidate;
        }
    }
}
