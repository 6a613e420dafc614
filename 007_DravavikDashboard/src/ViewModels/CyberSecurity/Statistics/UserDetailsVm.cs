/*
 * Shows the users currently logged in, as reported by the dashboard service, in a sorted view
 * filtered by the search text. From this list an operator can force a session to log out after
 * confirming it in a dialog. Load fetches the users and then subscribes to the logout notification
 * stream, so that every logout event reloads the list. UnLoad, CleanUp and Dispose drop that
 * subscription. The list can also be exported as an Excel workbook, with an "All" sheet plus one
 * sheet per user, or as an HTML table. Both exports read the login times already formatted by the
 * loader.
 */
using ClosedXML.Excel;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.Helper;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Statistics
{
    internal class UserDetailsVm : BaseVm
    {
        #region -- Variables ---------------------------------------------------------
        private readonly IDashboardService _dashboardService;
        private readonly IDashboardNotificationService _dashboardNotificationService;
        private readonly IFileService _fileService;
        /// <summary>
        /// Loading clears and refills this same list instance. The screen refresh comes from
        /// assigning LoggedInUsersCollectionView, not from this property.
        /// </summary>
        private List<LoggedInUser> _loggedInUsers = [];
        private AlertVm _alertVm;
        private DialogVm _confirmationDialogVm;
        /// <summary>
        /// Rebuilt on every successful load, with IsValid as its filter. It stays null until the
        /// first load that returns users.
        /// </summary>
        private ICollectionViewVisitor<LoggedInUser> _collectionViewVisitor;
        private ICollectionView _loggedInUsersCollectionView;
        private IDisposable _subscription;
        private DelegateCommand _clearCommand;
        private LoggedInUser _selectedLoggedInuser;
        private ICommand _signoutCommand;
        private ICommand _exportCommand;
        /// <summary>
        /// Row cursor for the Excel writer. It starts at 2 because row 1 holds the column headers.
        /// </summary>
        private int count = 2;
        private DelegateCommand _dialogYesCommand;
        #endregion

        public ICommand DialogYesCommand => _dialogYesCommand ??= new DelegateCommand(ExecuteDialogYesCommand);

        #region -- Properties --------------------------------------------------------
        public List<LoggedInUser> LoggedInUsers { get => _loggedInUsers; set => SetProperty(ref _loggedInUsers, value); }
        public ICollectionView LoggedInUsersCollectionView { get => _loggedInUsersCollectionView; set => SetProperty(ref _loggedInUsersCollectionView, value); }
      
        /// <summary>
        /// An empty FilterText makes IsValid accept every user.
        /// </summary>
        public DelegateCommand ClearFilterTextCommand => _clearCommand ?? (_clearCommand = new DelegateCommand(() => FilterText = string.Empty));
        #endregion




        #region -- Constructor -------------------------------------------------------
        public UserDetailsVm(IDashboardService dashboardService, IFileService fileService, IDashboardNotificationService dashboardNotificationService)
        {
            Header = "Users";
            IconKey = "M13.488 2.134a8.638 8.638 0 0 1 4.378 4.378h-4.378V2.134zm-.697 5.773h6.084a.698.698 0 0 0 .665-.908A10.03 10.03 0 0 0 13 .46a.698.698 0 0 0-.907.666v6.084c0 .386.312.698.698.698zm3.293 8.177A8.548 8.548 0 0 1 10 18.604a8.548 8.548 0 0 1-6.084-2.52A8.548 8.548 0 0 1 1.396 10c0-2.298.894-4.46 2.52-6.084a8.54 8.54 0 0 1 5.386-2.493V10c0 .385.313.698.698.698h8.577a8.54 8.54 0 0 1-2.493 5.386zm3.218-6.782h-8.604V.698A.698.698 0 0 0 10 0a9.966 9.966 0 0 0-7.071 2.929A9.966 9.966 0 0 0 0 10a9.966 9.966 0 0 0 2.929 7.071A9.967 9.967 0 0 0 10 20a9.967 9.967 0 0 0 7.071-2.929A9.967 9.967 0 0 0 20 10a.698.698 0 0 0-.698-.698z";

            _dashboardService = dashboardService;
            _dashboardNotificationService = dashboardNotificationService;
            _fileService = fileService;

            // This first text is the unformatted locale string. ExecuteSignoutCommand replaces it
            // with the text formatted with the chosen client's name each time.
            _alertVm = new AlertVm() { Content = _localeService.GetLocaleString("cyb_confirm_force_logout"), IsCancelVisible = false };
            // One dialog instance is reused for every sign-out. OK runs DialogYesCommand, while
            // Cancel only hides the dialog.
            _confirmationDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 100, 0, 0),
                Width = 400,
                Height = 200,
                Content = _alertVm,
                ShowHeader = true,
                Header = "Confirm",
                OkCommand = DialogYesCommand,
                CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm))
            };
        }
        #endregion
        /// <summary>
        /// Acts only if a row was picked through SignoutCommand. The dialog is hidden before the
        /// request is awaited, and the session is identified by the session ID and the client IP.
        /// The list is not reloaded here; that happens through the logout stream subscription.
        /// </summary>
        private async void ExecuteDialogYesCommand()
        {
            if (_selectedLoggedInuser != null)
            {
                HideDialog(_confirmationDialogVm);
                var signoutModel = new SignoutModel { UserSessionID = _selectedLoggedInuser.SessionID, IP = _selectedLoggedInuser.ClientIP };
                await _dashboardService.ForceLogout(signoutModel);
            }
        }
        #region  -- LifeCycle --------------------------------------------------------------
        public override void Load()
        {

            LoadSecurityStatistics();
            // The subscription is made after the first fetch has been started, and it replaces
            // whatever _subscription held before.
            SubscribeLogoutUserNotification();

        }

        public override void UnLoad()
        {
            // Nulling the field after disposing makes repeated UnLoad, CleanUp or Dispose calls do
            // nothing more.
            _subscription?.Dispose();
            _subscription = null;

        }
        #endregion

        private void SubscribeLogoutUserNotification()
        {
            // Any event on the stream, whatever its value, triggers a full reload.
            _subscription = _dashboardNotificationService.LogoutEventStream.Subscribe(v =>
            {
                LoadSecurityStatistics();

            });
        }
        #region  -- Logical Method --------------------------------------------------------------
        private async void LoadSecurityStatistics()
        {
            var data = await _dashboardService.GetLoggedInUser();
            // If the service returns null or no users, nothing below runs and the list on screen
            // stays as it was.
            if (data?.Any() == true)
            {
                data.ForEach(v =>
                {
                    // Every row shares the single SignoutCommand, and each row passes its own
                    // LoggedInUser as the parameter.
                    v.SignoutCommand = SignoutCommand;
                    // The duration and tooltip are computed from the raw ActionDateTime, so the
                    // overwrite two lines down must stay last.
                    v.Duration = GetDuratiion(v.ActionDateTime);
                    // DateTime.Parse throws on a value it cannot read, unlike the TryParse used by
                    // GetDuratiion.
                    v.DurationTooltip = $"Logged in Since {DateTime.Parse(v.ActionDateTime).ToString($"{SystemDateFormat} {SystemTimeFormat}")}";
                    v.ActionDateTime = DateTime.Parse(v.ActionDateTime).ToString($"{SystemDateFormat} {SystemTimeFormat}");
                });

                // The list and the view are rebuilt on the UI thread. The call is not awaited, and
                // it is skipped when there is no current Application.
                Application.Current?.Dispatcher.InvokeAsync(async () =>
                {
                    LoggedInUsers.Clear();
                    LoggedInUsers.AddRange(data);
                    _collectionViewVisitor = new CollectionViewVisitor<LoggedInUser>(LoggedInUsers, IsValid);
                    // Rows are sorted by UserID. The view is published only after the visitor has
                    // applied its filter and sorting.
                    _collectionViewVisitor.ApplySorting(nameof(LoggedInUser.UserID));
                    await _collectionViewVisitor.MarkAndApply();
                    LoggedInUsersCollectionView = _collectionViewVisitor.CollectionView;
                });
            }
        }

        private bool IsValid(LoggedInUser user)
        {
            return string.IsNullOrEmpty(FilterText)
                || user.UserName.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                || user.ClientIP.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                || user.UserRoles.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                || user.ClientName.Contains(FilterText, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Re-runs the filter on the current visitor. Before the first load the visitor is null, so
        /// this does nothing.
        /// </summary>
        protected override async void OnFilterTextChange() => _collectionViewVisitor?.MarkAndApply();

        /// <summary>
        /// Example: a login 1 day, 2 h, 3 m and 4 s ago gives days "1" and hours "02:03:04", so the
        /// result is "1D 02:03:04". Under a day it gives just "02:03:04". An unreadable time gives
        /// null.
        /// </summary>
        private string GetDuratiion(string lastTime)
        {
            var exactDateTime = GetDateTime(lastTime);
            if (exactDateTime.HasValue)
            {
                var duration = DateTime.Now - exactDateTime;
                string days = ((TimeSpan)duration).ToString(@"%d");
                string hours = ((TimeSpan)duration).ToString(@"hh\:mm\:ss");
                return duration.Value.Days > 0 ? $"{days}D {hours}" : hours;
            }
            return null;
        }

        private DateTime? GetDateTime(string date)
        {
            // Parsing follows the current culture's date rules.
            if (DateTime.TryParse(date, out DateTime dateTime))
            {
                return dateTime;
            }
            return null;
        }
        #endregion

        #region -- Command --------------------------------------------------------
        public ICommand SignoutCommand => _signoutCommand ?? (_signoutCommand = new DelegateCommand<LoggedInUser>(ExecuteSignoutCommand));
        private void ExecuteSignoutCommand(LoggedInUser user)
        {
            _selectedLoggedInuser = user;
            // The client name fills the locale string's format placeholder. If user is null, null
            // is passed in its place.
            _alertVm.Content = string.Format(_localeService.GetLocaleString("cyb_confirm_force_logout"), _selectedLoggedInuser?.ClientName);
            ShowDialog(_confirmationDialogVm);
        }

        #region -- Export Command -----------------------------------------------
        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new DelegateCommand<string>(ExecuteExportCommand));
        public void ExecuteExportCommand(string format)
        {
            // The match is exact and case-sensitive, so any other value, null included, produces
            // HTML.
            if (format == "XLS")
                ExportExcel();
            else
                ExportHtml();
        }

        /// <summary>
        /// Writes one "All" sheet, then one sheet per user name ignoring case, ordered by that
        /// name. Sheet names come from the upper-cased name with characters a sheet name cannot hold
        /// replaced by "_", cut to 31 characters and made unique.
        /// </summary>
        private void ExportExcel()
        {
            try
            {
                // Disposing the workbook at the end of the try block happens after the save call
                // returns.
                using var wb = new XLWorkbook();
                var worksheet = wb.Worksheets.Add("All");
                AddExcelHeader(worksheet, "All");
                // RangeUsed is taken before any data is written, so here it spans only the header
                // row A1:D1.
                worksheet.RangeUsed().SetAutoFilter();
                AddExcelContent(worksheet, [.. LoggedInUsers], "All");

                // Example: the names "bob", "Alice" and "ALICE" form the groups ALICE (two rows,
                // ordered by name) and BOB, and the sheets are added in that order.
                foreach (var userGroup in LoggedInUsers.GroupBy(a => a.UserName.ToUpperInvariant()).Select(group => new { SheetName = group.Key, Data = group.OrderBy(x => x.UserName) }).OrderBy(grouping => grouping.Data.First().UserName.ToUpperInvariant()))
                {
                    worksheet = wb.Worksheets.Add(ExcelSheetName.Unique(wb, userGroup.SheetName));
                    AddExcelHeader(worksheet);
                    worksheet.RangeUsed().SetAutoFilter();
                    AddExcelContent(worksheet, [.. userGroup.Data]);
                }


                // The name carries the time to the minute, so two exports in the same minute get
                // the same suggested name.
                var fileDetails = new FileDetails { Name = $"Dashboard_NVR_Average_Recording_Bandwidth_{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx" };
                _fileService.SaveWorkbookAs(fileDetails, wb);
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                // Only cancellation exceptions are swallowed here. Any other exception leaves the
                // method.
                return;
            }

        }

        private void AddExcelHeader(IXLWorksheet worksheet, string param="")
        {
            worksheet.Cell("A1").Value = "Name";
            worksheet.Cell("B1").Value = "Assigned Roles";
            worksheet.Cell("C1").Value = "Hardware Id";
            worksheet.Cell("D1").Value = "Logged in duration";
        }
        private void AddExcelContent(IXLWorksheet worksheet, List<LoggedInUser> userInfo, string param="")
        {
            // Resetting the cursor for each sheet makes every sheet start at row 2. For example,
            // three users fill rows 2 to 4.
            count = 2;
            for (int i = 0; i < userInfo.Count; i++)
            {
                var user = userInfo[i];
                worksheet.Cell($"A{count}").Value = user.UserName;
                worksheet.Cell($"B{count}").Value = user.UserRoles;
                worksheet.Cell($"C{count}").Value = $"{user.ClientName} - {user.ClientIP}";

                // ActionDateTime holds the login time text as formatted by LoadSecurityStatistics.
                worksheet.Cell($"D{count}").SetValue(user.ActionDateTime);
                count ++;
            }
        }

        private void ExportHtml()
        {
            var title = "Cyber Security";
            var headerHtml = "<tr><th>Name</th><th>Assigned Role</th><th>Hardware Id</th><th>Logged in duration</th></tr>";
            // Every field is HTML-encoded, so characters such as < or & in names cannot change the
            // table's markup.
            var contentHtml = LoggedInUsers.Select(v => $"<tr><td>{WebUtility.HtmlEncode(v.UserName)}</td><td>{WebUtility.HtmlEncode(v.UserRoles)}</td><td>{WebUtility.HtmlEncode(v.ClientName)} - {WebUtility.HtmlEncode(v.ClientIP)}</td><td>{WebUtility.HtmlEncode(v.ActionDateTime)}</td></tr>");
            var html = $@"
<html>
    <head><title>
            {title}</title></head>
    <body>
        <h1>{title}</h1>
        <table>
            <thead>{headerHtml}</thead>
            <tbody>{string.Join("", contentHtml)}</tbody>
        </table>
    </body>
</html>";
            // The whole document travels in Content and is handed to the file service to save.
            var fileDetails = new FileDetails { Content = html, Name = $"Dashboard_NVR_Average_Recording_Bandwidth_{DateTime.Now:yyyy.MM.dd_HH.mm}.html" };
            _fileService.SaveTextAs(fileDetails);
        }
        #endregion

        #endregion

        #region -- Cleanup ------------------------------------------------------
        public override void CleanUp()
        {
            base.CleanUp();
            // The view keeps its reference to this same list, which is now empty.
            LoggedInUsers.Clear();
            _subscription?.Dispose();
            _subscription = null;
        }
        #endregion

        #region  -- Dispose -----------------------------------------------------------
        public override void Dispose()
        {
            base.Dispose();
            // The subscription is dropped after the base dispose, in case CleanUp or UnLoad did
            // not already release it.
            _subscription?.Dispose();
            _subscription = null;
        }
        #endregion
    }
}
