/*
 * Exports alarm and event search results to HTML and Excel files in a folder chosen through the
 * file service. Each public export method pages through the search service 1000 rows at a time. It
 * starts each page's rendering and saving as a separate task that it does not await, so pages are
 * written while later pages are still being fetched. Alarm exports choose an HTML layout per alarm
 * from its event type, and in Excel they spread rows over an "All" sheet plus one sheet per alarm
 * name. Event exports choose one layout for a whole page from its first LPR or access-control
 * result. Date formatting and card-holder names come from fields refreshed by stream subscriptions
 * set up in the constructor, while related resources and procedure steps are looked up in the
 * resource and cached-alarm lists the caller passes in.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Helpers;
using Dravavik.Search.Helpers;
using Dravavik.Search.ViewModels;

namespace Dravavik.Search.Services
{
    /// <summary>
    /// Instance state is limited to the injected services and the two values pushed by
    /// subscriptions. Everything about one export travels through parameters, so overlapping
    /// exports share only the subscribed date format and partner-user list.
    /// </summary>
    public class EventAlarmExportService : IEventAlarmExportService
    {
        /// <summary>
        /// Fixed pattern used only for LPR detection times: abbreviated month name, two-digit day,
        /// four-digit year, then 12-hour time with AM/PM, the same whatever the user's locale.
        /// </summary>
        private const string DateTimeFormat2 = "MMM dd, yyyy hh:mm tt";
        /// <summary>
        /// Rebuilt from the current culture's short date and long time patterns each time the
        /// locale stream emits, then applied with the invariant culture. The order of parts follows
        /// the user's locale while month and AM/PM names stay invariant. It is null until the first
        /// emission, and DateTime.ToString with a null format falls back to the general "G"
        /// pattern.
        /// </summary>
        private string _dateTimeFormat;
        private readonly IEventAlarmService _eventAlarmService;
        private readonly IFileService _fileService;
        private readonly IAlarmService _alarmService;
        /// <summary>
        /// Latest list pushed by the resource service, used to turn an access-control UserId into a
        /// card-holder name. It is null until the stream emits; the lookups use ?. on it, so that
        /// case renders as N/A.
        /// </summary>
        private List<VaxPartnerUser> _vaxPartnerUsers;

        public EventAlarmExportService(IEventAlarmService eventAlarmService, IFileService fileService, IAlarmService alarmService, ILocaleService localeService, IResourceService resourceService)
        {
            _eventAlarmService = eventAlarmService;
            _fileService = fileService;
            _alarmService = alarmService;
            // The subscription handles are discarded, so both fields keep following their streams
            // for as long as the streams emit to this instance.
            localeService.CultureInfoStream.Subscribe(m => { _dateTimeFormat = m.DateTimeFormat.ShortDatePattern + " " + m.DateTimeFormat.LongTimePattern; });
            resourceService.VaxPartnerUsersStream.Subscribe(m => { _vaxPartnerUsers = m; });
        }

        /// <summary>
        /// Exports every alarm matching the request to one or more HTML files, 1000 alarms per
        /// file. The cached alarms and resources supply related-resource and procedure names, and
        /// the event models supply event-type descriptions.
        /// </summary>
        public async Task ExportHtmlAsync(AlarmSearchRequest alarmSearchRequest, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels)
        {
            var location = _fileService.GetFolderPath();
            // A null or empty folder path ends the export before any search is run or anything is
            // written.
            if (string.IsNullOrEmpty(location))
            {
                return;
            }

            if (alarmSearchRequest != null)
            {
                // The timestamp has minute resolution, so two exports started in the same minute
                // produce the same base name.
                var fileName = $"Alarm Report.{DateTime.Now:yyyy.MM.dd_HH.mm}.html";
                var noOfRecordsPerPage = 1000;
                // The request object is changed in place. Paging starts at row 1 and advances by
                // 1000 each round, so after the export the caller's request points past the last
                // page.
                alarmSearchRequest.FetchFromRowNumber = 1;
                alarmSearchRequest.NumberOfRowsToFetch = noOfRecordsPerPage;
                var searchReport = await _eventAlarmService.GetAlarmSearchReport(alarmSearchRequest);
                var detectOnlyPage = true;
                var pageNumber = 1;
                // Each round holds one page and has already requested the next. For example, with
                // 2500 matches the fetches start at rows 1, 1001, 2001 and 3001, the last returns
                // nothing, and three pages are exported.
                while (searchReport != null && searchReport.AlarmQueryReportList.Count > 0)
                {
                    // Alarms in each HTML page are ordered by AlarmID from highest to lowest
                    // before rendering.
                    var alarmList = searchReport.AlarmQueryReportList.OrderByDescending(v => v.AlarmID);
                    alarmSearchRequest.FetchFromRowNumber += noOfRecordsPerPage;
                    // The next page is fetched before the current one is exported, so the first
                    // round can tell whether a second page exists at all.
                    searchReport = await _eventAlarmService.GetAlarmSearchReport(alarmSearchRequest);
                    var isLastPage = false;
                    // Only the first round computes the flag, and every later round passes false.
                    // It is therefore true only when the whole result fits in one page. For
                    // example, 800 matches give a single file with no suffix, which is then
                    // opened, while 1500 matches give _1 and _2 files and neither is opened.
                    if (detectOnlyPage)
                    {
                        detectOnlyPage = false;
                        isLastPage = searchReport == null || searchReport.AlarmQueryReportList.Count == 0;
                    }

                    // The returned task is discarded. The loop moves on to the next fetch while
                    // this page renders and saves, and the public method can complete before any
                    // file exists.
                    _ = ExportAlarmHtmlAsync(alarmList.ToList(), resources, cachedAlarms, eventModels, location, fileName, pageNumber, isLastPage);
                    pageNumber += 1;
                }
            }
        }

        /// <summary>
        /// Renders one page of alarms and saves it. The isOnlyPage flag both removes the page
        /// suffix from the name and makes the file open once saved.
        /// </summary>
        private async Task ExportAlarmHtmlAsync(List<AlarmQueryReportObject> alarmQueryReportObjects, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels, string location, string fileName, int pageNumber, bool isOnlyPage)
        {
            var htmlContent = await GetAlarmHtmlContentAsync(alarmQueryReportObjects, resources, cachedAlarms, eventModels);

            // LastIndexOf('.') finds the extension dot rather than the dots inside the timestamp.
            // Page 3 of "Alarm Report.<stamp>.html" is therefore saved as "Alarm
            // Report.<stamp>_3.html".
            var fileDetails = new FileDetails
            {
                Location = location,
                Name = fileName.Insert(fileName.LastIndexOf('.'), isOnlyPage ? "" : $"_{pageNumber}"),
                Content = htmlContent
            };

            _fileService.Save(fileDetails);

            if (isOnlyPage)
            {
                // The path uses the unsuffixed name. It matches the saved file because this branch
                // runs only when no suffix was added.
                var path = location + "\\" + fileName;
                // The file is opened only if it is actually present at the combined path after
                // Save returns.
                if (File.Exists(path))
                {
                    // The quoted path is handed to explorer.exe, which opens it with whatever
                    // program is associated with .html files.
                    new Process
                    {
                        StartInfo =
                        {
                            FileName = "explorer.exe",
                            Arguments = $"\"{path}\""
                        }
                    }.Start();
                }
            }
        }

        /// <summary>
        /// Builds a complete HTML document with one bordered block per alarm: a heading with the
        /// alarm ID, a "Basic Information" bar, and a table whose rows depend on the event type.
        /// </summary>
        private async Task<string> GetAlarmHtmlContentAsync(List<AlarmQueryReportObject> alarmQueryReportObjects, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels)
        {
            // {0} is the only placeholder later filled by string.Format. Any literal brace added
            // to this frame, such as inline CSS in a style block, would need doubling or Format
            // would throw.
            var htmlFrame = "<html><head></head> <body>" +
                            "<div style='max-width:80%;margin: 0 auto;'>" +
                            "<h2 style='font-size:40px;color:#212529;font-weight:bold;'>Alarm Report</h2>{0}</div>" +
                            "</body></html>";
            // Each alarm's block is produced by its own async lambda, so the blocks are collected
            // in a concurrent bag rather than a plain list.
            var divCollection = new ConcurrentBag<string>();
            // Task.WhenAll starts one lambda per alarm. Each lambda awaits its event-specific rows
            // before adding its finished block.
            await Task.WhenAll(alarmQueryReportObjects.Select(async (alarmQueryReportObject, i) =>
            {
                {
                    // The alarm ID is inserted as is, while the event-specific rows supply the
                    // whole table body.
                    var div = $@"
                            <div>
	                            <div class='Rectangle' style=' margin: 32px 0 24px;padding: 21px 12px 16px;border: solid 1px #dee2e6;color:#212529;font-size:27px;'>{"Alarm Id"} {alarmQueryReportObject?.AlarmID}</div>
	                            <div class='Rectangle-Copy-2' style='margin: 32px 0 24px;padding: 21px 16px;border: solid 1px #dee2e6;font-size:17px;font-weight:bold;color:#000;'>Basic Information</div>

	                            <table class='device-table table table-striped' style='width:100%;border-collapse:collapse; font-size: 16px;color: #212529;font-family: Arial, sans-serif;'>
		                            <tbody>{await GetEventSpecificHtmlAsync(alarmQueryReportObject, resources, cachedAlarms, eventModels)}

		                            </tbody>
	                            </table>
                            </div>
                            ";
                    divCollection.Add(div);
                }
            }));
            // The blocks are joined in the bag's enumeration order, reversed, and passed to the
            // frame as an argument. Braces inside alarm data are therefore not parsed as format
            // items.
            return string.Format(htmlFrame, string.Join("", divCollection.Reverse()));
        }

        /// <summary>
        /// Chooses the row layout for one alarm from its event type. Only the access-control layout
        /// ignores the event models.
        /// </summary>
        private async Task<string> GetEventSpecificHtmlAsync(AlarmQueryReportObject alarmQueryReportObject, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels)
        {
            switch (alarmQueryReportObject.EventType)
            {
                case EventType.VMDDetected:
                    return await GetEventVmdHtmlAsync(alarmQueryReportObject, resources, cachedAlarms, eventModels);
                case EventType.VehiclePlateDetectionEvent:
                    return await GetEventLprHtmlAsync(alarmQueryReportObject, resources, cachedAlarms, eventModels);
                case EventType.AccessControl:
                    return await GetEventAccessControlHtmlAsync(alarmQueryReportObject, resources, cachedAlarms);
                // Any event type other than the three named falls back to the motion-detection
                // layout, which uses only fields common to all alarms.
                default:
                    return await GetEventVmdHtmlAsync(alarmQueryReportObject, resources, cachedAlarms, eventModels);
            }
        }

        /// <summary>
        /// Builds a two-cell row: a bold label and a value spanning three columns, so it lines up
        /// under the four-cell resource row. Only the value is HTML-encoded, and every label passed
        /// in the shown calls is a literal. HtmlEncode returns null for null, so a null value
        /// renders as an empty cell. isGrayed paints the row #f2f2f2, and callers alternate it by
        /// hand to stripe the table.
        /// </summary>
        private static string CreateDefaultRowContent(string key, string value, bool isGrayed = false)
        {
            value = WebUtility.HtmlEncode(value);
            return $@"
            <tr{(isGrayed ? $" style='background-color: {"#f2f2f2"};'" : "")}>
				<td style='font-weight:bold;color: #212529;padding: 16px 12px;width:243px;'>{key}</td>
				<td style='color: #495057;padding:10px 12px;' colspan=3>{value}</td>
			</tr>
            ";
        }

        /// <summary>
        /// Spacer row with the same two-cell shape and widths as a default row but no text. The
        /// access-control event layout puts these around its section titles.
        /// </summary>
        private static string CreateEmptyRowContent()
        {
            return "\r\n" +
                   "            <tr>\r\n" +
                   "\t\t\t\t<td style='font-weight:bold;color: #212529;padding: 16px 12px;width:243px;'></td>\r\n" +
                   "\t\t\t\t<td style='color: #495057;padding:10px 12px;' colspan=3></td>\r\n" +
                   "\t\t\t</tr>\r\n" +
                   "            ";
        }

        /// <summary>
        /// Section heading row that spans all four columns and has a border. The title is inserted
        /// without encoding, so it must already be valid HTML, as the literal titles passed here
        /// are.
        /// </summary>
        private static string CreateTitleContent(string title)
        {
            return "\r\n" +
                   "            <tr>\r\n" +
                   "\t\t\t\t<td colspan=4 style='width:243px;font-weight:bold;color: #000;padding:16px 12px; border: solid 1px #dee2e6;font-size:17px'>" + title + "</td>\r\n" +
                   "\t\t\t</tr>\r\n" +
                   "            ";
        }

        /// <summary>
        /// Same four-column shape as a title row but with grey text, marking subsections such as
        /// "LPR Details" or "Response procedure".
        /// </summary>
        private static string CreateSubTitleContent(string title)
        {
            return "\r\n" +
                   "            <tr>\r\n" +
                   "\t\t\t\t<td colspan=4 style='width:243px; font-weight:bold;color: #495057; border: solid 1px #dee2e6;padding: 16px 12px;font-size:17px;'>" + title + "</td>\r\n" +
                   "\t\t\t</tr>\r\n" +
                   "            ";
        }

        /// <summary>
        /// Numbered heading placed above each event block. hasBorder switches to the boxed style
        /// used by the LPR layout; without it only a bottom margin is set. The title is not
        /// encoded.
        /// </summary>
        private static string CreateH2TitleContent(string title, bool hasBorder = false)
        {
            return $@"<div style='{(hasBorder ? "margin: 32px 0 24px;padding: 5px 12px;border: solid 1px #dee2e6;color:#212529;font-size:27px;" : "margin: 0px 0 10px;")}'>
            <h2 style='margin:0px;font-size:30px;color:#212529;font-weight:bold;'>{title}</h2>
        </div>";
        }

        /// <summary>
        /// Builds the four-cell resources row: the triggering resource name, then the related
        /// resource names with each on its own line through &lt;br/&gt;. An empty related list
        /// leaves the last cell empty.
        /// </summary>
        private static string CreateResourceContent(string triggeredResourceName, IEnumerable<string> relatedResourceList, bool isGrayed = false)
        {
            triggeredResourceName = WebUtility.HtmlEncode(triggeredResourceName);
            // Encoding is deferred by Select, so the names are encoded only when string.Join
            // enumerates them in the returned markup.
            relatedResourceList = relatedResourceList?.Select(r => WebUtility.HtmlEncode(r));
            return $@"
			<tr{(isGrayed ? $" style='background-color: {"#f2f2f2"};'" : "")}>
				<td style=' font-weight:bold;color: #212529;width:273px;padding: 16px 12px;'>{"Triggered"}</td>
				<td style='color: #495057;padding:10px 12px;'>{triggeredResourceName}</td>
				<td style='font-weight:bold;color: #495057;padding: 16px 12px;'> {"Related"}</td>
				<td style='color: #495057;padding:10px 12px;'>{string.Join("<br/>", relatedResourceList)}</td>
			</tr>
            ";
        }

         /// <summary>
         /// The alarm service turns the stored image path into a URL, which is then HTML-encoded
         /// for the src attribute. The alt text shows when the browser cannot load the image. The
         /// method is not static because it needs _alarmService, and the image box is 350 by 200
         /// pixels.
         /// </summary>
         private string CreateImageContent(string imagePath)
        {
            return @"
            <tr>
                <td style='font-weight:bold;color: #495057;padding:10px 12px;width:325px;'>Image</td>
                <td style='vertical-align:top;padding:5px 2px;' colspan='3'>
                    <div style='display: flex;align-items: center;justify-content: flex-start;height:200px;width:80%;margin-left:10px;'>
                        <img style='display: flex;' width='350px' height='200px' alt='NO IMAGE AVAILABLE' src='" + WebUtility.HtmlEncode(_alarmService.GetImageUrl(imagePath)) +"' />\r\n" +
                   "                    </div>\r\n" +
                   "                </td>\r\n" +
                "            </tr>\r\n" +
                "            ";
        }
        
        /// <summary>
        /// Same construction as CreateImageContent, but labelled for the cropped license-plate
        /// image and drawn 100 pixels tall instead of 200.
        /// </summary>
        private string CreatePlateImageContent(string imagePath)
        {
            return @"
            <tr>
                <td style='font-weight:bold;color: #495057;padding:10px 12px;width:325px;'>License Plate Image</td>
                <td style='vertical-align:top;padding:5px 2px;' colspan='3'>
                    <div style='display: flex;align-items: center;justify-content: flex-start;height:200px;width:80%;margin-left:10px;'>
                        <img style='display: flex;' width='350px' height='100px' alt='NO IMAGE AVAILABLE' src='" + WebUtility.HtmlEncode(_alarmService.GetImageUrl(imagePath)) + "' />\r\n" +
                   "                    </div>\r\n" +
                   "                </td>\r\n" +
                "            </tr>\r\n" +
                "            ";
        }

        private static string CreateProcedureContent(IEnumerable<EventAlarmActionVm> procedureDetails)
        {
            // Each action becomes a numbered row, numbered from i + 1. The background alternates
            // white for even indexes and #f2f2f2 for odd ones, so the first step is white. A null
            // action list becomes an empty list, leaving an empty inner table. A null ActionName
            // shows N/A because HtmlEncode returns null for it. An attachment reads "name (size)"
            // after encoding.
            return "\r\n" +
                   "            <tr>\r\n" +
                   "\t\t\t\t<td style='width:273px; font-weight:bold;color: #495057;' colspan=4>\r\n" +
                   "\t\t\t\t\t<table style='width: calc(100% + 4px); margin-left: -2px;'>\r\n" +
                   "\t\t\t\t\t\t<tbody>" +
                   string.Join("", procedureDetails?.Select((m, i) =>
                       $@"
							<tr style='background-color: {(i % 2 == 0 ? "white" : "#f2f2f2")};'>
								<td style='padding: 12px; width: 273px; font-weight: bold;'>{i + 1}:</td>
								<td colspan=3 style='padding: 10px 0px 10px 12px; color: rgb(73, 80, 87);'>
									<table style='width: calc(100% + 2px);margin-left:-2px;margin-top: 2px;'>
										<tbody>
                                            <tr style='height: 27px; border-bottom-color: lightgrey; border-bottom-width: 1px; border-bottom-style: solid;'>
												<td colspan=2 style='color: rgb(73, 80, 87); padding-bottom: 5px;'>{WebUtility.HtmlEncode(m.ActionName) ?? "N/A"}</td>
											</tr>
											<tr style='height: 27px;'>
												<td style='color: rgb(73, 80, 87); padding-top: 7px;width:111px;'>Comment:</td>
												<td style='color: rgb(73, 80, 87); padding-top: 7px;'>{(!string.IsNullOrEmpty(m.FileComment) ? WebUtility.HtmlEncode(m.FileComment) : "N/A")}</td>
											</tr>
											<tr style='height: 27px;'>
												<td style='color: rgb(73, 80, 87); padding-top: 7px;width:111px;'>Attachment:</td>
												<td style='color: rgb(73, 80, 87); padding-top: 7px;'>{(!string.IsNullOrEmpty(m.FileName) ? WebUtility.HtmlEncode(m.FileName + " (" + m.FileSize + ")") : "N/A")}</td>
											</tr>
										</tbody>
									</table>
								</td>
							<tr>") ?? new List<string>()) +
                   "\r\n" +
                   "						</tbody>\r\n" +
                   "					</table>\r\n" +
                   "\t\t\t\t</td>\r\n" +
                   "\t\t\t</tr>\r\n" +
                   "            ";
        }

        /// <summary>
        /// Motion-detection layout, which is also the fallback for unlisted event types. It shows
        /// basic alarm rows, the triggering and related resources, and the response procedure
        /// steps.
        /// </summary>
        private async Task<string> GetEventVmdHtmlAsync(AlarmQueryReportObject alarmQueryReportObject, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels)
        {
            // Both lookups run on the thread pool and are awaited one after the other before any
            // rows are assembled.
            var relatedResourceList = await GetRelatedResourceListAsync(alarmQueryReportObject.AlarmConfigurationID, resources, cachedAlarms);
            var procedureDetails = await GetProcedureDetailsAsync(alarmQueryReportObject.ProcedureID, resources);
            // Gray flags alternate starting from the End Time row. The EventType row maps the
            // numeric event type to a description by matching EventCode in eventModels, and gives
            // N/A when no model has that code.
            return $@"
                {CreateDefaultRowContent("Start Time", alarmQueryReportObject.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A")}
                {CreateDefaultRowContent("End Time", alarmQueryReportObject.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A", true)}
                {CreateDefaultRowContent("Triggered Resource", alarmQueryReportObject.ResourceName ?? "N/A")}
                {CreateDefaultRowContent("Alarms", alarmQueryReportObject.AlarmName ?? "N/A", true)}
                {CreateDefaultRowContent("Status", alarmQueryReportObject.AlarmStatus ?? "N/A")}
                {CreateDefaultRowContent("EventType", eventModels.FirstOrDefault(m=>m.EventCode == (int)alarmQueryReportObject.EventType)?.EventDescription ?? "N/A", true)}
                {CreateDefaultRowContent("Owner", alarmQueryReportObject.AssignToUserName ?? "N/A")}
                {CreateTitleContent("Resources")}
                {CreateResourceContent(alarmQueryReportObject.ResourceName, relatedResourceList)}
                {CreateSubTitleContent("Response procedure")}
                {CreateProcedureContent(procedureDetails)}";
        }

        /// <summary>
        /// LPR layout: basic alarm rows and resources, then the scene image, the cropped plate
        /// image and the plate details. It has no response-procedure section.
        /// </summary>
        private async Task<string> GetEventLprHtmlAsync(AlarmQueryReportObject alarmQueryReportObject, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels)
        {
            var relatedResourceList = await GetRelatedResourceListAsync(alarmQueryReportObject.AlarmConfigurationID, resources, cachedAlarms);
            // Confidence goes through ToString with no N/A fallback, so a missing detail object
            // yields an empty cell. The detection time uses the fixed DateTimeFormat2, while the
            // start and end times follow the locale format.
            return $@"
                {CreateDefaultRowContent("Start Time", alarmQueryReportObject.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A")}
                {CreateDefaultRowContent("End Time", alarmQueryReportObject.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A", true)}
                {CreateDefaultRowContent("Triggered Resource", alarmQueryReportObject.ResourceName ?? "N/A")}
                {CreateDefaultRowContent("Alarms", alarmQueryReportObject.AlarmName ?? "N/A", true)}
                {CreateDefaultRowContent("Status", alarmQueryReportObject.AlarmStatus ?? "N/A")}
                {CreateDefaultRowContent("Assigned to", alarmQueryReportObject.AssignToUserName ?? "N/A", true)}
                {CreateTitleContent("Resources")}
                {CreateResourceContent(alarmQueryReportObject.ResourceName, relatedResourceList, true)}
                {CreateSubTitleContent("LPR Details")}
                {CreateImageContent(alarmQueryReportObject.ImagePath)}
                {CreatePlateImageContent(alarmQueryReportObject.EventDetailObject?.CutImagePath)}
                {CreateDefaultRowContent("Plate Number", alarmQueryReportObject.EventDetailObject?.PlateNumber ?? "N/A", true)}
                {CreateDefaultRowContent("Camera", alarmQueryReportObject.EventDetailObject?.CamName ?? "N/A")}
                {CreateDefaultRowContent("Group/List", alarmQueryReportObject.EventDetailObject?.PlateType ?? "N/A")}
                {CreateDefaultRowContent("Country/State", alarmQueryReportObject.EventDetailObject?.Country ?? "N/A", true)}
                {CreateDefaultRowContent("Detection Date/Time", alarmQueryReportObject.EventDetailObject?.DetectionDateTimeValue?.ToString(DateTimeFormat2, CultureInfo.InvariantCulture) ?? "N/A")}
                {CreateDefaultRowContent("Confidence", alarmQueryReportObject.EventDetailObject?.Confidence.ToString(), true)}
                {CreateDefaultRowContent("Vehicle Vendor Name", alarmQueryReportObject.EventDetailObject?.VehicleVendorName ?? "N/A")}
                {CreateDefaultRowContent("Vehicle Color", alarmQueryReportObject.EventDetailObject?.VehicleColor ?? "N/A", true)}
                {CreateDefaultRowContent("Vehicle Class", alarmQueryReportObject.EventDetailObject?.VehicleClass ?? "N/A", true)}
            ";
        }

        /// <summary>
        /// Access-control layout: basic rows including priority, resources, then door details with
        /// the event image and card holder, and finally the response procedure.
        /// </summary>
        private async Task<string> GetEventAccessControlHtmlAsync(AlarmQueryReportObject alarmQueryReportObject, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms)
        {
            // Here procedure details are fetched before related resources. Both are awaited before
            // rendering.
            var procedureDetails = await GetProcedureDetailsAsync(alarmQueryReportObject.ProcedureID, resources);
            var relatedResourceList = await GetRelatedResourceListAsync(alarmQueryReportObject.AlarmConfigurationID, resources, cachedAlarms);
            // The sub event type appears both among the basic rows and again in the details
            // section. The card holder is the partner user whose Id equals the event's UserId, or
            // N/A when no user matches or the list has not arrived.
            return $@"
                {CreateDefaultRowContent("Triggered Resource", alarmQueryReportObject.ResourceName ?? "N/A")}
                {CreateDefaultRowContent("EventType", alarmQueryReportObject.EventDetailObject?.SubEventType ?? "N/A", true)}
                {CreateDefaultRowContent("Priority", alarmQueryReportObject.Priority.ToString())}
                {CreateDefaultRowContent("Start Time", alarmQueryReportObject.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A", true)}
                {CreateDefaultRowContent("End Time", alarmQueryReportObject.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A")}
                {CreateDefaultRowContent("Alarms", alarmQueryReportObject.AlarmName ?? "N/A", true)}
                {CreateDefaultRowContent("Assigned to", alarmQueryReportObject.AssignToUserName ?? "N/A")}
                {CreateDefaultRowContent("Status", alarmQueryReportObject.AlarmStatus ?? "N/A", true)}
                {CreateTitleContent("Resources")}
                {CreateResourceContent(alarmQueryReportObject.ResourceName, relatedResourceList)}
                {CreateSubTitleContent("Access Control Details")}
                {CreateImageContent(alarmQueryReportObject.ImagePath)}
                {CreateDefaultRowContent("EventType", alarmQueryReportObject.EventDetailObject?.SubEventType ?? "N/A", true)}
                {CreateDefaultRowContent("Door Name", alarmQueryReportObject.EventDetailObject?.SourceName ?? "N/A")}
                {CreateDefaultRowContent("Message", alarmQueryReportObject.EventDetailObject?.Message ?? "N/A", true)}
                {CreateDefaultRowContent("Card Holder", _vaxPartnerUsers?.FirstOrDefault(m => m.Id == alarmQueryReportObject.EventDetailObject?.UserId)?.Name ?? "N/A")}
                {CreateSubTitleContent("Response procedure")}
                {CreateProcedureContent(procedureDetails)}
            ";
        }

        /// <summary>
        /// Uses the same paging and naming scheme as the alarm HTML export, but writes each page as
        /// an .xlsx workbook and never opens the result.
        /// </summary>
        public async Task ExportExcelAsync(AlarmSearchRequest alarmSearchRequest, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels)
        {
            var location = _fileService.GetFolderPath();
            if (string.IsNullOrEmpty(location))
            {
                return;
            }

            if (alarmSearchRequest != null)
            {
                var fileName = $"Alarm Report.{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx";
                var noOfRecordsPerPage = 1000;
                alarmSearchRequest.FetchFromRowNumber = 1;
                alarmSearchRequest.NumberOfRowsToFetch = noOfRecordsPerPage;
                var searchReport = await _eventAlarmService.GetAlarmSearchReport(alarmSearchRequest);
                var detectOnlyPage = true;
                var pageNumber = 1;
                while (searchReport != null && searchReport.AlarmQueryReportList.Count > 0)
                {
                    // OrderBy is stable, and the sheets re-sort by start time. RowID order
                    // therefore survives only among rows whose start times are equal.
                    var alarmList = searchReport.AlarmQueryReportList.OrderBy(m => m.RowID);
                    alarmSearchRequest.FetchFromRowNumber += noOfRecordsPerPage;
                    searchReport = await _eventAlarmService.GetAlarmSearchReport(alarmSearchRequest);
                    var isLastPage = false;
                    if (detectOnlyPage)
                    {
                        detectOnlyPage = false;
                        isLastPage = searchReport == null || searchReport.AlarmQueryReportList.Count == 0;
                    }

                    // The workbook task is discarded, so pages are built while later fetches
                    // continue, and this method can finish before any file is saved.
                    _ = ExportAlarmExcelAsync(alarmList.ToList(), resources, cachedAlarms, eventModels, location, fileName, pageNumber, isLastPage);
                    pageNumber += 1;
                }
            }
        }

        /// <summary>
        /// Builds one workbook for a page. The "All" sheet lists every alarm by start time, and a
        /// further sheet per alarm name holds that alarm's rows with the alarm-name column moved.
        /// </summary>
        private async Task ExportAlarmExcelAsync(List<AlarmQueryReportObject> alarmQueryReportObjects, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms, List<EventModel> eventModels, string location, string fileName, int pageNumber, bool isOnlyPage)
        {
            // Either cancellation exception raised inside ends the export silently, with nothing
            // saved for this page.
            try
            {
                // The workbook is disposed when the using block ends, which comes after
                // SaveWorkbook has run.
                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add("All");
                    AddAlarmExcelHeader(worksheet);
                    // The filter is set while only the header row holds values, so RangeUsed is
                    // row 1, columns A to Y, at that point.
                    worksheet.RangeUsed().SetAutoFilter();
                    await AddAlarmExcelContentAsync(worksheet, alarmQueryReportObjects.OrderBy(v => v.StartDateTime).ToList(), resources, cachedAlarms);
                    // Alarms are grouped by name, each group is sorted by start time, and the
                    // groups are ordered by name. Alarms with a null name form one group whose
                    // sheet is named "N-A".
                    var alarmGroups = alarmQueryReportObjects.GroupBy(a => a.AlarmName).Select(group => new
                    {
                        SheetName = group.Key,
                        Data = group.OrderBy(x => x.StartDateTime)
                    }).OrderBy(group => group.Data.First().AlarmName);

                    foreach (var group in alarmGroups)
                    {
                        // Names longer than 31 characters, the Excel sheet-name limit, are cut to
                        // fit. A 40-character name becomes its first 28 characters plus "...",
                        // which is 31.
                        worksheet = workbook.Worksheets.Add(Trim(group.SheetName ?? "N-A", 31));
                        AddAlarmExcelHeader(worksheet);
                        worksheet.RangeUsed().SetAutoFilter();
                        await AddAlarmExcelContentAsync(worksheet, group.Data.ToList(), resources, cachedAlarms);
                        // This moves the alarm-name column from first to fourth place. An empty E
                        // is inserted and the old E to Y shift to F to Z. A is copied into E, then
                        // deleting A shifts everything left. The result is Start Time, End Time,
                        // Triggered Resource, Alarms, Alarm Id, and so on.
                        worksheet.Column("D").InsertColumnsAfter(1);
                        worksheet.Column("A").CopyTo(worksheet.Column("E"));
                        worksheet.Column("A").Delete();
                    }

                    var fileDetails = new FileDetails
                    {
                        Location = location,
                        Name = fileName.Insert(fileName.LastIndexOf('.'), isOnlyPage ? "" : $"_{pageNumber}")
                    };

                    // The name gets the same page suffix rule as the HTML export. Only the
                    // location and name are set, because the content travels in the workbook.
                    _fileService.SaveWorkbook(fileDetails, workbook);
                }
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// Writes the 25 column titles A to Y. Their positions must match the cells filled by
        /// AddAlarmExcelContentAsync and the column shuffle in ExportAlarmExcelAsync.
        /// </summary>
        private static void AddAlarmExcelHeader(IXLWorksheet worksheet)
        {
            worksheet.Cell("A1").Value = "Alarms";
            worksheet.Cell("B1").Value = "Start Time";
            worksheet.Cell("C1").Value = "End Time";
            worksheet.Cell("D1").Value = "Triggered Resource";
            worksheet.Cell("E1").Value = "Alarm Id";
            worksheet.Cell("F1").Value = "Status";
            worksheet.Cell("G1").Value = "Owner";
            worksheet.Cell("H1").Value = "Related";
            worksheet.Cell("I1").Value = "Procedure";
            worksheet.Cell("J1").Value = "EventType";
            worksheet.Cell("K1").Value = "Message";
            worksheet.Cell("L1").Value = "Card Holder";
            worksheet.Cell("M1").Value = "Camera Name";
            worksheet.Cell("N1").Value = "Plate Number";
            worksheet.Cell("O1").Value = "Providence";
            worksheet.Cell("P1").Value = "Country Id";
            worksheet.Cell("Q1").Value = "Country";
            worksheet.Cell("R1").Value = "Vehicle Vendor Name";
            worksheet.Cell("S1").Value = "Vehicle Class";
            worksheet.Cell("T1").Value = "Vehicle Color";
            worksheet.Cell("U1").Value = "GPSLattitude";
            worksheet.Cell("V1").Value = "GPSLongitude";
            worksheet.Cell("W1").Value = "List Type";
            worksheet.Cell("X1").Value = "Confidence";
            worksheet.Cell("Y1").Value = "LocationID";
        }

        private async Task AddAlarmExcelContentAsync(IXLWorksheet worksheet, List<AlarmQueryReportObject> alarmQueryReportObjects, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms)
        {
            await Task.WhenAll(alarmQueryReportObjects.Select(async (alarmQueryReportObject, i) =>
            {
                worksheet.Cell($"A{2 + i}").Value = alarmQueryReportObject.AlarmName ?? "N/A";
                // SetValue with the formatted string stores the time as text, so Excel sorts and
                // filters these cells as strings rather than dates.
                worksheet.Cell($"B{2 + i}").SetValue(alarmQueryReportObject.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A");
                worksheet.Cell($"C{2 + i}").SetValue(alarmQueryReportObject.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A");
                worksheet.Cell($"D{2 + i}").Value = alarmQueryReportObject.ResourceName ?? "N/A";
                worksheet.Cell($"E{2 + i}").Value = alarmQueryReportObject.AlarmID.ToString();
                worksheet.Cell($"F{2 + i}").Value = alarmQueryReportObject.AlarmStatus ?? "N/A";
                worksheet.Cell($"G{2 + i}").Value = alarmQueryReportObject.AssignToUserName ?? "N/A";
                await AddEventSpecificRowsAsync(worksheet, i, alarmQueryReportObject, resources, cachedAlarms);
                worksheet.Cell($"J{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.SubEventType ?? "N/A";
                worksheet.Cell($"K{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.Message ?? "N/A";
                worksheet.Cell($"L{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.CardHolderLabel ?? "N/A";
                worksheet.Cell($"M{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.CamName ?? "N/A";
                worksheet.Cell($"N{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.PlateNumber ?? "N/A";
                worksheet.Cell($"O{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.Provience ?? "N/A";
                // CountryId is assigned without an N/A fallback, so a missing detail object leaves
                // the cell without a value.
                worksheet.Cell($"P{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.CountryId;
                worksheet.Cell($"Q{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.Country ?? "N/A";
                worksheet.Cell($"R{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.VehicleVendorName ?? "N/A";
                worksheet.Cell($"S{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.VehicleClass ?? "N/A";
                worksheet.Cell($"T{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.VehicleColor ?? "N/A";
                // The ToString calls here return null only when the detail object itself is
                // missing. Only then does the cell read N/A; a value of zero is written as "0".
                worksheet.Cell($"U{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.GPSLattitude.ToString() ?? "N/A";
                worksheet.Cell($"V{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.GPSLongitude.ToString() ?? "N/A";
                worksheet.Cell($"W{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.PlateType ?? "N/A";
                worksheet.Cell($"X{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.Confidence.ToString() ?? "N/A";
                worksheet.Cell($"Y{2 + i}").Value = alarmQueryReportObject.EventDetailObject?.LocationID.ToString() ?? "N/A";
            }));
        }

        /// <summary>
        /// Only LPR alarms differ, and they get N/A for related resources and procedure. Every
        /// other type, access control included, gets both lookups.
        /// </summary>
        private async Task AddEventSpecificRowsAsync(IXLWorksheet worksheet, int rowNumber, AlarmQueryReportObject alarmQueryReportObject, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms)
        {
            switch (alarmQueryReportObject.EventType)
            {
                case EventType.VehiclePlateDetectionEvent:
                    UpdateLprRows(worksheet, rowNumber);
                    break;
                default:
                    await UpdateVmdRowsAsync(worksheet, rowNumber, alarmQueryReportObject, resources, cachedAlarms);
                    break;
            }
        }

        /// <summary>
        /// Writes comma-separated related resource names to H and the procedure steps to I. A step
        /// with an attachment reads "ActionName, FileName(FileSize)". For example, an action "Call
        /// guard" with document "plan.pdf" of size "2 KB" gives "Call guard, plan.pdf(2 KB)". An
        /// empty join passes through NullIfEmpty, with N/A as the fallback when that returns null.
        /// </summary>
        private async Task UpdateVmdRowsAsync(IXLWorksheet worksheet, int rowNumber, AlarmQueryReportObject alarmQueryReportObject, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms)
        {
            var procedureDetails = await GetProcedureDetailsAsync(alarmQueryReportObject.ProcedureID, resources);
            var relatedResourceList = await GetRelatedResourceListAsync(alarmQueryReportObject.AlarmConfigurationID, resources, cachedAlarms);
            worksheet.Cell($"H{2 + rowNumber}").Value = string.Join(", ", relatedResourceList).NullIfEmpty() ?? "N/A";
            worksheet.Cell($"I{2 + rowNumber}").Value = string.Join(", ", procedureDetails.Select(m => m.ActionName + (!string.IsNullOrEmpty(m.FileName) ? $", {m.FileName}({m.FileSize})" :"")))!.NullIfEmpty() ?? "N/A";
        }

        /// <summary>
        /// LPR rows get N/A in the related and procedure columns because no lookup is made for
        /// them.
        /// </summary>
        private void UpdateLprRows(IXLWorksheet worksheet, int rowNumber)
        {
            worksheet.Cell($"H{2 + rowNumber}").Value = "N/A";
            worksheet.Cell($"I{2 + rowNumber}").Value = "N/A";
        }

        /// <summary>
        /// Exports every event matching the request to one or more HTML files, 1000 events per
        /// file. It uses the same fetch-ahead paging, single-page detection and fire-and-forget
        /// writes as the alarm exports.
        /// </summary>
        public async Task ExportHtmlAsync(EventSearchRequest eventSearchRequest)
        {
            var location = _fileService.GetFolderPath();
            if (string.IsNullOrEmpty(location))
            {
                return;
            }

            if (eventSearchRequest != null)
            {
                var fileName = $"Event Search Report.{DateTime.Now:yyyy.MM.dd_HH.mm}.html";
                var noOfRecordsPerPage = 1000;
                // The event request's paging fields are reset and then advanced in place, leaving
                // the caller's request pointing past the last page.
                eventSearchRequest.FetchFromRowOrGroupNumber = 1;
                eventSearchRequest.NumberOfRowsOrGroupsToFetch = noOfRecordsPerPage;
                var eventSearchResults = await _eventAlarmService.GetEventSearchReport(eventSearchRequest);
                var detectOnlyPage = true;
                var pageNumber = 1;
                while (eventSearchResults != null && eventSearchResults.Length > 0)
                {
                    // Each page is sorted by StartDateTimeObject before rendering.
                    var eventList = eventSearchResults.OrderBy(m => m.StartDateTimeObject);
                    eventSearchRequest.FetchFromRowOrGroupNumber += noOfRecordsPerPage;
                    eventSearchResults = await _eventAlarmService.GetEventSearchReport(eventSearchRequest);
                    var isLastPage = false;
                    if (detectOnlyPage)
                    {
                        detectOnlyPage = false;
                        isLastPage = eventSearchResults == null || eventSearchResults.Length == 0;
                    }

                    _ = ExportEventHtmlAsync(eventList.ToList(), location, fileName, pageNumber, isLastPage);
                    pageNumber += 1;
                }
            }
        }

        /// <summary>
        /// Renders one page of events in a single layout chosen for the whole page, saves it under
        /// the page-suffixed name, and opens it only when it is the only page.
        /// </summary>
        private async Task ExportEventHtmlAsync(List<EventSearchResult> eventSearchResults, string location, string fileName, int pageNumber, bool isOnlyPage)
        {
            // The layout comes from the first LPR or access-control result in the page, or motion
            // detection if there is none. A page with motion events and one LPR event therefore
            // renders every event in the LPR layout.
            var eventType = eventSearchResults.FirstOrDefault(m => m.EventType is EventType.VehiclePlateDetectionEvent or EventType.AccessControl)?.EventType ?? EventType.VMDDetected;
            var htmlContent = await GetEventHtmlContentAsync(eventSearchResults, eventType);

            var fileDetails = new FileDetails
            {
                Location = location,
                Name = fileName.Insert(fileName.LastIndexOf('.'), isOnlyPage ? "" : $"_{pageNumber}"),
                Content = htmlContent
            };

            _fileService.Save(fileDetails);

            if (isOnlyPage)
            {
                var path = location + "\\" + fileName;
                if (File.Exists(path))
                {
                    new Process
                    {
                        StartInfo =
                        {
                            FileName = "explorer.exe",
                            Arguments = $"\"{path}\""
                        }
                    }.Start();
                }
            }
        }

        /// <summary>
        /// Dispatches to the page layout. The default branch calls the one-parameter overload,
        /// which draws a plain table.
        /// </summary>
        private async Task<string> GetEventHtmlContentAsync(List<EventSearchResult> eventSearchResults, EventType eventType)
        {
            return eventType switch
            {
                EventType.AccessControl => await GetEventHtmlContentAccessControlAsync(eventSearchResults),
                EventType.VehiclePlateDetectionEvent => await GetEventHtmlContentLprAsync(eventSearchResults),
                _ => await GetEventHtmlContentAsync(eventSearchResults)
            };
        }

        /// <summary>
        /// Access-control page: one numbered block per event with basic information, door details,
        /// the event image and the card holder, each section set off by spacer rows.
        /// </summary>
        private async Task<string> GetEventHtmlContentAccessControlAsync(List<EventSearchResult> eventSearchResults)
        {
            var htmlFrame = "<html><head></head> <body>" +
                            "<div style='max-width:80%;margin: 0 auto;'>" +
                            "<h2 style='font-size:40px;color:#212529;font-weight:bold;'>Event Search Report</h2>{0}</div>" +
                            "</body></html>";
            var divCollection = new ConcurrentBag<string>();
            await Task.WhenAll(eventSearchResults.Select(async (eventSearchResult, i) =>
            {
                {
                    // The heading number is the event's index in the page's start-time order plus
                    // one, and it is fixed before the blocks are gathered. The image comes from
                    // the detail object's path, falling back to the event's own ImagePath.
                    var div = $@"
                            <div>
                                <div class='Rectangle' style=' margin: 32px 0 24px;padding: 21px 12px 16px;color:#212529;font-size:27px;'>
                                    {CreateH2TitleContent($"{i + 1}.")}
                                    <table class='device-table table table-striped' style='width:100%;border-collapse:collapse; font-size: 16px;color: #212529;font-family: Arial, sans-serif;'>
                                        <tbody>
                                            {CreateTitleContent("Basic Information")}
                                            {CreateEmptyRowContent()}
                                            {CreateDefaultRowContent("Start Time", eventSearchResult.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A")}
                                            {CreateDefaultRowContent("End Time", eventSearchResult.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A", true)}
                                            {CreateDefaultRowContent("EventType", eventSearchResult.EventDetailObject?.SubEventType ?? "N/A")}
                                            {CreateDefaultRowContent("SourceName", eventSearchResult.SourceName ?? "N/A", true)}
                                            {CreateEmptyRowContent()}
                                            {CreateTitleContent("Access Control Details")}
                                            {CreateEmptyRowContent()}
                                            {CreateImageContent(eventSearchResult.EventDetailObject?.ImagePath ?? eventSearchResult.ImagePath)}
                                            {CreateDefaultRowContent("Door Name", eventSearchResult.EventDetailObject?.SourceName ?? "N/A", true)}
                                            {CreateDefaultRowContent("Message", eventSearchResult.EventDetailObject?.Message ?? "N/A")}
                                            {CreateDefaultRowContent("Card Holder", _vaxPartnerUsers?.FirstOrDefault(m => m.Id == eventSearchResult.EventDetailObject?.UserId)?.Name ?? "N/A", true)}
                                        </tbody>
                                    </table>
                                </div>
                            </div>";
                    divCollection.Add(div);
                }
            }));
            // The blocks are joined in reversed bag order and filled into the frame's single {0}
            // placeholder.
            return string.Format(htmlFrame, string.Join("", divCollection.Reverse()));
        }

        /// <summary>
        /// LPR page: one numbered, boxed block per event with basic rows, the scene and cropped
        /// plate images, and the plate and vehicle details.
        /// </summary>
        private async Task<string> GetEventHtmlContentLprAsync(List<EventSearchResult> eventSearchResults)
        {
            var htmlFrame = "<html><head></head> <body>" +
                            "<div style='max-width:80%;margin: 0 auto;'>" +
                            "<h2 style='font-size:40px;color:#212529;font-weight:bold;'>Event Search Report</h2>{0}</div>" +
                            "</body></html>";
            var divCollection = new ConcurrentBag<string>();
            await Task.WhenAll(eventSearchResults.Select(async (eventSearchResult, i) =>
            {
                {
                    // Confidence has no N/A fallback, so a missing detail object renders as an
                    // empty cell. The detection time uses the fixed DateTimeFormat2 pattern.
                    var div = $@"
                            <div>
                                <div class='Rectangle' style=' margin: 32px 0 24px;padding: 21px 12px 16px;color:#212529;font-size:27px;'>
                                {CreateH2TitleContent($"{i + 1}.", true)}
                                    <table class='device-table table table-striped' style='width:100%;border-collapse:collapse; font-size: 16px;color: #212529;font-family: Arial, sans-serif;'>
                                        <tbody>
                                            {CreateDefaultRowContent("Start Time", eventSearchResult.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A")}
                                            {CreateDefaultRowContent("End Time", eventSearchResult.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A", true)}
                                            {CreateDefaultRowContent("SourceName", eventSearchResult.SourceName ?? "N/A")}
                                            {CreateDefaultRowContent("EventTypeName", eventSearchResult.EventTypeName ?? "N/A", true)}
                                            {CreateDefaultRowContent("EventDescription", eventSearchResult.EventDescription ?? "N/A")}
                                            {CreateSubTitleContent("LPR Details")}
                                            {CreateImageContent(eventSearchResult.EventDetailObject?.ImagePath ?? eventSearchResult.ImagePath)}
                                            {CreatePlateImageContent(eventSearchResult.EventDetailObject?.CutImagePath)}

                                            {CreateDefaultRowContent("Plate Number", eventSearchResult.EventDetailObject?.PlateNumber ?? "N/A", true)}
                                            {CreateDefaultRowContent("Camera", eventSearchResult.EventDetailObject?.CamName ?? "N/A")}
                                            {CreateDefaultRowContent("Group/List", eventSearchResult.EventDetailObject?.PlateType ?? "N/A", true)}
                                            {CreateDefaultRowContent("Country/State", eventSearchResult.EventDetailObject?.Country ?? "N/A")}
                                            {CreateDefaultRowContent("Detection Date/Time", eventSearchResult.EventDetailObject?.DetectionDateTimeValue?.ToString(DateTimeFormat2, CultureInfo.InvariantCulture) ?? "N/A", true)}
                                            {CreateDefaultRowContent("Confidence", eventSearchResult.EventDetailObject?.Confidence.ToString())}
                                            {CreateDefaultRowContent("Vehicle Vendor Name", eventSearchResult.EventDetailObject?.VehicleVendorName ?? "N/A", true)}
                                            {CreateDefaultRowContent("Vehicle Color", eventSearchResult.EventDetailObject?.VehicleColor ?? "N/A")}
                                            {CreateDefaultRowContent("Vehicle Class", eventSearchResult.EventDetailObject?.VehicleClass ?? "N/A", true)}
                                        </tbody>
                                    </table>
                                </div>
                            </div>";
                    divCollection.Add(div);
                }
            }));
            return string.Format(htmlFrame, string.Join("", divCollection.Reverse()));
        }
        /// <summary>
        /// Fallback page for motion and other event types: one table with a header row and a
        /// four-column row per event.
        /// </summary>
        private async Task<string> GetEventHtmlContentAsync(List<EventSearchResult> eventSearchResults)
        {
            // {0} receives the header row and {1} the body rows. Attribute quotes are escaped
            // double quotes here, so the frame still contains no literal braces other than the
            // placeholders.
            const string htmlFrame =
                "<html><head></head> <body><div style=\"max-width:80%;margin: 0 auto;\"> <h2 style=\"font-size:40px;color:#212529;font-weight:bold;\">Event Search Report</h2>" +
                "<table border=\"0\" width=\"100%\" > <thead> {0} </thead> <tbody> {1} </tbody> </table> </div></html>";

            const string header =
                "\r\n                            <tr>\r\n" +
                "                            <th style=\"text-align:left;\">Start Time</th>\r\n" +
                "                            <th style=\"text-align:left;\">End Time</th>\r\n" +
                "                            <th style=\"text-align:left;\">Event</th>\r\n" +
                "                            <th style=\"text-align:left;\">Resource</th>\r\n" +
                "                            </tr>\r\n" +
                "                            ";

            var divCollection = new ConcurrentBag<string>();
            await Task.WhenAll(eventSearchResults.Select(async (eventSearchResult, i) =>
            {
                {
                    // The times are produced by formatting and inserted as they are, while the
                    // description and source name are HTML-encoded.
                    var div = $@"
                            <tr>
                            <td>{(eventSearchResult.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A")}</td>
                            <td>{(eventSearchResult.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A")}</td>
                            <td>{WebUtility.HtmlEncode(eventSearchResult.EventDescription)}</td>
                            <td>{WebUtility.HtmlEncode(eventSearchResult.SourceName)}</td>
                            </tr>
                            ";
                    divCollection.Add(div);
                }
            }));
            // The rows are joined in the bag's enumeration order without the Reverse used by the
            // other event layouts.
            return string.Format(htmlFrame, header, string.Join("", divCollection));
        }

        /// <summary>
        /// Exports events to .xlsx workbooks using the same paging, suffix and fire-and-forget
        /// scheme as the other exports. No file is opened afterwards.
        /// </summary>
        public async Task ExportExcelAsync(EventSearchRequest eventSearchRequest)
        {
            var location = _fileService.GetFolderPath();
            if (string.IsNullOrEmpty(location))
            {
                return;
            }

            if (eventSearchRequest != null)
            {
                var fileName = $"Event Search Report.{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx";
                var noOfRecordsPerPage = 1000;
                eventSearchRequest.FetchFromRowOrGroupNumber = 1;
                eventSearchRequest.NumberOfRowsOrGroupsToFetch = noOfRecordsPerPage;
                var eventSearchResults = await _eventAlarmService.GetEventSearchReport(eventSearchRequest);
                var detectOnlyPage = true;
                var pageNumber = 1;
                while (eventSearchResults != null && eventSearchResults.Length > 0)
                {
                    // Each page is sorted by start time, and the sheets sort again by
                    // StartDateTimeObject.
                    var eventList = eventSearchResults.OrderBy(m => m.StartDateTimeObject);
                    eventSearchRequest.FetchFromRowOrGroupNumber += noOfRecordsPerPage;
                    eventSearchResults = await _eventAlarmService.GetEventSearchReport(eventSearchRequest);
                    var isLastPage = false;
                    if (detectOnlyPage)
                    {
                        detectOnlyPage = false;
                        isLastPage = eventSearchResults == null || eventSearchResults.Length == 0;
                    }

                    _ = ExportEventExcelAsync(eventList.ToList(), location, fileName, pageNumber, isLastPage);
                    pageNumber += 1;
                }
            }
        }

        /// <summary>
        /// Builds one workbook for a page: an "All" sheet plus one sheet per event type name. Every
        /// sheet uses the column set chosen from the page's first LPR or access-control result.
        /// </summary>
        private async Task ExportEventExcelAsync(List<EventSearchResult> eventSearchResults, string location, string fileName, int pageNumber, bool isOnlyPage)
        {
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    // The same first-match rule as the HTML export picks the column set, so in a
                    // mixed page every event is written with, for example, the LPR columns.
                    var eventType = eventSearchResults.FirstOrDefault(m => m.EventType is EventType.VehiclePlateDetectionEvent or EventType.AccessControl)?.EventType ?? EventType.VMDDetected;
                    var worksheet = workbook.Worksheets.Add("All");
                    AddEventExcelHeader(worksheet, eventType);
                    // The filter covers only the header cells present at this point, whose count
                    // depends on the chosen event type.
                    worksheet.RangeUsed().SetAutoFilter();
                    await AddEventExcelContentAsync(worksheet, eventSearchResults.OrderBy(v => v.StartDateTimeObject).ToList(), eventType);
                    // Events are grouped by EventTypeName, each group is sorted by start time, and
                    // the groups are ordered by name. A null type name gives a sheet named "N-A".
                    var alarmGroups = eventSearchResults.GroupBy(a => a.EventTypeName).Select(group => new
                    {
                        SheetName = group.Key,
                        Data = group.OrderBy(x => x.StartDateTimeObject)
                    }).OrderBy(group => group.Data.First().EventTypeName);

                    foreach (var group in alarmGroups)
                    {
                        worksheet = workbook.Worksheets.Add(Trim(group.SheetName ?? "N-A", 31));
                        AddEventExcelHeader(worksheet, eventType);
                        worksheet.RangeUsed().SetAutoFilter();
                        await AddEventExcelContentAsync(worksheet, group.Data.ToList(), eventType);
                        // Every row in a group shares one EventTypeName, so column A is deleted
                        // and the remaining columns shift left, putting Start Time in A.
                        worksheet.Column(1).Delete();
                    }

                    var fileDetails = new FileDetails
                    {
                        Location = location,
                        Name = fileName.Insert(fileName.LastIndexOf('.'), isOnlyPage ? "" : $"_{pageNumber}")
                    };

                    _fileService.SaveWorkbook(fileDetails, workbook);
                }
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// Column A carries each row's EventTypeName under the report title. B and C are start and
        /// end times, and the rest depend on the event type.
        /// </summary>
        private void AddEventExcelHeader(IXLWorksheet worksheet, EventType eventType)
        {
            worksheet.Cell("A1").Value = "Event Search Report";
            worksheet.Cell("B1").Value = "Start Time";
            worksheet.Cell("C1").Value = "End Time";
            AddEventExcelEventSpecificHeader(worksheet, eventType);
        }

        /// <summary>
        /// The header sets must match AddEventExcelEventSpecificContent column for column. LPR uses
        /// D to L, access control D to G, and all others D and E.
        /// </summary>
        private static void AddEventExcelEventSpecificHeader(IXLWorksheet worksheet, EventType eventType)
        {
            if (eventType == EventType.VehiclePlateDetectionEvent)
            {
                worksheet.Cell("D1").Value = "Event";
                worksheet.Cell("E1").Value = "CamName";
                worksheet.Cell("F1").Value = "Plate Number";
                worksheet.Cell("G1").Value = "Providence";
                worksheet.Cell("H1").Value = "Vehicle Class";
                worksheet.Cell("I1").Value = "Vehicle Color";
                worksheet.Cell("J1").Value = "List Type";
                worksheet.Cell("K1").Value = "Confidence";
                worksheet.Cell("L1").Value = "LocationID";
            }
            else if (eventType == EventType.AccessControl)
            {
                worksheet.Cell("D1").Value = "Event";
                worksheet.Cell("E1").Value = "Event Type";
                worksheet.Cell("F1").Value = "Door Name";
                worksheet.Cell("G1").Value = "Message";
            }
            else
            {
                worksheet.Cell("D1").Value = "Event";
                worksheet.Cell("E1").Value = "Resource";
            }
        }

        /// <summary>
        /// Fills one row per event from row 2. Nothing inside the lambda awaits, so each row is
        /// written completely before the next lambda starts.
        /// </summary>
        private async Task AddEventExcelContentAsync(IXLWorksheet worksheet, List<EventSearchResult> eventSearchResults, EventType eventType)
        {
            await Task.WhenAll(eventSearchResults.Select(async (eventSearchResult, i) =>
            {
                // EventTypeName is written with no N/A fallback, unlike most other cells.
                worksheet.Cell($"A{2 + i}").Value = eventSearchResult.EventTypeName;
                worksheet.Cell($"B{2 + i}").SetValue(eventSearchResult.StartDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A");
                worksheet.Cell($"C{2 + i}").SetValue(eventSearchResult.EndDateTime?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) ?? "N/A");
                AddEventExcelEventSpecificContent(worksheet, eventSearchResult, i, eventType);
            }));
        }

        /// <summary>
        /// Writes the type-specific columns for one row, chosen by the page-wide event type rather
        /// than the row's own type. For LPR and access control, D holds the numeric event type
        /// code, while other types put the description in D and the source name in E.
        /// </summary>
        private static void AddEventExcelEventSpecificContent(IXLWorksheet worksheet, EventSearchResult eventSearchResult, int rowNumber, EventType eventType)
        {
            if (eventType == EventType.VehiclePlateDetectionEvent)
            {
                worksheet.Cell($"D{2 + rowNumber}").Value = (int)eventSearchResult.EventType;
                worksheet.Cell($"E{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.CamName ?? "N/A";
                worksheet.Cell($"F{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.PlateNumber ?? "N/A";
                worksheet.Cell($"G{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.Provience ?? "N/A";
                worksheet.Cell($"H{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.VehicleClass ?? "N/A";
                worksheet.Cell($"I{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.VehicleColor ?? "N/A";
                worksheet.Cell($"J{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.PlateType ?? "N/A";
                // Confidence and LocationID are assigned directly without a fallback, so a missing
                // detail object leaves these cells without a value.
                worksheet.Cell($"K{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.Confidence;
                worksheet.Cell($"L{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.LocationID;
            }
            else if (eventType == EventType.AccessControl)
            {
                worksheet.Cell($"D{2 + rowNumber}").Value = (int)eventSearchResult.EventType;
                worksheet.Cell($"E{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.SubEventType ?? "N/A";
                worksheet.Cell($"F{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.SourceName ?? "N/A";
                worksheet.Cell($"G{2 + rowNumber}").Value = eventSearchResult.EventDetailObject?.Message ?? "N/A";
            }
            else
            {
                worksheet.Cell($"D{2 + rowNumber}").Value = eventSearchResult.EventDescription ?? "N/A";
                worksheet.Cell($"E{2 + rowNumber}").Value = eventSearchResult.SourceName ?? "N/A";
            }
        }

        /// <summary>
        /// Returns the non-deleted actions of the procedure resource whose Id, as a string, equals
        /// procedureId. Each action takes its name plus the name, Id and size of its first document
        /// only. No match, null resources or no actions give an empty list. The work runs on the
        /// thread pool through Task.Run.
        /// </summary>
        private static async Task<List<EventAlarmActionVm>> GetProcedureDetailsAsync(string procedureId, IReadOnlyList<ResourceModel> resources)
        {
            return await Task.Run(() => resources?.Where(r => r.ResourceType == ResourceType.Procedure && r.Id.ToString() == procedureId).FirstOrDefault()?.Actions?
                .Where(d=>!d.IsDeleted).Select(p =>
                {
                    var doc = p.Documents?.FirstOrDefault();
                    return new EventAlarmActionVm()
                    {
                        ActionName = p.ActionName,
                        FileName = doc?.DocumentName,
                        FileId = doc?.Id,
                        FileSize = doc?.DocumentSize
                    };
                }).ToList() ?? new List<EventAlarmActionVm>());
        }

        /// <summary>
        /// Returns names of resources related to an alarm configuration, found through the cached
        /// alarm whose Id matches. A missing ID, resources or cache gives an empty list.
        /// </summary>
        private static async Task<List<string>> GetRelatedResourceListAsync(string alarmConfigurationId, IReadOnlyList<ResourceModel> resources, List<AlarmSearchModel> cachedAlarms)
        {
            if (string.IsNullOrEmpty(alarmConfigurationId) || resources == null || cachedAlarms == null)
            {
                return new List<string>();
            }

            // The RelatedResources IDs are flattened across all AlarmExtraData entries and each
            // one is mapped to a resource name. IDs with no matching resource are dropped, and the
            // names are sorted Z to A. For example, IDs naming "Cam A" and "Cam B" plus one
            // unknown ID give ["Cam B", "Cam A"]. An unmatched configuration ID gives an empty
            // list.
            return await Task.Run(() => cachedAlarms.FirstOrDefault(x => x.Id == alarmConfigurationId)?.AlarmExtraData
                .SelectMany(v => v.RelatedResources)
                .Select(r => resources.FirstOrDefault(re => re.Id.ToString() == r)?.Name)
                .Where(v => v != null)
                .OrderByDescending(m => m).ToList() ?? new List<string>());
        }

        /// <summary>
        /// Shortens text to at most length characters by keeping length minus 3 characters and
        /// appending "...". With 31, a 35-character name keeps 28 characters and ends in "...". The
        /// text must not be null, and every caller shown supplies "N-A" for null.
        /// </summary>
        private static string Trim(string text, int length)
        {
            return text.Length > length
                ? text.Substring(0, length - 3) + "..."
                : text;
        }
    }
}
