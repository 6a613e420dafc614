namespace Dravavik.Common.Services;

/// <summary>
/// FileService.GetDownloadsFolderPath(), which the Dashboard and Configuration screens call to
/// place exported files and to open file dialogs: the user's Downloads folder, ending in a
/// separator so that a file name can follow.
/// </summary>
public static class FileServiceExtensions
{
    extension(FileService)
    {
        public static string GetDownloadsFolderPath() =>
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads") + System.IO.Path.DirectorySeparatorChar;
    }
}
