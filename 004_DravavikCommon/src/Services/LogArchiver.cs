/*
 * Moves dated log files into one zip per day, first shortly after startup and then daily at 01:00
 * through a Quartz scheduler. ArchiverJob scans the top level of the folder named by the LOGPATH
 * environment variable and keeps non-empty .log files whose names end in a date before today. It
 * groups them by that date, adds each group to Logs_<date>.zip in an Archive subfolder and then
 * deletes the originals. Failures inside the archive pass and in Schedule are caught and dropped.
 */
using Quartz;
using Quartz.Impl;
using System;
using System.Globalization;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Dravavik.Common.Services
{
    public class LogArchiver : Contracts.ILogArchiver
    {
        /// <summary>
        /// The cron time follows the scheduler's local time zone; scheduling the same job key a
        /// second time makes Quartz throw, and Run catches that.
        /// </summary>
        public async Task Schedule()
        {
            IJobDetail job = JobBuilder.Create<ArchiverJob>().WithIdentity(ArchiverJob.Key).Build();
            IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();
            ITrigger trigger = TriggerBuilder.Create()
              .WithIdentity("log-trigger", "log-group")
              .WithSchedule(
                  CronScheduleBuilder.DailyAtHourAndMinute(1, 0)
              )
              .ForJob(ArchiverJob.Key)
              .Build();

            await scheduler.ScheduleJob(job, trigger);
            await scheduler.Start();
        }

        public void Run()
        {
            Task.Run(
              async () =>
              {

                  // From 00:00 to 01:59 no immediate pass is made; when started during hour 1, the
                  // next trigger is the following day's.
                  if (DateTime.Now.Hour > 1)
                  {
                      await Task.Delay(5000);
                      new ArchiverJob().Archive();
                  }

                  try
                  {
                      await Schedule();
                  }
                  catch (Exception)
                  {

                  }
              }
           );
        }
    }

    public class ArchiverJob : IJob
    {
        public static readonly JobKey Key = new JobKey("log-archiver", "archiver-group");
        private readonly DirectoryInfo _info;
        private readonly string _archiveFolderPath;

        public ArchiverJob()
        {
            // Quartz's default job factory builds a new instance through this constructor for each
            // firing; if LOGPATH is unset, DirectoryInfo throws here.
            var logPath = Environment.GetEnvironmentVariable("LOGPATH");
            _info = new DirectoryInfo(logPath);
            _archiveFolderPath = _info.FullName + $@"\Archive";
        }

        public Task Execute(IJobExecutionContext context)
        {
            Archive();
            return Task.CompletedTask;
        }

        public void Archive()
        {
            try
            {

                // GetFiles reads only the top level, so zips in the Archive subfolder are never
                // rescanned. Groups run in date order, and a failure in one group is caught inside
                // MoveFilesToZipByDate, so later groups still run.
                _info.GetFiles()
                    .Select(v => GetFilteredDateTime(v))
                    .Where(v => v != null)
                    .GroupBy(g => g.Item2)
                    .OrderBy(o => o.Key)
                    .ToList()
                    .ForEach(groupFile =>
                    {
                        string zipFileName = $"Logs_{groupFile.Key:yyyy-MM-dd}.zip";

                        MoveFilesToZipByDate(groupFile, zipFileName);
                    });
            }
            catch (Exception)
            {
            }
        }

        private static Tuple<FileInfo, DateTime> GetFilteredDateTime(FileInfo v)
        {
            if (v.Length != 0 && v.Extension.Equals(".log", StringComparison.OrdinalIgnoreCase))
            {
                // For example, service_yyyy-MM-dd.3.log captures yyyy-MM-dd; the optional suffix
                // allows one or two digits, and names are lower-cased first, so .LOG also matches.
                string pattern = @"(?:.*?)(\d{4}-\d{2}-\d{2})(?:\.\d{1,2})?\.log$";
                var match = Regex.Match(v.Name.ToLower(), pattern);

                if (match.Success && DateTime.TryParseExact(match.Groups[1].Value, "yyyy-MM-dd", null, DateTimeStyles.None, out DateTime date))
                {
                    // TryParseExact has already rejected impossible dates such as month 13, and
                    // today's files are kept in place.
                    if (date.Date < DateTime.Today.Date)
                    {
                        return new Tuple<FileInfo, DateTime>(v, date);
                    }
                }
            }

            return null;
        }

        private void MoveFilesToZipByDate(IGrouping<DateTime, Tuple<FileInfo, DateTime>> groupFile, string zipFileName)
        {
            try
            {
                if (!Directory.Exists(_archiveFolderPath))
                {
                    Directory.CreateDirectory(_archiveFolderPath);
                }

                string zipFilePath = Path.Combine(_archiveFolderPath, zipFileName);
                // Update appends to an existing day's zip, so a later pass for the same date adds
                // entries to it rather than replacing it.
                ZipArchiveMode mode = File.Exists(zipFilePath) ? ZipArchiveMode.Update : ZipArchiveMode.Create;
                using (ZipArchive archive = ZipFile.Open(zipFilePath, mode))
                {
                    foreach (var file in groupFile)
                    {
                        archive.CreateEntryFromFile(file.Item1.FullName, file.Item1.Name);
                    }
                }

                // Deletion starts only after the archive is disposed. An exception skips the rest
                // of the group, but files already deleted stay deleted.
                foreach (var file in groupFile)
                {
                    file.Item1.Delete();
                }
            }
            catch
            {

            }
        }
    }
}
