/*
 * Drives a form for switching the event database. The user picks a database kind and an
 * authentication mode from localized lists, enters a server and database name, and enters
 * credentials when they are shown. A connection test comes next, and the settings are then saved
 * through IEventsDbSettingsService. LoadModel must run first: it fills both lists with a
 * placeholder at index 0, resets the fields, and snapshots them through RegisterProp so IsDirty
 * can see later edits. The selection and text setters clear TestConnectionStatus when they change
 * a value and then rerun ValidateSettings, which keeps the error set until a fresh test passes.
 * Two DialogVm instances show the test and save outcomes.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.SystemSettings.EventsDatabaseSettings;

public class ChangeDbVm : ChangeNotifier
{
    private readonly IEventsDbSettingsService _eventDbService;
    /// <summary>
    /// These constants are locale keys. The lists hold their localized strings, and GetDatabaseType
    /// and GetAuthenticationMode map a selection back by comparing it with the same localized
    /// strings.
    /// </summary>
    public const string ValnebexProvidedText = "_ValnebexProvided_";
    public const string ExternalText = "_External_";
    public const string SqlServerAuthenticationText = "_SqlServerAuthentication_";
    public const string WindowsAuthenticationText = "_WindowsAuthentication_";

    private readonly DialogVm _errorDlgVm;
    private readonly DialogVm _saveResultDlgVm;
    /// <summary>
    /// Set only inside LoadModel, so the selection setters accept the placeholder entry while the
    /// form is being reset.
    /// </summary>
    private bool _isInitInProgress;
    private readonly ICommand _parentCancelCommand;
    /// <summary>
    /// Result of the last save. Null counts as success and decides whether closing the result
    /// dialog leaves the form.
    /// </summary>
    private ErrorModel? _saveError;
    private readonly IAuditLogger _auditLogger;

    public ChangeDbVm(IEventsDbSettingsService eventDbService, ICommand cancelCommand)
    {
        _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
        _eventDbService = eventDbService;
        _parentCancelCommand = cancelCommand;
        // With TrackErrors on, SaveCommand's CanExecute also requires that HasError is false.
        TrackErrors = true;

        _errorDlgVm = new DialogVm()
        {
            Margin = new System.Windows.Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 250,
            ShowHeader = true,
            ShowActionButtons = false,
            OkCommand = new DelegateCommand(() =>
            {
                HideDialog(_errorDlgVm);
                // ExecuteTestConnection sets TestConnectionStatus without revalidating, so the new
                // test result reaches the error state only here, when the result dialog closes.
                ValidateSettings();
            })
        };
        // Cancel shares the OK handler, so dismissing the dialog either way hides it and
        // revalidates.
        _errorDlgVm.CancelCommand = _errorDlgVm.OkCommand;

        _saveResultDlgVm = new DialogVm()
        {
            Margin = new System.Windows.Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            ShowCancelButton = false,
            OkCommand = new DelegateCommand(() =>
            {
                HideDialog(_saveResultDlgVm);
                // Only a successful save leaves the form through the parent's cancel command.
                // After a failure the form stays open with the entered values.
                if (_saveError == null)
                {
                    _parentCancelCommand.Execute(null);
                }
            })
        };
        _saveResultDlgVm.CancelCommand = _saveResultDlgVm.OkCommand;
    }

    internal void LoadModel()
    {
        ClearRegistries();
        // Registrations and the dirty state are cleared before the resets below, so those resets
        // are not counted as user edits.
        ResetChangeStatus();
        _isInitInProgress = true;
        TestConnectionStatus = false;
        _saveError = null;
        EventDatabaseList = new List<string>
        { _localeService.GetLocaleString("select_event_database"),
          _localeService.GetLocaleString(ValnebexProvidedText),
          _localeService.GetLocaleString(ExternalText)
        };
        // The backing field is assigned directly, so none of the setter's side effects run for the
        // database list.
        _selectedEventDatabase = EventDatabaseList.FirstOrDefault();

        AuthenticationList = new List<string>
        { _localeService.GetLocaleString("select_authentication"),
          _localeService.GetLocaleString(SqlServerAuthenticationText),
          _localeService.GetLocaleString(WindowsAuthenticationText)
        };
        // This goes through the setter, which accepts the placeholder only because
        // _isInitInProgress is true. It also sets IsCredentailsVisible to false.
        SelectedAuthentication = AuthenticationList.FirstOrDefault();

        // Each of these setters runs ValidateSettings. Validation flags an error here, because the
        // selections are placeholders and the fields are blank.
        ServerName = "";
        DatabaseName = "";
        IsCredentailsVisible = false;
        CurrentUserName = "";
        CurrentPassword = "";

        _isInitInProgress = false;
        // The flag is cleared before the snapshot, so from now on choosing a placeholder is
        // ignored.
        RegisterProp();
    }

    /// <summary>
    /// Each field's current value is copied into a local, and a predicate is registered that
    /// reports a change when the live value differs from that copy. The two credential predicates
    /// count only while IsCredentailsVisible is true, so text in hidden fields does not make the
    /// form dirty.
    /// </summary>
    private void RegisterProp()
    {
        string evnDb = SelectedEventDatabase;
        RegisterProp(nameof(SelectedEventDatabase), () => SelectedEventDatabase != evnDb);
        string authMode = SelectedAuthentication;
        RegisterProp(nameof(SelectedAuthentication), () => SelectedAuthentication != authMode );
        string serverName = ServerName;
        RegisterProp(nameof(ServerName), () => ServerName != serverName);
        string dbName = DatabaseName;
        RegisterProp(nameof(DatabaseName), () => DatabaseName != dbName);
        string uName = CurrentUserName;
        RegisterProp(nameof(CurrentUserName), () => IsCredentailsVisible && CurrentUserName != uName);
        string pass = CurrentPassword;
        RegisterProp(nameof(CurrentPassword), () => IsCredentailsVisible && CurrentUserName != pass);
    }
    #region DB settings layer

    public List<string> _eventDatabaseList;

    public List<string> EventDatabaseList
    {
        get => _eventDatabaseList;
        set => SetProperty(ref _eventDatabaseList, value);
    }

    private string _selectedEventDatabase;

    public string SelectedEventDatabase
    {
        get => _selectedEventDatabase;
        set
        {
            // Outside LoadModel, picking the placeholder is ignored completely: the old value
            // stays and no validation runs. For example, if "External" is selected, choosing the
            // index-0 entry leaves "External" selected.
            if (_isInitInProgress || value != EventDatabaseList.First())
            {
                // The comparison has to happen before SetProperty overwrites the field. The test
                // result is dropped only on a real change.
                if (_selectedEventDatabase != value) TestConnectionStatus = false;
                SetProperty(ref _selectedEventDatabase, value);
                ValidateSettings();
            }
        }
    }

    public List<string> _authenticationList;

    public List<string> AuthenticationList
    {
        get => _authenticationList;
        set => SetProperty(ref _authenticationList, value);
    }

    private string _selectedAuthentication;

    public string SelectedAuthentication
    {
        get => _selectedAuthentication;
        set
        {
            // Same placeholder rule as the database selection: outside LoadModel, choosing the
            // index-0 entry keeps the previous mode.
            if (_isInitInProgress || value != AuthenticationList.First())
            {
                if (_selectedAuthentication != value) TestConnectionStatus = false;
                SetProperty(ref _selectedAuthentication, value);
                ValidateSettings();
            }
            // This runs even when the value was rejected, so visibility always follows the stored
            // selection. Only SQL Server authentication shows the credential fields.
            IsCredentailsVisible = _selectedAuthentication == _localeService.GetLocaleString(SqlServerAuthenticationText);
        }
    }

    public string? AutoArchiveInfo { get; set; }

    private string _serverName;

    public string ServerName
    {
        get => _serverName;
        set
        {
            // Compared before SetProperty, so assigning the same text keeps a passed test.
            if (_serverName != value) TestConnectionStatus = false;
            SetProperty(ref _serverName, value);
            ValidateSettings();
        }
    }

    private string _databaseName;

    public string DatabaseName
    {
        get => _databaseName;
        set
        {
            if (_databaseName != value) TestConnectionStatus = false;
            SetProperty(ref _databaseName, value);
            ValidateSettings();
        }
    }

    private bool _isCredentailsVisible;

    public bool IsCredentailsVisible
    {
        get => _isCredentailsVisible;
        set
        {
            // No test reset here. The change only revalidates, because visibility decides whether
            // ValidateSettings requires the credentials.
            SetProperty(ref _isCredentailsVisible, value);
            ValidateSettings();
        }
    }

    private string _currentUserName;

    public string CurrentUserName
    {
        get => _currentUserName;
        set
        {
            if (_currentUserName != value) TestConnectionStatus = false;
            SetProperty(ref _currentUserName, value);
            ValidateSettings();
        }
    }

    private string _currentPassword;

    public string CurrentPassword
    {
        get => _currentPassword;
        set
        {
            if (_currentPassword != value) TestConnectionStatus = false;
            SetProperty(ref _currentPassword, value);
            ValidateSettings();
        }
    }

    private bool _showGlobalSpinner;

    public bool ShowGlobalSpinner
    {
        get => _showGlobalSpinner;
        set => SetProperty(ref _showGlobalSpinner, value);
    }

    /// <summary>
    /// The setter is private and raises no notification or validation. ExecuteTestConnection writes
    /// it, and the test dialog's OK handler revalidates.
    /// </summary>
    public bool TestConnectionStatus { get; private set; }

    #endregion

    #region Cancel Command

    private ICommand _cancelCommand;

    public ICommand CancelCommand
    {
        get
        {
            // The command is created once and cached. It is enabled only while IsDirty, and
            // ObservesProperty re-queries it when IsDirty notifies.
            return _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelSettings, () => IsDirty).ObservesProperty(() => IsDirty));
        }
    }

    private void ExecuteCancelSettings()
    {
        if (IsDirty)
        {
            _parentCancelCommand.Execute(null);
        }
    }

    #endregion

    #region Save Command
    private ICommand _saveCommand;

    public ICommand SaveCommand
    {
        get
        {
            // Save needs unsaved changes and, because TrackErrors is set, no validation error. The
            // command is re-queried when either IsDirty or HasError notifies.
            return _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveSettings, () => IsDirty && (!TrackErrors || !HasError) ).ObservesProperty(() => IsDirty).ObservesProperty(()=> HasError));
        }
    }

    /// <summary>
    /// The audit entry is written before the save attempt, whatever its outcome. The spinner covers
    /// the awaited service call. The returned ErrorModel chooses the success or failure message and
    /// is kept for the dialog's OK handler.
    /// </summary>
    private async void ExecuteSaveSettings()
    {
        if (IsDirty)
        {
            await AuditOnSave();

            ShowGlobalSpinner = true;
            var requestModel = GetModel();
            _saveError = await _eventDbService.ChangeDatabase(requestModel);
            ShowGlobalSpinner = false;

            _saveResultDlgVm.Header = "event_database";
            _saveResultDlgVm.Content = new AlertVm()
            {
                IsCancelVisible = false,
                Content = _localeService.GetLocaleString((_saveError == null) ? "db_changed_success" : "db_changed_failed"),
            };

            ShowDialog(_saveResultDlgVm);
        }
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigEventsDatabase", "Modification", "Update", "EventDatabase:DbSettings modification attempted");
    }
    #endregion

    #region TestConnection Command

    public DelegateCommand? _testConnectionCommand;

    public DelegateCommand TestConnectionCommand
    {
        get
        {
            // CanExecute is re-evaluated whenever any of the six observed properties raises a
            // notification.
            return _testConnectionCommand ?? new DelegateCommand(ExecuteTestConnection, CanExecuteTestConnection)
                .ObservesProperty(() => SelectedEventDatabase)
                .ObservesProperty(() => SelectedAuthentication)
                .ObservesProperty(() => ServerName)
                .ObservesProperty(() => DatabaseName)
                .ObservesProperty(() => CurrentUserName)
                .ObservesProperty(() => CurrentPassword);
        }
    }

    /// <summary>
    /// Enabled once anything has been touched: a non-placeholder selection, a non-blank server or
    /// database name, or, under SQL Server authentication, a non-blank user name or password.
    /// Because &amp;&amp; binds tighter than ||, the credential check applies only under SQL Server
    /// authentication. Example: all defaults except ServerName "db01" gives true.
    /// </summary>
    private bool CanExecuteTestConnection()
    {
        return (SelectedEventDatabase != EventDatabaseList.First()) ||
               (SelectedAuthentication != AuthenticationList.First()) ||
               !string.IsNullOrWhiteSpace(ServerName) || !string.IsNullOrWhiteSpace(DatabaseName) ||
               (SelectedAuthentication == _localeService.GetLocaleString(SqlServerAuthenticationText)) &&
               (!string.IsNullOrWhiteSpace(CurrentUserName) || !string.IsNullOrWhiteSpace(CurrentPassword));
    }

    /// <summary>
    /// The request is built and awaited, and the boolean result is stored. On failure the header is
    /// the localized error header with its ###SECTIONNAME### token removed, followed by "Event
    /// Database". On success the header is just "Event Database". The alert reuses the dialog's OK
    /// command, which hides the dialog and revalidates.
    /// </summary>
    private async void ExecuteTestConnection()
    {
        var requestmodel = GetModel();
        ShowGlobalSpinner = true;
        TestConnectionStatus = await _eventDbService.CheckDatabaseRemoteConnection(requestmodel);
        ShowGlobalSpinner = false;
        var confirmHeader = (TestConnectionStatus ? "" :
                    _localeService.GetLocaleString("error_request_confirm_header").Replace("###SECTIONNAME###", "")) + "Event Database";
        _errorDlgVm.Header = confirmHeader;
        _errorDlgVm.Content = new AlertErrorVm()
        {
            ShowErrorTriangle = !TestConnectionStatus,
            Content = _localeService.GetLocaleString((TestConnectionStatus) ? "db_test_connection_success" : "db_test_connection_failed"),
            OkCommand = _errorDlgVm.OkCommand
        };
        ShowDialog(_errorDlgVm);
    }
    #endregion

    /// <summary>
    /// Test and save share this builder, so both send the same fields. User name and password are
    /// copied as entered, even while hidden.
    /// </summary>
    internal EventDbCheckRemoteConnectionModel GetModel()
    {
        var request = new EventDbCheckRemoteConnectionModel()
        {
            UserName = CurrentUserName,
            Password = CurrentPassword,
            ServerName = ServerName,
            DatabseName = DatabaseName,
            AuthenticationMode = GetAuthenticationMode(),
            DatabaseType = GetDatabaseType()
        };

        return request;
    }

    /// <summary>
    /// A localized selection maps to its AuthenticationType name. Any other value, such as the
    /// placeholder, passes through as the displayed text.
    /// </summary>
    private string GetAuthenticationMode()
    {
        var AuthenticationMode = SelectedAuthentication;
        if (SelectedAuthentication == _localeService.GetLocaleString(SqlServerAuthenticationText))
        {
            AuthenticationMode = AuthenticationType.SqlServerAuthentication.ToString();
        }
        else if (SelectedAuthentication == _localeService.GetLocaleString(WindowsAuthenticationText))
        {
            AuthenticationMode = AuthenticationType.WindowsAuthentication.ToString();
        }

        return AuthenticationMode;
    }

    /// <summary>
    /// A localized selection maps to its DatabaseType name. Any other value, such as the
    /// placeholder, is returned as the displayed text.
    /// </summary>
    private string GetDatabaseType()
    {
        var databaseType = SelectedEventDatabase;
        if (SelectedEventDatabase == _localeService.GetLocaleString(ValnebexProvidedText))
        {
            databaseType = DatabaseType.ValnebexProvided.ToString();
        }
        else if (SelectedEventDatabase == _localeService.GetLocaleString(ExternalText))
        {
            databaseType = DatabaseType.External.ToString();
        }

        return databaseType;
    }

    /// <summary>
    /// Flags an error while any selection is still the placeholder, any text field is blank, or the
    /// last connection test did not pass. Credentials are required only while they are shown.
    /// </summary>
    private void ValidateSettings()
    {
        // Because !TestConnectionStatus is part of the condition, any edit that resets the test
        // keeps the error set until a later test passes and its dialog is closed.
        SetError(SelectedEventDatabase == EventDatabaseList.First() || SelectedAuthentication == AuthenticationList.First() ||
                    string.IsNullOrWhiteSpace(ServerName) || string.IsNullOrWhiteSpace(DatabaseName) ||
                    (IsCredentailsVisible && (string.IsNullOrWhiteSpace(CurrentUserName) || string.IsNullOrWhiteSpace(CurrentPassword))) || !TestConnectionStatus);
    }
}
