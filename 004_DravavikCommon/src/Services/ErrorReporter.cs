/*
 * Gathers diagnostics from the folder named by the LOGPATH environment variable into one zip.
 * CollectLogs picks log files whose names begin with a known module prefix and archived files
 * dated within the last week. It then writes three temporary files into the same folder: two
 * event-log dumps and a system summary. All of these are zipped together, and the temporary files
 * are deleted afterwards. The helpers that write the temporary files catch their own errors and
 * return null, so a failed helper only drops its file from the zip.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Text.RegularExpressions;
using Dravavik.Common.Contracts;
namespace Dravavik.Common.Services
{

    /// <summary>
    /// Builds DravavikLogs.zip in the given folder from the module logs, the last week of archived
    /// logs, Windows event logs and a system summary.
    /// </summary>
    public class ErrorReporter: IErrorReporter
    {
        private readonly ISystemLogger _logger;
        public ErrorReporter(ILoggerFactory loggerFactory) 
        {
            // Errors from the helpers are logged under the shell module.
            _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
        }
        public void CollectLogs(string saveLoc)
        {
            // Every file is read from or written to this folder.
            string logFolder = Environment.GetEnvironmentVariable("LOGPATH");
            var prefixes = new List<string>
            {
                "alarms",
                 "configuration",
                 "dashboard",
                 "mediaplayer",
                 "monitoring",
                 "network",
                 "search",
                 "shell",
                 "vax",
            };
            var filesToCompress = new List<string>();
            // The prefixes become "^(alarms|configuration|...)" matched ignoring case. For
            // example, "Shell.log" and "network-trace.txt" match, but "myshell.log" does not,
            // because the match is anchored at the start of the name.
            var pattern = new Regex("^(" + string.Join("|", prefixes.Select(Regex.Escape)) + ")", RegexOptions.IgnoreCase);
            foreach (var filePath in Directory.EnumerateFiles(logFolder))
            {
                var fileName = Path.GetFileName(filePath);
                if (pattern.IsMatch(fileName))
                {
                    filesToCompress.Add(filePath);
                }
            }
            //Collect from Archive if any 
            if (Directory.Exists(logFolder + "\\Archive"))
            {
                var archiveFiles = Directory.EnumerateFiles(logFolder + "\\Archive");
                DateTime today = DateTime.Today;
                DateTime lastWeek = today.AddDays(-7);
                foreach (var file in archiveFiles)
                {
                    // The text between the first and second underscore of the name must parse as
                    // yyyy-MM-dd.
                    var datePart = Path.GetFileNameWithoutExtension(file).Split("_")[1];
                    if (DateTime.TryParseExact(
                        datePart,
                        "yyyy-MM-dd",
                        null,
                        System.Globalization.DateTimeStyles.None,
                        out var fileDate)
                        && fileDate <= today && fileDate >= lastWeek)
                    {
                        filesToCompress.Add(file);
                    }
                }
            }
            var extraFIles = new List<string>()
            {
                SaveSystemEvents("Application"),
                SaveSystemEvents("System"),
                SaveSystemInfo()
            };
            // Null results from failed helpers are removed so that no entry is created for them.
            extraFIles = extraFIles.Where(v=> v != null).ToList();
            filesToCompress.AddRange(extraFIles);
            // FileMode.Create overwrites an existing zip of the same name in saveLoc.
            using (var fileStream = new FileStream(saveLoc + "\\DravavikLogs.zip", FileMode.Create))
            {
                using (ZipArchive fileArchive = new ZipArchive(fileStream, System.IO.Compression.ZipArchiveMode.Create))
                {
                    foreach (var filePath in filesToCompress)
                    {
                        var fileName = Path.GetFileName(filePath);
                        // Entries are stored flat under the file name only. Archive files lose
                        // their subfolder.
                        fileArchive.CreateEntryFromFile(filePath, fileName);                        
                    }
                    // CreateEntryFromFile has already copied each file into the archive, so the
                    // temporary files can be deleted here.
                    extraFIles.ForEach(File.Delete);
                }
            }
        }
        /// <summary>
        /// Writes the newest maxEntries entries (5000 by default) of the named Windows event log to
        /// a text file. Sorting reads every entry first. On any error, such as denied access to the
        /// log, it logs the error and returns null.
        /// </summary>
        private string SaveSystemEvents(string evType, int maxEntries = 5000)
        {
            try
            {
                var filePath = Environment.GetEnvironmentVariable("LOGPATH") + "\\EventViewer-" + evType +".log";
                using (var log = new EventLog(evType))
                {
                    var entries = log.Entries.Cast<EventLogEntry>().OrderByDescending(e => e.TimeGenerated).Take(maxEntries);                  
                    using (var writer = new StreamWriter(filePath, false))
                    {
                        foreach (var entry in entries)
                        {
                            writer.WriteLine($"[{entry.TimeGenerated}] {entry.EntryType} {entry.Source}: {entry.Message}");
                            // A line of 80 dashes separates entries, because messages can span
                            // several lines.
                            writer.WriteLine(new string('-', 80));
                        }
                    }
                    return filePath;
                }
            }catch(Exception ex)
            {
                _logger.Error("Error extracting EventViewer : " + evType, ex);
            }
            return null;
        }

        private string SaveSystemInfo()
        {
            try
            {
                var filePath = Environment.GetEnvironmentVariable("LOGPATH") + "\\SystemInfo.log";
                // === Create and write system info ===
                using (var writer = new StreamWriter(filePath, false))
                {
                    writer.WriteLine("Machine Name: " + Environment.MachineName);
                    writer.WriteLine("User Name: " + Environment.UserName);
                    writer.WriteLine("OS Name: " + GetOsName());
                    writer.WriteLine($"OS Version: {Environment.OSVersion}");
                    writer.WriteLine($".NET Version: {Environment.Version}");
                    writer.WriteLine($"Processor Count: {Environment.ProcessorCount}");
                    // TickCount64 is in milliseconds, so 90500 ms is written as 90 seconds.
                    writer.WriteLine($"System Uptime (seconds): {Environment.TickCount64 / 1000}");
                    // A WMI failure here is caught by the catch below, and no summary file is
                    // added.
                    ulong totalMemory = GetTotalPhysicalMemoryMb();
                    writer.WriteLine($"Total Physical RAM: {totalMemory} MB");
                    return filePath;
                }
            }catch(Exception ex)
            {
                _logger.Error("Error extracting SystemInfo....", ex);
            }
            return null;
        }

        private static ulong GetTotalPhysicalMemoryMb()
        {
            ulong totalMemory = 0;
            foreach (ManagementObject obj in new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory").Get())
            {
                // Capacity is in bytes per memory module and is summed. For example, two 8 GiB
                // modules give 17179869184 bytes, and dividing by 1048576 gives 16384 MB.
                totalMemory += (ulong)obj["Capacity"];
            }
            return totalMemory / (1024 * 1024); // MB
        }
        static string GetOsName()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject os in searcher.Get())
                {
                    // Only the first result is used. A missing caption gives "Unknown".
                    return os["Caption"]?.ToString() ?? "Unknown";
                }
                return "Unknown";
            }
        }
    }
}
