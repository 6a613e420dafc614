/*
 * Drives the event/alarm search screen: it keeps a list of saved queries that the user can select,
 * edit, save, delete and run, and it holds the result view model of the latest search. Saved
 * queries arrive through the event alarm service's query stream once Init subscribes. LoadQueryVms
 * wraps each model in an EventAlarmQueryVm that shares this class's Save, Search, DoubleClick and
 * Remove commands. When the user leaves a query with valid unsaved edits, a save dialog opens; its
 * commands then call HandleContinuation, which runs and clears the navigation callback stored by
 * ConfirmNavigationRequest. Permission flags read on each authorization update decide whether the
 * commands can execute.
 */
using Prism.Commands;
using Prism.Navigation.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Extensions;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Helpers;
using Dravavik.Search.Services;
using AlertErrorVm = Dravavik.Common.UI.ViewModels.AlertErrorVm;

namespace Dravavik.Search.ViewModels;

internal class EventAlarmVm : SearchVm
{
    private readonly IAlarmService _alarmService;
    /// <summary>
    /// Confirmation dialog for deletes; its Yes and No buttons are bound to DialogYesCommand and
    /// DialogNoCommand.
    /// </summary>
    private readonly DialogVm _deleteDialogVm;
    private readonly IDialogService _dialogService;
    private readonly IEventAlarmExportService _eventAlarmExportService;
    private readonly EventAlarmModelService _eventAlarmModelService;
    private readonly IEventAlarmService _eventAlarmService;
    private readonly IFileService _fileService;
    private readonly IResourceService _resourceService;
    /// <summary>
    /// Save prompt raised when a query with valid edits is left; DialogSaveCommand and
    /// DialogNoSaveCommand answer it.
    /// </summary>
    private readonly DialogVm _saveDialogVm;
    private readonly DialogVm _alertErrorDialogVm;
    private readonly ISearchProvider _searchProvider;
    private DelegateCommand _addQueryCommand;
    private List<AuditUser> _auditUsers;
    private DelegateCommand _clearFilterTextCommand;
    /// <summary>
    /// Navigation callback waiting on the save prompt; HandleContinuation invokes it at most once
    /// and then sets it to null.
    /// </summary>
    private Action<bool> _continuationAction;
    /// <summary>
    /// The query that was selected when the save prompt opened; the dialog commands save or restore
    /// this instance.
    /// </summary>
    private EventAlarmQueryVm _currentSelectedEventAlarmQueryVm;
    private DelegateCommand<EventAlarmQueryVm> _deleteCommand;
    private DelegateCommand _dialogNoCommand;
    private ICommand _dialogNoSaveCommand;
    private DelegateCommand _dialogSaveCommand;
    private DelegateCommand _dialogYesCommand;
    private DelegateCommand<EventAlarmQueryVm> _doubleClickCommand;
    /// <summary>
    /// Full, unfiltered list of query view models; the bound EventAlarmQueryCollection view can be
    /// built over a filtered copy of it.
    /// </summary>
    private ObservableCollection<EventAlarmQueryVm> _eventAlarmQueryCollection;
    private ICollectionView _eventAlarmQueryCollectionView;
    /// <summary>
    /// Selection target that is waiting on the save prompt; a "don't save" answer moves the
    /// selection here, and null leaves the selection unchanged.
    /// </summary>
    private EventAlarmQueryVm _eventAlarmQueryVm;
    private EventAlarmSearchResultVm _eventAlarmSearchResultVm;
    private string _filterText;
    private bool _isInitialized;
    /// <summary>
    /// Query of the last event search that returned no rows; ExecuteSearchCommand falls back to it
    /// when it is invoked with null, as the try-again path does.
    /// </summary>
    private EventAlarmQueryVm _lastSelectedEventAlarmQueryVm;
    private DelegateCommand<EventAlarmQueryVm> _multiSelectionCommand;
    /// <summary>
    /// Set while a navigation confirmation is pending, so a second request in that time is allowed
    /// straight through instead of nesting another prompt.
    /// </summary>
    private bool _navigationInProgress;
    private DelegateCommand<EventAlarmQueryVm> _saveCommand;
    private DelegateCommand<EventAlarmQueryVm> _searchCommand;
    /// <summary>
    /// Ids chosen for deletion, kept between opening the confirm dialog and its Yes answer.
    /// </summary>
    private string[] _selected;
    private EventAlarmQueryVm _selectedEventAlarmQueryVm;
    private DelegateCommand _showQueryCommand;
    private IDisposable _subscription;
    private DelegateCommand<string> _toggleOptionsCommand;
    private DelegateCommand<EventAlarmQueryVm> _toggleSelectedCommand;

    public EventAlarmVm(IDialogService dialogService,
        IEventAlarmService eventAlarmService,
        ILocaleService localeService,
        ISearchProvider searchProvider,
        EventAlarmModelService eventAlarmModelService,
        IResourceService resourceService,
        IAlarmService alarmService,
        IFileService fileService,
        IEventAlarmExportService eventAlarmExportService)
    {
        // _localeService is assigned here before the dialogs below read their texts from it.
        _fileService = fileService;
        _eventAlarmExportService = eventAlarmExportService;
        _localeService = localeService;
        _eventAlarmService = eventAlarmService;
        _eventAlarmModelService = eventAlarmModelService;
        _dialogService = dialogService;
        _searchProvider = searchProvider;
        _resourceService = resourceService;
        _alarmService = alarmService;
        // Registers the three audit keys that the later _auditLogger.Log calls use.
        _auditLogger.Register("Search_EventAlarmSearch");
        _auditLogger.Register("EventSearch");
        _auditLogger.Register("AlarmSearch");
        SearchType = SearchTypes.EventAlarm;
        // Reading DialogYesCommand and DialogNoCommand here creates them through their lazy
        // getters, so the dialog holds the same instances the class uses later.
        _deleteDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = new AlertVm
            {
                Content = _localeService.GetLocaleString("delete_query_message"),
                OkContent = "Yes, Delete It",
                CancelContent = "Cancel"
            },
            ShowHeader = true,
            Header = "Delete Query",
            OkCommand = DialogYesCommand,
            CancelCommand = DialogNoCommand
        };
        // The cancel binding passes a string parameter; ExecuteDialogNoSaveCommand treats only
        // bool.FalseString as "discard and continue".
        _saveDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = new AlertVm
            {
                Content = _localeService.GetLocaleString("confirmBody"),
                OkContent = "Save",
                CancelContent = _localeService.GetLocaleString("not_save"),
                IsAddonButtonVisible = true
            },
            ShowHeader = true,
            Header = _localeService.GetLocaleString("confirmHeader"),
            OkCommand = DialogSaveCommand,
            CancelCommand = DialogNoSaveCommand
        };
        // Shown when a double-clicked query fails search validation; the OK, Cancel and content OK
        // commands all just hide it.
        _alertErrorDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 450,
            Height = 250,
            Header = _localeService.GetLocaleString("error_on_event_search"),
            Content = new AlertErrorVm
            {
                ShowErrorTriangle = true,
                Content = _localeService.GetLocaleString("save_query_details_message"),
                OkCommand = new DelegateCommand(() =>
                {
                    HideDialog(_alertErrorDialogVm);
                })
            },
            ShowHeader = true,
            ShowActionButtons = false,
            CancelCommand = new DelegateCommand(() => { HideDialog(_alertErrorDialogVm); }),
            OkCommand = new DelegateCommand(() => { HideDialog(_alertErrorDialogVm); })
        };

        // Caches the audit users so that event results can show owner names; a null or empty cache
        // skips that enrichment.
        _searchProvider.CachedAuditUsers.Subscribe((auditUserList) =>
        {
            _auditUsers = auditUserList;
        });
        Context = nameof(EventAlarmVm);
        // ValidateAuthZ runs again on every authorization update, which refreshes every
        // permission-gated command.
        GetAuthZStream().Subscribe(ValidateAuthZ);
    }

    /// <summary>
    /// Each command is created once on first access with ??=, so every query view model bound later
    /// shares the same instance and a single RaiseCanExecuteChanged updates all of them.
    /// </summary>
    public DelegateCommand AddQueryCommand => _addQueryCommand ??=
        new DelegateCommand(ExecuteAddQueryCommand, CanExecuteAddQueryCommand);

    public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ??=
        new DelegateCommand(ExecuteClearFilterText);

    public DelegateCommand<EventAlarmQueryVm> DeleteEventAlarms => _deleteCommand ??=
        new DelegateCommand<EventAlarmQueryVm>(ExecuteDeleteEventAlarmsCommand, CanDeleteEventAlarmsCommand);

    public DelegateCommand DialogNoCommand => _dialogNoCommand ??=
        new DelegateCommand(ExecuteDialogNoCommand);

    public ICommand DialogNoSaveCommand => _dialogNoSaveCommand ??=
        new DelegateCommand<string>(ExecuteDialogNoSaveCommand);

    public DelegateCommand DialogSaveCommand => _dialogSaveCommand ??=
        new DelegateCommand(ExecuteDialogSaveCommand, CanExecuteDialogSaveCommand);

    public DelegateCommand DialogYesCommand => _dialogYesCommand ??=
        new DelegateCommand(ExecuteDialogYesCommand);

    public DelegateCommand<EventAlarmQueryVm> DoubleClickCommand => _doubleClickCommand ??=
        new DelegateCommand<EventAlarmQueryVm>(ExecuteDoubleClickSearchCommand, CanExecuteDoubleClickSearchCommand);

    public ICollectionView EventAlarmQueryCollection
    {
        get => _eventAlarmQueryCollectionView;
        set => SetProperty(ref _eventAlarmQueryCollectionView, value);
    }

    public EventAlarmSearchResultVm EventAlarmSearchResultVm
    {
        get => _eventAlarmSearchResultVm;
        set => SetProperty(ref _eventAlarmSearchResultVm, value);
    }

    /// <summary>
    /// Setting the text rebuilds the view from a snapshot list. For example, " abc " is trimmed to
    /// "abc" and matches "MyABCQuery" ignoring case, while blank text copies the whole collection.
    /// Because the view is over a copy, later adds to the underlying collection only show up once
    /// the view is rebuilt.
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        set
        {
            SetProperty(ref _filterText, value);
            var queryCollection =
                (!string.IsNullOrWhiteSpace(FilterText)
                    ? _eventAlarmQueryCollection.Where(v => v.QueryName.Contains(FilterText.Trim(),
                        StringComparison.OrdinalIgnoreCase))
                    : _eventAlarmQueryCollection);
            EventAlarmQueryCollection = CollectionViewSource.GetDefaultView(queryCollection.ToList());
        }
    }

    public DelegateCommand<EventAlarmQueryVm> MultiSelectionCommand => _multiSelectionCommand ??=
        new DelegateCommand<EventAlarmQueryVm>(ExecuteMultiSelectionCommand);

    public DelegateCommand<EventAlarmQueryVm> SaveCommand => _saveCommand??=
        new DelegateCommand<EventAlarmQueryVm>(ExecuteSaveCommand, CanExecuteSaveCommand);

    public DelegateCommand<EventAlarmQueryVm> SearchCommand => _searchCommand ??=
        new DelegateCommand<EventAlarmQueryVm>(ExecuteSearchCommand, CanExecuteSearchCommand);

    /// <summary>
    /// After the selection changes, the shared Search and DoubleClick commands reached through the
    /// selected query re-evaluate their CanExecute, which depends on the new selection.
    /// </summary>
    public EventAlarmQueryVm SelectedEventAlarmQueryVm
    {
        get => _selectedEventAlarmQueryVm;
        set
        {
            SetProperty(ref _selectedEventAlarmQueryVm, value);
            SelectedEventAlarmQueryVm?.SearchCommand?.RaiseCanExecuteChanged();
            SelectedEventAlarmQueryVm?.DoubleClickCommand?.RaiseCanExecuteChanged();
        }
        
    }

    public DelegateCommand ShowQueryCommand => _showQueryCommand ??=
        new DelegateCommand(ExecuteShowQueryCommand);

    public DelegateCommand<string> ToggleOptionsCommand => _toggleOptionsCommand ??=
        new DelegateCommand<string>(ExecuteToggleOptionsCommand);

    public DelegateCommand<EventAlarmQueryVm> ToggleSelectedCommand => _toggleSelectedCommand ??=
        new DelegateCommand<EventAlarmQueryVm>(ExecuteToggleSelectedCommand);

    /// <summary>
    /// These permission flags are written only by ValidateAuthZ and are read by the CanExecute
    /// checks.
    /// </summary>
    private bool AllowEditAndDeleteEventQuery { get; set; }
    private bool AllowQueryResultOnDoubleClick { get; set; }
    private bool AllowSaveQuery { get; set; }

    /// <summary>
    /// Navigating to any URI other than ModuleName while no confirmation is pending wraps the
    /// callback so that the in-progress flag is reset once it answers, and then runs the save
    /// check. In every other case navigation is allowed at once.
    /// </summary>
    public override void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        if (navigationContext?.Uri?.OriginalString != ModuleName && !_navigationInProgress)
        {
            var onNavigated = new Action<bool>(v =>
            {
                continuationCallback(v);
                _navigationInProgress = false;
            });
            _navigationInProgress = true;
            ConfirmNavigationRequest(onNavigated);
        }
        else
            continuationCallback(true);
    }

    /// <summary>
    /// Running the toggle with null means "select nothing". If the current query has valid unsaved
    /// edits, the save prompt opens and the chain waits for it. Otherwise, including when nothing
    /// is selected, the chain receives true at once.
    /// </summary>
    public override void ConfirmNavigationRequest(Action<bool> actionChain)
    {
        _continuationAction = actionChain;
        ExecuteToggleSelectedCommand(null);
    }


    /// <summary>
    /// Logout clears the results, disposes every query view model and drops any pending
    /// continuation before the dialogs and the query stream subscription are released.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        Logout();
        _saveDialogVm?.Dispose();
        _alertErrorDialogVm?.Dispose();
        _subscription?.Dispose();
        EventAlarmSearchResultVm?.Dispose();
    }


    /// <summary>
    /// async void, so callers cannot await it. Any exception from loading resources is swallowed,
    /// and the catch only hides the spinner.
    /// </summary>
    public override async void Initialize()
    {
        try
        {
            Header = ResourceKeys.EventsAlarmSearch;
            IconKey = IconKeys.EventsAlarmSearch;
            Order = 5;
            if (_eventAlarmService != null)
            {
                ShowProgressSpinner();
                await _eventAlarmService.LoadResources();
                HideProgressSpinner();
            }
        }
        catch (Exception)
        {
            HideProgressSpinner();
        }
    }

    /// <summary>
    /// The first call subscribes to the query stream through Init, and later calls only log the
    /// current selection. Cancellation is ignored, and other exceptions escape this async void
    /// method.
    /// </summary>
    public override async void LogClick()
    {
        try
        {
            await _auditLogger.Log("Search_EventAlarmSearch", "Event_Search",
                "Click", "Clicked to: event/alarm");

            await Init();
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            //Task can be cancelled, just ignore it
        }
    }


    /// <summary>
    /// Clearing the results first means the query list, not stale results, is showing after logout.
    /// Each query is disposed before the collection is emptied, and the view is refreshed so the
    /// empty list appears.
    /// </summary>
    public override void Logout()
    {
        ExecuteShowQueryCommand();
        if (_eventAlarmQueryCollection != null)
        {
            foreach (var eventAlarmQueryVm in _eventAlarmQueryCollection) eventAlarmQueryVm.Dispose();
            _eventAlarmQueryCollection.Clear();
        }

        EventAlarmQueryCollection?.Refresh();
        SelectedEventAlarmQueryVm = null;
        _continuationAction = null;
    }

    /// <summary>
    /// Leaves the in-progress flag alone when the target URI equals SearchType; any other target
    /// runs the base handling and clears the flag.
    /// </summary>
    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
        if (navigationContext?.Uri?.OriginalString != SearchType)
        {
            base.OnNavigatedFrom(navigationContext);
            _navigationInProgress = false;
        }
    }

    /// <summary>
    /// Initialize and LogClick are async void and are not awaited, so the base navigation runs
    /// while resources and queries may still be loading.
    /// </summary>
    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        Initialize();
        LogClick();
        base.OnNavigatedTo(navigationContext);
    }

    /// <summary>
    /// The argument is ignored; deleting needs the edit/delete permission and at least one checked
    /// query in the full collection, and a null collection gives false.
    /// </summary>
    private bool CanDeleteEventAlarmsCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        return AllowEditAndDeleteEventQuery && _eventAlarmQueryCollection?.Where(v => v.IsSelected).ToList().Count > 0;
    }

    /// <summary>
    /// Adding a new query is blocked while the selected query has edits that CompareClone reports
    /// and that pass Validate, so those edits are not abandoned silently; otherwise only
    /// AllowSaveQuery decides.
    /// </summary>
    private bool CanExecuteAddQueryCommand()
    {
        var isPatchable = SelectedEventAlarmQueryVm != null && !SelectedEventAlarmQueryVm.CompareClone() &&
                          SelectedEventAlarmQueryVm.Validate();
        return AllowSaveQuery && !isPatchable;
    }

    private bool CanExecuteDialogSaveCommand()
    {
        return AllowEditAndDeleteEventQuery;
    }

    private bool CanExecuteDoubleClickSearchCommand(EventAlarmQueryVm arg)
    {
        return AllowQueryResultOnDoubleClick;
    }

    /// <summary>
    /// The selected query must validate and show edits. An unchecked query, such as a new one from
    /// ExecuteAddQueryCommand, then needs AllowSaveQuery, and a checked existing one needs
    /// AllowEditAndDeleteEventQuery. Each evaluation also refreshes AddQueryCommand, whose state
    /// depends on the same edit check.
    /// </summary>
    private bool CanExecuteSaveCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        if (SelectedEventAlarmQueryVm == null)
            return false;

        var result = false;
        if (SelectedEventAlarmQueryVm.Validate() && !SelectedEventAlarmQueryVm.CompareClone())
        {
            if (AllowSaveQuery && SelectedEventAlarmQueryVm.IsSelected == false) result = true;

            if (SelectedEventAlarmQueryVm.IsSelected && AllowEditAndDeleteEventQuery) result = true;
        }

        AddQueryCommand?.RaiseCanExecuteChanged();
        return result;
    }

    /// <summary>
    /// The argument is ignored; only the current selection's ValidateSearch decides, and no
    /// selection gives false.
    /// </summary>
    private bool CanExecuteSearchCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        return SelectedEventAlarmQueryVm?.ValidateSearch() ?? false;
    }

    /// <summary>
    /// Unchecks every listed query and selects a blank query built with a null model. It is not
    /// added to the collection until SaveEventAlarmQuery sees its null Id and appends the saved
    /// version.
    /// </summary>
    private void ExecuteAddQueryCommand()
    {
        _eventAlarmQueryCollection?.Where(v => v.IsSelected).ToList().ForEach(t => t.IsSelected = false);

        SelectedEventAlarmQueryVm = new EventAlarmQueryVm(null, _dialogService, _localeService, _eventAlarmModelService,
            _searchProvider, _eventAlarmService, _resourceService)
        {
            SaveCommand = SaveCommand,
            SearchCommand = SearchCommand,
            DoubleClickCommand = DoubleClickCommand
        };
        SaveCommand.RaiseCanExecuteChanged();
        SearchCommand.RaiseCanExecuteChanged();
        DoubleClickCommand.RaiseCanExecuteChanged();
    }

    private void ExecuteClearFilterText()
    {
        FilterText = string.Empty;
    }

    /// <summary>
    /// Clearing the selection first keeps an editor from staying bound to a query that is about to
    /// be disposed.
    /// </summary>
    private async Task ExecuteDeleteEventAlarm(string[] selected)
    {
        try
        {
            ShowProgressSpinner();
            SelectedEventAlarmQueryVm = null;
            // A non-null return replaces the whole list: each old view model is unsubscribed and
            // disposed, and LoadQueryVms rebuilds the list and selects its first entry. A null
            // return leaves the list as it was.
            var eventAlarms = await _eventAlarmService.DeleteEventAlarms(selected);
            if (eventAlarms != null)
            {
                foreach (var eventAlarmQueryVm in _eventAlarmQueryCollection)
                {
                    eventAlarmQueryVm.UnSubscribeValidationChanged();
                    eventAlarmQueryVm.Dispose();
                }

                LoadQueryVms(eventAlarms.ToList());
            }

            DeleteEventAlarms.RaiseCanExecuteChanged();
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            //task can be cancelled, just ignore it
        }
        finally
        {
            HideProgressSpinner();
        }
    }

    /// <summary>
    /// With null, every checked query's Id is collected; with a query, only that query's Id is
    /// used. For example, three checked rows and a null argument give three ids. An empty array
    /// opens no dialog.
    /// </summary>
    private void ExecuteDeleteEventAlarmsCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        var selected = (eventAlarmQueryVm == null
            ? _eventAlarmQueryCollection.Where(v => v.IsSelected).Select(v => v.Id).ToArray()
            : new[] { eventAlarmQueryVm.Id });
        if (selected.Length > 0)
        {
            _selected = selected;
            _dialogService?.ShowDialog(_deleteDialogVm);
        }
    }

    private void ExecuteDialogNoCommand()
    {
        _dialogService?.HideDialog(_deleteDialogVm);
    }

    /// <summary>
    /// With "False", the edits on the query being left are undone, the selection moves to the
    /// pending target and navigation continues. Any other value only closes the dialog, keeps the
    /// selection and edits, and sends false to the pending navigation callback.
    /// </summary>
    private void ExecuteDialogNoSaveCommand(string canCancel)
    {
        if (canCancel == bool.FalseString)
        {
            _currentSelectedEventAlarmQueryVm?.Restore();

            ResumeQuerySelection(_eventAlarmQueryVm);
        }

        _dialogService?.HideDialog(_saveDialogVm);

        HandleContinuation(canCancel == bool.FalseString);
    }

    /// <summary>
    /// Saves the query that was being left and then lets navigation continue. The selection is not
    /// moved to the pending target here, although saving a new query selects that query.
    /// </summary>
    private async void ExecuteDialogSaveCommand()
    {
        try
        {
            if (_currentSelectedEventAlarmQueryVm != null)
            {
                await SaveEventAlarmQuery(_currentSelectedEventAlarmQueryVm);
                _currentSelectedEventAlarmQueryVm = null;
            }

            _dialogService?.HideDialog(_saveDialogVm);

            HandleContinuation(true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The dialog closes before the delete runs, and the delete uses the ids stored when the dialog
    /// was opened. Errors are swallowed.
    /// </summary>
    private async void ExecuteDialogYesCommand()
    {
        try
        {
            _dialogService?.HideDialog(_deleteDialogVm);

            await ExecuteDeleteEventAlarm(_selected);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// CanExecuteSearchCommand checks the current selection, not the argument; a failing check
    /// shows the error dialog instead of searching.
    /// </summary>
    private void ExecuteDoubleClickSearchCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        if (!CanExecuteSearchCommand(eventAlarmQueryVm))
            ShowDialog(_alertErrorDialogVm);
        else
            ExecuteSearchCommand(eventAlarmQueryVm);
    }

    /// <summary>
    /// Unlike ExecuteToggleSelectedCommand, this does not stop when it shows the save prompt. It
    /// clears the pending target, so "don't save" will not move the selection, and it carries on
    /// toggling.
    /// </summary>
    private async void ExecuteMultiSelectionCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        try
        {
            //Save unchanged values on current selected model
            if (SelectedEventAlarmQueryVm != null)
            {
                _currentSelectedEventAlarmQueryVm = SelectedEventAlarmQueryVm;
                _eventAlarmQueryVm = null;
                if (!SelectedEventAlarmQueryVm.CompareClone())
                    if (SelectedEventAlarmQueryVm.Validate())
                        _dialogService?.ShowDialog(_saveDialogVm);
            }

            // Flips the clicked row's check state, discards that row's edits, and selects the only
            // checked query. For example, one checked row gives that row; zero or two give null
            // and nothing is logged.
            eventAlarmQueryVm.IsSelected = !eventAlarmQueryVm.IsSelected;
            var selectedVms = _eventAlarmQueryCollection?.Where(v => v.IsSelected).ToList();
            //dismiss any current changes
            eventAlarmQueryVm.Restore();
            SelectedEventAlarmQueryVm = selectedVms?.Count == 1 ? selectedVms.FirstOrDefault() : null;
            if (SelectedEventAlarmQueryVm != null) await LogQuerySelection();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Any exception from saving is swallowed, so the command never throws into the UI.
    /// </summary>
    private async void ExecuteSaveCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        try
        {
            await SaveEventAlarmQuery(eventAlarmQueryVm);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Any earlier result view model is disposed first. A null argument falls back to the query
    /// remembered from an empty event search.
    /// </summary>
    private async void ExecuteSearchCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        try
        {
            EventAlarmSearchResultVm?.Dispose();
            EventAlarmSearchResultVm = null;
            ShowProgressSpinner();
            eventAlarmQueryVm ??= _lastSelectedEventAlarmQueryVm;

            if (eventAlarmQueryVm.IsEvent)
            {
                await _auditLogger.Log("EventSearch", "Event_Search",
                    "Click",
                    string.Format("User search for event search query {0}",
                        eventAlarmQueryVm.QueryName));

                // For each event result that has ExtraData JSON, the owner is looked up by
                // substring: the first audit user whose UserName or UserId contains OwnerId
                // supplies the name. That name, the title and the description go into the tooltip.
                // Any exception stops the enrichment but keeps the results.
                var eventSearchRequest = eventAlarmQueryVm.GetEventSearchRequest();
                var eventSearchResultVms = await _eventAlarmService.PerformEventSearch(eventSearchRequest);
                if (eventSearchResultVms is { Length: > 0 })
                    try
                    {
                        if (_auditUsers != null && _auditUsers.Any())
                        {
                            foreach (var result in eventSearchResultVms)
                                if (!string.IsNullOrWhiteSpace(result.ExtraData))
                                {
                                    var extraData =
                                        System.Text.Json.JsonSerializer.Deserialize<EventSearchExtraData>(
                                            result.ExtraData);
                                    if (extraData != null)
                                    {
                                        extraData.OwnerName = _auditUsers.Where(v =>
                                                v.UserName.Contains(extraData.OwnerId) ||
                                                v.UserId.Contains(extraData.OwnerId)).Select(v => v.UserName)
                                            .FirstOrDefault();
                                        result.CustomTooltipData = "Creator:" + extraData.OwnerName +
                                                                   Environment.NewLine + "Title:" + extraData.Title +
                                                                   Environment.NewLine + "Details:" + extraData.Description;
                                    }
                                }
                        }
                    }
                    catch (Exception)
                    {
                    }

                // A null result set becomes an empty array. For an empty result the query is
                // remembered and a NoResultVm is attached whose try-again button reruns
                // SearchCommand.
                EventAlarmSearchResultVm = new EventAlarmSearchResultVm(eventSearchResultVms ?? Array.Empty<EventSearchResult>(), _eventAlarmService, eventSearchRequest,
                    _resourceService, _dialogService, _fileService, _eventAlarmExportService)
                {
                    ShowQueryCommand = ShowQueryCommand
                };
                if (eventSearchResultVms == null || eventSearchResultVms.Length == 0)
                {
                    _lastSelectedEventAlarmQueryVm = eventAlarmQueryVm;
                    EventAlarmSearchResultVm.NoResultVm = new NoResultVm
                    {
                        TryAgainCommand = SearchCommand
                    };
                }
            }
            else
            {
                await _auditLogger.Log("AlarmSearch", "Event_Search",
                    "Click",
                    string.Format("User search for alarm search query {0}",
                        eventAlarmQueryVm.QueryName));

                // Alarm results are wrapped together with the request and the query's EventModels;
                // no empty-result handling happens on this path.
                var req = eventAlarmQueryVm.GetAlarmSearchRequest();
                
                var eventAlarmSearchResultVm = await _eventAlarmService.PerformAlarmSearch(req);
                EventAlarmSearchResultVm = new EventAlarmSearchResultVm(eventAlarmSearchResultVm,req, _eventAlarmService, _dialogService, _searchProvider,
                    _resourceService, _alarmService, _fileService, _eventAlarmExportService, eventAlarmQueryVm.EventModels)
                {
                    ShowQueryCommand = ShowQueryCommand
                };
            }
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            //Task can be cancelled, just ignore it
        }
        finally
        {
            HideProgressSpinner();
        }
    }

    /// <summary>
    /// Disposes and drops the current results, which is also how Logout and ExecuteSearchCommand
    /// clear them.
    /// </summary>
    private void ExecuteShowQueryCommand()
    {
        EventAlarmSearchResultVm?.Dispose();
        EventAlarmSearchResultVm = null;
    }

    /// <summary>
    /// Flips each query in the category, matched ignoring case, rather than setting them all. For
    /// example, one checked and one unchecked become unchecked and checked. Afterwards the single
    /// checked query, if there is exactly one, becomes the selection.
    /// </summary>
    private void ExecuteToggleOptionsCommand(string queryCategory)
    {
        _eventAlarmQueryCollection?.Where(v => string.Equals(v.Category, queryCategory, StringComparison.OrdinalIgnoreCase))
            .ToList().ForEach(t => t.IsSelected = !t.IsSelected);
        var selectedVms = _eventAlarmQueryCollection?.Where(v => v.IsSelected).ToList();
        SelectedEventAlarmQueryVm = selectedVms?.Count == 1 ? selectedVms.First() : null;
    }

    /// <summary>
    /// Clicking the already selected query, or null when nothing is selected, only releases any
    /// pending navigation. Leaving a query with valid edits stores the target and opens the save
    /// prompt, deferring the switch. In any other case the switch happens at once and navigation
    /// continues.
    /// </summary>
    private void ExecuteToggleSelectedCommand(EventAlarmQueryVm eventAlarmQueryVm)
    {
        if (SelectedEventAlarmQueryVm != eventAlarmQueryVm)
        {
            //Save unchanged values on current selected model
            if (SelectedEventAlarmQueryVm != null)
            {
                _currentSelectedEventAlarmQueryVm = SelectedEventAlarmQueryVm;
                if (!SelectedEventAlarmQueryVm.CompareClone())
                {
                    if (SelectedEventAlarmQueryVm.Validate())
                    {
                        _eventAlarmQueryVm = eventAlarmQueryVm;
                        //show dialog
                        _dialogService?.ShowDialog(_saveDialogVm);
                        return;
                    }
                }
            }
        }
        else
        {
            HandleContinuation(true);

            return;
        }

        ResumeQuerySelection(eventAlarmQueryVm);
        HandleContinuation(true);
    }

    /// <summary>
    /// Clearing after the call keeps a later dialog answer from invoking the same navigation
    /// callback a second time.
    /// </summary>
    private void HandleContinuation(bool allowNavigation)
    {
        if (_continuationAction != null)
        {
            _continuationAction(allowNavigation);
            _continuationAction = null;
        }
    }

    /// <summary>
    /// Only the first call subscribes. Each published list is loaded on the UI dispatcher at Render
    /// priority, because LoadQueryVms replaces bound collections; later calls only log the current
    /// selection.
    /// </summary>
    private async Task Init()
    {
        if (!_isInitialized)
        {
            _isInitialized = true;
            _subscription = _eventAlarmService.QueryStream.Subscribe(v =>
            {
                Application.Current?.Dispatcher?.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                    new Action(() => { LoadQueryVms(v); }));
                HideProgressSpinner(1000);
            });
        }
        else
        {
            await LogQuerySelection();
        }
    }

    /// <summary>
    /// Every model gets a fresh view model wired to the shared commands. The first one, if any, is
    /// selected and checked, and the view is rebuilt over the full list without the current
    /// FilterText.
    /// </summary>
    private void LoadQueryVms(List<EventAlarmModel> data)
    {
        var queryVms = data
            .Select(v => new EventAlarmQueryVm(v, _dialogService, _localeService, _eventAlarmModelService,
                _searchProvider, _eventAlarmService, _resourceService)).ToList();

        queryVms.ForEach(v =>
        {
            v.RemoveCommand = DeleteEventAlarms;
            v.SaveCommand = SaveCommand;
            v.SearchCommand = SearchCommand;
            v.DoubleClickCommand = DoubleClickCommand;
        });

        _eventAlarmQueryCollection = new ObservableCollection<EventAlarmQueryVm>(queryVms);

        if (_eventAlarmQueryCollection.Count > 0)
        {
            SelectedEventAlarmQueryVm = _eventAlarmQueryCollection.First();
            SelectedEventAlarmQueryVm.IsSelected = true;
        }

        EventAlarmQueryCollection = CollectionViewSource.GetDefaultView(_eventAlarmQueryCollection);
    }

    /// <summary>
    /// Writes an audit entry for the current selection, under the event or alarm key according to
    /// IsEvent; nothing is logged without a selection.
    /// </summary>
    private async Task LogQuerySelection()
    {
        try
        {
            if (SelectedEventAlarmQueryVm != null)
            {
                if (SelectedEventAlarmQueryVm.IsEvent)
                    await _auditLogger.Log("EventSearch", "Event_Search",
                        "View",
                        string.Format("User selected existing event query {0}",
                            SelectedEventAlarmQueryVm.QueryName));
                else
                    await _auditLogger.Log("AlarmSearch", "Alarm_Search",
                        "View",
                        string.Format("User selected existing alarm query {0}",
                            SelectedEventAlarmQueryVm.QueryName));
            }
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            //Task can be cancelled, just ignore it
        }
    }

    /// <summary>
    /// Makes the given query the only checked one, undoes its unsaved edits, selects it and logs
    /// the selection; a null argument does nothing.
    /// </summary>
    private async void ResumeQuerySelection(EventAlarmQueryVm eventAlarmQueryVm)
    {
        try
        {
            if (eventAlarmQueryVm != null)
            {
                _eventAlarmQueryCollection?.ToList().ForEach(t => t.IsSelected = false);
                eventAlarmQueryVm.IsSelected = true;
                eventAlarmQueryVm.Restore();
                SelectedEventAlarmQueryVm = eventAlarmQueryVm;

                await LogQuerySelection();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A null Id marks a query that was never saved. The view is set to null while saving, and the
    /// finally block restores it if it is still null, for example after GetState returns null or a
    /// save is cancelled.
    /// </summary>
    private async Task SaveEventAlarmQuery(EventAlarmQueryVm eventAlarmQueryVm)
    {
        var newQuery = eventAlarmQueryVm.Id == null;
        try
        {
            ShowProgressSpinner();
            EventAlarmQueryCollection = null;
            var state = eventAlarmQueryVm.GetState(true);
            if (state == null) return;
            var eventAlarm = await _eventAlarmService.SaveEventAlarm(state);
            if (eventAlarm != null)
            {
                // A new query is wrapped from the first returned model, appended and made the
                // single checked selection.
                if (newQuery)
                {
                    var queryVm = new EventAlarmQueryVm(eventAlarm.FirstOrDefault(), _dialogService, _localeService,
                        _eventAlarmModelService, _searchProvider, _eventAlarmService, _resourceService)
                    {
                        RemoveCommand = DeleteEventAlarms,
                        SaveCommand = SaveCommand,
                        SearchCommand = SearchCommand,
                        DoubleClickCommand = DoubleClickCommand
                    };
                    _eventAlarmQueryCollection.Add(queryVm);
                    _eventAlarmQueryCollection.ToList().ForEach(v => v.IsSelected = false);
                    SelectedEventAlarmQueryVm = queryVm;
                    SelectedEventAlarmQueryVm.IsSelected = true;
                }

                EventAlarmQueryCollection = CollectionViewSource.GetDefaultView(_eventAlarmQueryCollection);

                // An edited query is found by Id, updated from the first returned model and given
                // a fresh clone. That makes CompareClone report no changes, so Save and Add are
                // re-evaluated.
                if (!newQuery)
                {
                    var editedQuery =
                        _eventAlarmQueryCollection.FirstOrDefault(v => v.Id == eventAlarmQueryVm.Id);
                    editedQuery.UpdateModel(eventAlarm.FirstOrDefault());
                    editedQuery.CloneAlarmQueryVm = editedQuery.Clone();
                    SaveCommand.RaiseCanExecuteChanged();
                    AddQueryCommand?.RaiseCanExecuteChanged();
                }
            }
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            //Task can be cancelled, just ignore it
        }
        finally
        {
            EventAlarmQueryCollection ??= CollectionViewSource.GetDefaultView(_eventAlarmQueryCollection);
            HideProgressSpinner();
        }
    }

    /// <summary>
    /// The pushed value is ignored; each flag is read from _authZService, and the command that
    /// depends on it is refreshed right after it is set.
    /// </summary>
    private void ValidateAuthZ(bool state)
    {
        IsLicensed = _authZService.LicAllowEventsSearch;
        IsVisible = _authZService.AllowEventQuery;

        AllowSaveQuery = _authZService.AllowSaveQuery;
        AddQueryCommand?.RaiseCanExecuteChanged();

        AllowEditAndDeleteEventQuery = _authZService.AllowEditAndDeleteEventQuery;
        DialogSaveCommand?.RaiseCanExecuteChanged();
        SaveCommand?.RaiseCanExecuteChanged();
        DeleteEventAlarms?.RaiseCanExecuteChanged();

        AllowQueryResultOnDoubleClick = _authZService.AllowQueryResultOnDoubleClick;
        DoubleClickCommand?.RaiseCanExecuteChanged();
    }
}
