/*
 * Shows how much recording storage each channel of one NVR takes, as name, GB and percentage
 * entries, and exports that list to Excel or HTML. The constructor fills CameraDistributions with
 * just the channel names of the NVR's recorder and device resources, and Load later replaces them
 * with computed sizes. Load fetches statistics for every known NVR on a worker thread
 * (SetStatistics), runs Calculation to derive per-channel retention in the two shared maps, and
 * then keeps only this NVR's channels. A channel's size is its bitrate times its retention, and
 * its percentage is taken against TotalCount.
 */
using ClosedXML.Excel;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Common.Helpers;
using Dravavik.Dashboard.Helper;
using Colors = Dravavik.Dashboard.Constants.ColorConstants;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics
{
    public class StorageDistribution: WidgetVm
    {
        private const string DayPeriod = "Day";
        private const string HourPeriod = "Hour";
        private const string WeekPeriod = "Week";
        private const string All = "All";
        private const string ChannelName = "Channel Name";
        /// <summary>
        /// Used as the data column header on both kinds of Excel sheet.
        /// </summary>
        private const string StorageDistributionChannelName = "Storage Distribution Channel Name  (GB)";

        private readonly CompositeDisposable _compositeDisposable = [];
        private readonly IDashboardService _dashboardService;
        private readonly IFileService _fileService;
        /// <summary>
        /// Keyed by NVR id and filled by SetStatistics; entries stay between loads and are
        /// overwritten in place.
        /// </summary>
        private readonly Dictionary<Guid, NvrInfo> _nvrInfoMap = [];
        private readonly string _nvrId;
        /// <summary>
        /// Keyed by recording source id string; SetStatistics replaces an entry with a fresh
        /// ResInfo each time that source shows up.
        /// </summary>
        private readonly Dictionary<string, ResInfo> _resourceInfoMap = [];
        private readonly IResourceService _resourceService;
        private ObservableCollection<CameraModelInfo> _cameraDistributions = [];
        /// <summary>
        /// Replaced on every ResourceStream emission and read by SetStatistics to match recording
        /// sources to known resources.
        /// </summary>
        private List<ResourceModel>? _resourceModels = [];
        /// <summary>
        /// Next worksheet row for AddExcelContent; each call resets it to 2 because row 1 holds the
        /// header.
        /// </summary>
        private int _count = 2;

        public StorageDistribution(IResourceService resourceService,
            StatisticsItemVm contentVm,
            IFileService fileService, IDashboardService dashboardService)
        {
            _dashboardService = dashboardService;
            _resourceService = resourceService;

            _fileService = fileService;
            
            Header = "Storage Distribution (by channel)";
            _nvrId = contentVm.NvrId.ToString();
            // Each ResourceStream emission runs on the UI dispatcher, because it replaces the
            // bound CameraDistributions collection.
            _compositeDisposable.Add(resourceService.ResourceStream.ObserveOn(Application.Current.Dispatcher)
                .Subscribe(r =>
                {
                    // Only Recorder and Device resources that belong to this NVR are kept.
                    _resourceModels = r.Where(v => v.NvrId == contentVm.NvrId && IsSupportedResource(v.ResourceType))
                        .ToList();

                    // Take(1) reads a single DevicesStream value per emission; the device list
                    // itself is not used, it only gates the rebuild.
                    _compositeDisposable.Add(
                        resourceService.DevicesStream.Take(1)
                            .Subscribe(d =>
                            {
                                var list = _resourceModels.Select(v => new CameraModelInfo
                                {
                                    ModelName = v.Name
                                }).ToList();

                                // These placeholder entries carry only names; their sizes stay at
                                // default until Load recomputes them.
                                CameraDistributions = new ObservableCollection<CameraModelInfo>(list);
                                TotalCount = contentVm.AllocatedSize;
                            }));
                }));

            _fileService = fileService;
        }

        public ObservableCollection<CameraModelInfo> CameraDistributions
        {
            get => _cameraDistributions;
            set => SetProperty(ref _cameraDistributions, value);
        }
        

        public string Header { get; set; }
        /// <summary>
        /// Divisor for each channel's percentage in LoadNVRInfo, taken from the content view
        /// model's AllocatedSize.
        /// </summary>
        public long TotalCount { get; set; }

        public override void Dispose()
        {
            _compositeDisposable.Dispose();
            base.Dispose();
        }

        public override void ExecuteExportCommand(string format)
        {
            // Only "XLS" is handled; any other format string does nothing.
            if (format == "XLS")
                ExportExcel();
        }

        public override void ExecuteHTMLExportCommand(string chartImageInBase64)
        {
            string content = string.Empty;
            try
            {
                // Slots are header, two column titles and the chart image; the base64 string goes
                // straight into the img src attribute.
                string contentStarting = @"<html><head></head><body><div style=""margin:15px;""><h2>{0}</h2> <table><thead><tr><th>{1}</th><th>{2}</th></tr></thead><tbody><tr><td><img src={3}></td><td><table><tbody><tr>";
                string statusBadge = "<td><span style=\"background-color:{0};box-shadow: 0px 0px 8px 0px {1}; height:12px;width:12px;border-radius:50%;display:inline-block;margin-right:10px;\"></span><span> {2}</span></td><td style =\"padding-left:15px;\"> {3} </td>";

                StringBuilder sb = new StringBuilder();
                sb = sb.Append(string.Format(contentStarting, Header, "Graph", "Channels", chartImageInBase64));

                foreach (var model in CameraDistributions)
                {
                    sb = sb.Append("<tr>");
                    // Group is cycled through 0–9 by LoadNVRInfo, so it picks one of ten entries
                    // in colorsInfo for both the dot color and its glow.
                    sb.Append(string.Format(statusBadge, Colors.colorsInfo[model.Group], Colors.colorsInfo[model.Group], model.ModelName, model.Value.ToString() + " GB"));
                    sb = sb.Append("</tr>");
                }

                sb = sb.Append("</table>");
                content = sb.ToString();

                // Any exception while building or saving is swallowed, so a failed export gives no
                // feedback.
                _fileService.SaveTextAs(new FileDetails
                {
                    Content = content,
                    Name = $"Dashboard_NVRs_and_Storage_Distribution_{DateTime.Now:yyyy.MM.dd_HH.mm}.html",
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sums samples of the chosen period across sources, position by position: [1,2] and
        /// [3,4,5] give [4,6,5]. The returned average is the sum of every source's period average,
        /// not their mean, and a null list gives (null, 0).
        /// </summary>
        public (List<float> resultArray, double average) GetBandwidthByPeriod(List<StatisticsPayload>? bandwidthArray,
            string? period, string? sourceType = null)
        {
            if (bandwidthArray == null) return (null, 0);
            // A blank period means Hour; any value other than Hour or Day falls through to Week.
            if (String.IsNullOrWhiteSpace(period)) period = HourPeriod;
            var average = 0.0;

            var resultArray = new List<float>();

            bandwidthArray.ForEach(source =>
            {
                var currentSampling = period.Equals(HourPeriod) ? source.Data.Hour :
                    period.Equals(DayPeriod) ? source.Data.Day : source.Data.Week;
                // Added for every source, even those skipped by the sourceType filter below.
                average += currentSampling.Average;
                if (sourceType != null) // if only recording bandwidth
                {
                    if (source.SourceType == sourceType)
                        for (var i = 0; i < currentSampling.Sampels.Count; i++)
                        {
                            // A longer sample list extends the result; a shorter one only adds
                            // into the leading positions.
                            if (resultArray.Count <= i)
                                resultArray.Add(currentSampling.Sampels[i]);
                            else
                                resultArray[i] += currentSampling.Sampels[i];
                        }
                }
                else
                {
                    for (int i = 0; i < currentSampling.Sampels.Count; i++)
                    {
                        if (resultArray.Count <= i)
                            resultArray.Add(currentSampling.Sampels[i]);
                        else
                            resultArray[i] += currentSampling.Sampels[i];
                    }
                }
            });


            return (resultArray, average);
        }

        /// <summary>
        /// Parses an ISO 8601 duration such as "P7D" with XmlConvert; null or text that won't parse
        /// gives TimeSpan.Zero instead of throwing.
        /// </summary>
        public TimeSpan GetDuration(string? data)
        {
            if (data == null) return new TimeSpan();
            try
            {
                return XmlConvert.ToTimeSpan(data);
            }
            catch
            {
            }

            return new TimeSpan();
        }

        public override void Load()
        {
            // LoadNVRInfo is async void, so Load returns before the statistics arrive.
            LoadNVRInfo(_nvrId);
        }

        public override void CleanUp()
        {
            // Disposing the subscriptions stops the ResourceStream updates.
            _compositeDisposable?.Dispose();
            CameraDistributions.Clear();
            _resourceModels?.Clear();
            _resourceInfoMap.Clear();
            _nvrInfoMap.Clear();
            base.CleanUp();
        }

        /// <summary>
        /// A non-empty param writes the three-column layout that matches AddExcelHeader's "All"
        /// header; an empty one writes the two-column per-channel layout.
        /// </summary>
        private void AddExcelContent(IXLWorksheet worksheet, List<CameraModelInfo> deviceinfo,string param = "" )
        {
            if (String.IsNullOrEmpty(param))
            {
                _count = 2;
                foreach (var device in deviceinfo)
                {
                    worksheet.Cell($"A{_count}").Value = device.ModelName;
                    // The " GB" suffix is literal text in the custom format, so 12.5 is written as
                    // the text "12.50 GB".
                    worksheet.Cell($"B{_count}").Value = device.Value.ToString("0.00 GB");
                    _count++;
                }
            }
            else
            {
                _count = 2;
                foreach (var device in deviceinfo)
                {
                    worksheet.Cell($"A{_count}").Value = device.ModelName;
                    // Columns A and B both get the channel name, below the "All" and "Channel
                    // Name" headers.
                    worksheet.Cell($"B{_count}").Value = device.ModelName;
                    worksheet.Cell($"C{_count}").Value = device.Value.ToString("0.00 GB");
                    _count++;
                }

            }
        }

        /// <summary>
        /// The param choice must match the one passed to AddExcelContent so the columns line up.
        /// </summary>
        private void AddExcelHeader(IXLWorksheet worksheet, string param = "")
        {

            if (!String.IsNullOrEmpty(param))
            {
                worksheet.Cell("A1").Value = All;
                worksheet.Cell("B1").Value = ChannelName;
                worksheet.Cell("C1").Value = StorageDistributionChannelName;
            }
            else
            {
                worksheet.Cell("A1").Value = ChannelName;
                worksheet.Cell("B1").Value = StorageDistributionChannelName;
            }
        }

        /// <summary>
        /// Works out, for every NVR, how long each of its channels can keep recordings and whether
        /// that meets the NVR's expected retention. Channels with a fixed limit are handled first
        /// and each one changes the time left for the rest, and the FIFO channels then get that
        /// remaining time. Results are written into the ResInfo objects in _resourceInfoMap.
        /// </summary>
        private Dictionary<string, ResInfo> Calculation()
        {
            foreach (var nvrInfo in _nvrInfoMap)
            {
                var nvr = nvrInfo.Value;
                string errRecordingStatus = "Error";
                // Example: NvrAverage 81920 gives 10 MB/s, and NvrStorage 1000 GB gives 1,024,000
                // MB.
                double nvrMbPerSec = nvr.NvrAverage / 8 / 1024; // MB/s
                int nvrStorageMb = nvr.NvrStorage * 1024; // GB to MB

                // With the numbers above this is 102,400 s, about 1.19 days; a zero bitrate is
                // taken as unlimited time.
                double totalRecordingSecNvr =
                    nvrMbPerSec == 0 ? double.PositiveInfinity : nvrStorageMb / nvrMbPerSec; // seconds

                var resourcesByNvrId = _resourceInfoMap
                    .Where(v => v.Value.NvrId == nvrInfo.Key)
                    .ToList();

                // A Limit below zero (set to -1 by SetResourceData when no retention is
                // configured) marks a FIFO channel that shares whatever storage is left.
                var fifoList = resourcesByNvrId
                    .Where(resource => resource.Value.Limit < 0)
                    .Select(v => v.Value)
                    .ToList();

                resourcesByNvrId
                    .Where(resource => resource.Value.Limit >= 0)
                    .Select(v => v.Value)
                    .ToList()
                    .ForEach(resource =>
               {
                   if (!resource.IsRecording)
                   {
                       resource.RecMethod = errRecordingStatus;
                   }

                   // A channel counts as an error when it is not recording or already carries the
                   // "Error" method.
                   if (resource.RecMethod != errRecordingStatus)
                   {
                       // A limit shorter than the time the NVR can hold reserves that channel's
                       // share up front. A limit that doesn't fit moves the channel to the FIFO
                       // list.
                       if (resource.Limit < ToDays(totalRecordingSecNvr))
                       {
                           double channelMbPerSec = resource.Average / 8 / 1024; // MB/s
                           double usedSpace =
                               resource.Limit * 60 * 60 * 24 * channelMbPerSec;
                           // Continuing the example, a 1-day limit at 1 MB/s uses 86,400 MB,
                           // giving (1,024,000 − 86,400) / (10 − 1) ≈ 104,178 s, about 1.21 days.
                           // Each pass subtracts only the current channel from the full NVR
                           // storage and bitrate.
                           totalRecordingSecNvr = (nvrStorageMb - usedSpace) / (nvrMbPerSec - channelMbPerSec);
                       }
                       else
                       {
                           fifoList.Add(resource);
                       }

                       resource.Retention = resource.Limit;
                       resource.Desired = nvr.NvrDesired;
                       // With the example, 1 <= floor(1.21) = 1, so the channel is healthy.
                       resource.IsHealthy = resource.Limit <= Math.Floor(ToDays(totalRecordingSecNvr));
                       resource.RecordingTime = resource.Desired + " / " + resource.Limit;
                   }
                   else
                   {
                       resource.Desired = nvr.NvrDesired;
                       resource.IsHealthy = false;
                       resource.RecordingTime = errRecordingStatus;
                       resource.Retention = 0;
                   }
               });

                // Also holds the limited channels that didn't fit, which are judged here against
                // the NVR's desired days instead of their limit.
                fifoList.ForEach(resource =>
                {
                    if (!resource.IsRecording)
                    {
                        resource.RecMethod = errRecordingStatus;
                    }

                    if (resource.RecMethod != errRecordingStatus)
                    {
                        // For FIFO channels Retention is kept in seconds, while limited channels
                        // above keep it in days; LoadNVRInfo converts based on the sign of Limit.
                        resource.Retention = totalRecordingSecNvr;
                        if (Double.IsInfinity(resource.Retention))
                        {
                            resource.IsHealthy = false;
                            resource.Retention = 0;
                        }
                        else
                        {
                            resource.Desired = nvr.NvrDesired;
                            // Example: desired 1 day and about 1.21 days available gives healthy;
                            // desired 2 gives unhealthy.
                            resource.IsHealthy = resource.Desired <= Math.Floor(ToDays(totalRecordingSecNvr));
                        }
                            
                        resource.Desired = nvr.NvrDesired;
                        resource.RecordingTime = resource.Desired + " / " + resource.Limit;
                    }
                    else
                    {
                        resource.Desired = nvr.NvrDesired;
                        resource.IsHealthy = false;
                        resource.RecordingTime = errRecordingStatus;
                        resource.Retention = 0;
                    }

                    // Runs for error channels too, so whenever the NVR time is finite their
                    // Retention also ends up as that time in seconds.
                    if (!Double.IsInfinity(totalRecordingSecNvr))
                    {
                        resource.Retention = totalRecordingSecNvr;
                    }
                });
            }

            return _resourceInfoMap;
        }

        /// <summary>
        /// Builds an "All" sheet with every channel, then one sheet per channel name
        /// (case-insensitive), and hands the workbook to the file service. Only cancellation
        /// exceptions are caught; others reach the caller.
        /// </summary>
        private void ExportExcel()
        {
            try
            {
                using var wb = new XLWorkbook();
                var worksheet = wb.Worksheets.Add(All);
                AddExcelHeader(worksheet, All);
                // The filter is set before the rows are written, so RangeUsed covers just the
                // header row at this point.
                worksheet.RangeUsed().SetAutoFilter();
                AddExcelContent(worksheet, CameraDistributions.ToList(),All);

                // Channels whose names differ only in case share one sheet, and sheets are added
                // in upper-cased name order.
                var groups = CameraDistributions
                    .GroupBy(a => a.ModelName.ToUpperInvariant())
                    .Select(group => new
                    {
                        GroupName = group.Key,
                        Data = group.OrderBy(x => x.ModelCount)
                    })
                    .OrderBy(group => group.Data.First().ModelName.ToUpperInvariant());

                foreach (var group in groups)
                {
                    // The group name goes through ExcelSheetName.Unique together with the workbook
                    // before it is used as a sheet name.
                    worksheet = wb.Worksheets.Add(ExcelSheetName.Unique(wb, group.GroupName));

                    AddExcelHeader(worksheet);
                    worksheet.RangeUsed().SetAutoFilter();
                    AddExcelContent(worksheet, group.Data.ToList());

                }

                _fileService.SaveWorkbookAs(new FileDetails
                {
                    Name = $"Dashboard_NVRs_and_Storage_Distribution_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx"
                }, wb);
            }
            catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// "Continues" is mapped to "Continuous", Event and Boost pass through, and anything else
        /// gives an empty string, which Calculation does not treat as an error.
        /// </summary>
        private static string GetRecModeTranslated(string s)
        {
            switch (s)
            {
                case "Continues":
                    return "Continuous";
                case "Event":
                    return "Event";
                case "Boost":
                    return "Boost";
                default:
                    return "";
            }
        }

        private bool IsSupportedResource(ResourceType resResourceType)
        {
            return resResourceType == ResourceType.Recorder || resResourceType == ResourceType.Device;
        }

        /// <summary>
        /// Exceptions from fetching or calculating are swallowed, leaving CameraDistributions as it
        /// was when the failure came before the Clear.
        /// </summary>
        private async void LoadNVRInfo(string nvr)
        {
            try
            {
                // Must finish before Calculation, which reads the maps this call fills.
                await SetStatistics();

                Dictionary<string, ResInfo> resourceModelsPerNvr = Calculation();

                CameraDistributions.Clear();
                foreach (var entry in resourceModelsPerNvr)
                {
                    ResInfo resource = entry.Value;
                    if (_nvrId == resource.NvrId.ToString())
                    {
                        // FIFO channels hold Retention in seconds, so it is divided down to days;
                        // limited channels use their Limit in days.
                        var retention = resource.Limit < 0 ? resource.Retention / 60 / 60 / 24 : resource.Limit; //days, fifo
                        // Bitrate divided by 8, 1024 and 1024 gives GB per second, times 86,400
                        // gives GB per day. Example: Average 8192 over 2 days gives 84.375 × 2 =
                        // 168.75 GB.
                        var bandwidth = resource.Average / 8 / 1024 / 1024 * 60 * 60 * 24 * retention;

                        // ModelCount is the size as a percentage of TotalCount, both rounded to
                        // two decimals.
                        CameraDistributions.Add(new CameraModelInfo
                        {
                            ModelName = resource.Name,
                            ModelCount = Math.Round(bandwidth * 100 / TotalCount, 2),
                            Value = Math.Round(bandwidth, 2)
                        });
                        // Renumbers every entry after each add so groups run 0–9 and wrap,
                        // matching the ten colors used by the HTML export.
                        var groupIndex = 0;
                        foreach (var cdItem in CameraDistributions)
                        {
                            cdItem.Group = groupIndex;
                            groupIndex++;
                            if (groupIndex == 10) groupIndex = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Copies name and NVR details from the resource, then takes recording settings from the
        /// playback entry whose key equals the resource id. If several match, the last one wins.
        /// </summary>
        private void SetResourceData(ResourceModel? resource, ResInfo resourceObj, List<RecordingInfo> Playbacks)
        {
            if (resource == null) return;
            resourceObj.Name = resource.Name;
            resourceObj.Nvr = _resourceService.NvrStreamModels
                .FirstOrDefault(k => k.Id == resource.NvrId);
            resourceObj.NvrId = resource.NvrId;
            resourceObj.NvrName = resourceObj.Nvr?.Name ?? "No NVR Name";
            Playbacks.ForEach(playback =>
            {
                if (playback.Key == resource.Id.ToString())
                {
                    // Only the last mode in the list is used.
                    string recModeTranslated = GetRecModeTranslated(playback.Value.Mode[playback.Value.Mode.Count - 1]);
                    resourceObj.Id = playback.Value.SourceId;
                    resourceObj.RecMethod = recModeTranslated;
                    // A zero duration, including a missing or unparseable one, gives -1 (FIFO).
                    // Otherwise the limit is whole days, so "PT12H" gives 0 and "P7D" gives 7.
                    resourceObj.Limit = GetDuration(playback.Value.Retention).TotalMilliseconds == 0
                        ? -1
                        : GetDuration(playback.Value.Retention).Days;
                    resourceObj.IsRecording = playback.Value.Enabled;
                }
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread and writes into _nvrInfoMap and _resourceInfoMap for every
        /// NVR in NvrStreamModels, not just this one.
        /// </summary>
        private async Task SetStatistics()
        {
            await Task.Run(async () =>
            {
                var nvrsDtos = _resourceService.NvrStreamModels
                    .Select(k => (k.Id, _dashboardService.GetNVRInfo(k.Id)))
                    .ToList();

                // All NVR requests run at once; reading Result afterwards doesn't block because
                // every task has completed.
                await Task.WhenAll(nvrsDtos.Select(p => p.Item2));

                var dtos = nvrsDtos
                    .Select(p => (p.Id, p.Item2.Result))
                    .ToList();

                dtos.ForEach(k =>
                {
                    // Creates the entry first so every NVR has one, even when its response is
                    // null.
                    if (!_nvrInfoMap.TryGetValue(k.Id, out _))
                    {
                        _nvrInfoMap.Add(k.Id, new NvrInfo());
                    }

                    var dto = k.Result;
                    if (dto != null)
                    {
                        // Only allocated volumes count, and volumes of type "Archiving" are left
                        // out; the sum is in GB, as Calculation's conversion shows.
                        var nvrStorage = dto.RecordingStorage.Volumes
                            .Select(v => v.Allocated && v.StorageType != "Archiving" ? v.AllocatedSize : 0)
                            .Sum();
                        var bandwidth = dto.RecordingBitrate;
                        var incomingBitrate = dto.IncomingBitrate;
                        var playbacks = dto.RecordingInfo;
                        var retentionData = dto.RecordingStorage;
                        // The summed hourly average of all recording sources becomes the NVR's
                        // total bitrate.
                        var nvrAverage = GetBandwidthByPeriod(bandwidth, HourPeriod).average;

                        _nvrInfoMap[k.Id].NvrAverage = nvrAverage;

                        _nvrInfoMap[k.Id].NvrStorage = nvrStorage;
                        _nvrInfoMap[k.Id].NvrDesired = GetDuration(retentionData.ExpectedRetention).Days;

                        playbacks.ForEach(v =>
                        {
                            // Only sources with at least one recording time and a matching known
                            // resource get an entry.
                            if (v.Value.NewestRecordingTime != null ||
                                v.Value.OldestRecordingTime != null)
                            {
                                var resource = _resourceModels?.FirstOrDefault(o => o.Id.ToString() == v.Value.SourceId);
                                if (resource != null)
                                {
                                    _resourceInfoMap[v.Value.SourceId] = new();
                                    SetResourceData(resource, _resourceInfoMap[v.Value.SourceId], playbacks);
                                }
                            }
                        });

                        // Must run after the entries are created, since only sources already in
                        // the map get their hourly average and data.
                        bandwidth.ForEach(v =>
                        {
                            if (_resourceInfoMap.ContainsKey(v.Id) && v.Data != null)
                            {
                                _resourceInfoMap[v.Id].Average = v.Data.Hour.Average;
                                _resourceInfoMap[v.Id].Bandwidth = v.Data;
                            }
                        });

                        incomingBitrate.ForEach(v =>
                        {
                            if (_resourceInfoMap.ContainsKey(v.Id) && v.Data != null)
                            {
                                _resourceInfoMap[v.Id].IncomingBandwidth = v.Data;
                            }
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Converts seconds to days; infinity stays infinity.
        /// </summary>
        private static double ToDays(double sec)
        {
            return sec / 60.0 / 60 / 24;
        }

        /// <summary>
        /// Per-NVR totals: summed hourly bitrate, expected retention in days and recording storage
        /// in GB.
        /// </summary>
        public class NvrInfo
        {
            public double NvrAverage { get; set; }
            public int NvrDesired { get; set; }
            public int NvrStorage { get; set; }
        }

        /// <summary>
        /// Per-channel working record shared by SetStatistics, SetResourceData, Calculation and
        /// LoadNVRInfo.
        /// </summary>
        private class ResInfo
        {
            public double Average { get; set; }
            public Data? Bandwidth { get; set; }
            public int Desired { get; set; }
            public string? Id { get; set; }
            public Data? IncomingBandwidth { get; set; }
            public bool IsHealthy { get; set; }
            public bool IsRecording { get; set; }
            /// <summary>
            /// Retention limit in whole days, or -1 for a FIFO channel with no configured limit.
            /// </summary>
            public double Limit { get; set; }
            public string Name { get; set; }
            public Nvr Nvr { get; internal set; }
            public Guid NvrId { get; internal set; }
            public string NvrName { get; internal set; }
            public string RecMethod { get; set; }
            public string RecordingTime { get; set; }
            /// <summary>
            /// Days for limited channels, seconds for FIFO channels, and 0 for error channels or
            /// when the NVR time is unlimited.
            /// </summary>
            public double Retention { get; set; }
        }
    }
}
