/*
 * Drives the search-criteria panel: picking an event, choosing the resources it applies to, and
 * setting the optional bookmark, minimum-duration, extra-text and access-control filters.
 * Assigning EventCollection groups the events into a filtered tree. Choosing an event runs
 * LoadDataOnEventChange, and PopulateResourcesAsPerEvent then builds ResourceCollection from the
 * latest ResourceStream list according to the event's RelatedResources text. GetState packs the
 * current choices into an EventQueryModel, and LoadQueryModel sets them again from one by choosing
 * the event first and then applying the stored data. The _ignorePropChange and _changeInProgress
 * flags stop change handlers from re-entering while the code itself changes selections, and _isLpr
 * decides whether the LPR or the Vax access-control model is used.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

using Prism.Commands;
using Prism.Events;

using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Search.Helpers;
using Dravavik.Search.Services;

namespace Dravavik.Search.ViewModels;

public class SearchForCriteriaVm : LocaleVm
{
    private readonly IDialogService _dialogService;

    /// <summary>
    /// A "select all" entry placed first in every resource list. It is left out of selected counts
    /// and always passes the name filter, and toggling it selects or clears every entry.
    /// </summary>
    private readonly SelectableVm<ResourceVm> _dummyResource;
    private readonly EventAlarmModelService _eventAlarmModelService;
    private readonly ISystemLogger _logger;
    private DelegateCommand _advancedFilterCommand;
    private DialogVm _advancedSearchDialogVm;
    private BookmarkVm _bookmarkModel;
    /// <summary>
    /// Re-entrancy guard for the SelectedEvent setter. While it is set, any assignment to
    /// SelectedEvent is ignored.
    /// </summary>
    private bool _changeInProgress;
    private DelegateCommand _clearCommand;
    private DelegateCommand _clearEventFilterCommand;
    /// <summary>
    /// The cloned access-control models are snapshots taken on assignment, on OK and after loading
    /// a query. ExecuteVaxCancelCommand restores the live model from them.
    /// </summary>
    private AccessControlVm _clonedLprAccessControlVm;
    private AccessControlVm _clonedVaxAccessControlVm;
    private readonly CompositeDisposable _disposables = new();

    private ICollectionViewVisitor<SelectableVm<ResourceVm>> _collectionViewVisitor;
    private ObservableCollection<EventVm> _eventCollection;
    private ICollectionView _eventCollectionView;
    private string _eventFilterText;

    /// <summary>
    /// Top-level grouped items built from EventCollection. They back EventCollectionView and are
    /// searched to find the group of a selected event.
    /// </summary>
    private List<IEventItem> _groupList = [];
    private string _extraText;
    private string _filterText;
    /// <summary>
    /// While true, Rvm_PropertyChanged ignores IsSelected changes, so bulk selection changes made
    /// by code do not recompute the select-all entry or SelectedText for every item.
    /// </summary>
    private bool _ignorePropChange;
    /// <summary>
    /// Set only in PopulateResourcesAsPerEvent, for the LPR sensor case. It picks the LPR or Vax
    /// model for GetAccessControlVm, GetState, the cancel snapshot and the dialog header.
    /// </summary>
    private bool _isLpr;
    private bool _isResourceSelected;
    private LPRAccessControlVm _lprAccessControlVm;
    private int _minSecs;
    private List<SelectableVm<ResourceVm>> _resourceCollection = [];
    private ICollectionView _resourceCollectionView;
    private bool _resourceDropdownEnabled;
    /// <summary>
    /// Latest resource list from ResourceStream, each resource wrapped as selectable.
    /// PopulateResourcesAsPerEvent filters it by resource type.
    /// </summary>
    private List<SelectableVm<ResourceVm>> _resources;
    private string _selectedDays;
    private IEventItem _selectedEvent;
    private string _selectedEventName;
    private string _selectedText;
    private bool _showAdvancedFilter;
    private bool _showExtraData;
    private bool _showMinTime;
    private VaxAccessControlVm _vaxAccessControlVm;
    private List<VaxPartnerUser> _vaxPartnerUsers;
    private IDisposable _vaxPartnerUsersDisposables;
    /// <summary>
    /// The query last passed to LoadQueryModel. Its ResourceIds are applied again each time the
    /// resource list is rebuilt.
    /// </summary>
    private EventQueryModel _eventQueryModel;

    public SearchForCriteriaVm(
        ILocaleService localeService,
        IDialogService dialogService,
        EventAlarmModelService eventAlarmModelService,
        IResourceService resourceService)
    {
        _localeService = localeService;
        _eventAlarmModelService = eventAlarmModelService;
        _dialogService = dialogService;
        _logger = _loggerFactory.GetSystemLogger(Common.Modules.SearchModule);
        _dummyResource = new SelectableVm<ResourceVm>(new ResourceVm
        {
            ResourceModel = new ResourceModel
            {
                Name = ResourceKeys.Name
            }
        });

        // The select-all entry is subscribed once here for the life of the object.
        // PopulateResourcesAsPerEvent skips it when it unsubscribes the old entries.
        _dummyResource.PropertyChanged += Rvm_PropertyChanged;
        // The spinner stays visible until the first resource list arrives in the subscription
        // below.
        ShowProgressSpinner();

        // Each emission replaces _resources with freshly wrapped items. If the selected event
        // already names related resources, the resource list is rebuilt so it reflects the new
        // data.
        _disposables.Add(_eventAlarmModelService.ResourceStream.Select(v =>
                v.Select(k =>
                    new SelectableVm<ResourceVm>(k)).ToList())
            .Subscribe(v =>
            {
                _resources = v;
                if (!string.IsNullOrWhiteSpace(SelectedEvent?.Item?.RelatedResources))
                {
                    PopulateResourcesAsPerEvent();
                }
                HideProgressSpinner();
            }));

        // Partner users are cached so they can be handed to a VaxAccessControlVm when one is
        // assigned. This subscription is kept outside _disposables and released separately in
        // Dispose.
        _vaxPartnerUsersDisposables = resourceService.VaxPartnerUsersStream.Subscribe(p => { _vaxPartnerUsers = p; });
    }

    public event System.Action ValidationChanged;

    /// <summary>
    /// Resolves through _isLpr. PopulateResourcesAsPerEvent raises a change for this property after
    /// it creates the matching model.
    /// </summary>
    public AccessControlVm AccessControlVm => GetAccessControlVm();

    public DelegateCommand AdvancedFiltersCommand => _advancedFilterCommand ??= new DelegateCommand(ExecuteAdvancedFiltersCommand);

    public List<AuditUser> AuditUsers { get; set; }

    public BookmarkVm BookmarkModel
    {
        get => _bookmarkModel;
        set => SetProperty(ref _bookmarkModel, value);
    }

    public DelegateCommand ClearEventFilterTextCommand => _clearEventFilterCommand ??= new DelegateCommand(() => EventFilterText = string.Empty);
    public DelegateCommand ClearFilterTextCommand => _clearCommand ??= new DelegateCommand(() => FilterText = string.Empty);
    public ObservableCollection<EventVm> EventCollection
    {
        get => _eventCollection;
        set
        {
            // A null value becomes an empty collection, and events whose item ID is 80 are
            // dropped. For example, IDs 12, 80 and 95 are stored as 12 and 95.
            SetProperty(ref _eventCollection, FilterValidEvents(value ?? []));
            // Top-level groups start at depth 0, and each group is expected to set the depths
            // below it.
            _groupList = Group(_eventCollection.ToList());
            _groupList.ForEach(v =>
            {
                if (v is EventGroupVm model)
                {
                    model.UpdateDepth(0);
                }
            });
            // The view is built over the grouped list, not the flat collection. The same filter is
            // set at the top level and inside each group, and each group's SelectionChanged is
            // routed into SelectedEvent.
            EventCollectionView = CollectionViewSource.GetDefaultView(_groupList);
            EventCollectionView.Filter = DoEventFilter;
            _groupList.ForEach(m =>
            {
                if (m is EventGroupVm model)
                {
                    model.Collection.Filter = DoEventFilter;
                    model.SelectionChanged += GroupVM_SelectionChanged;
                }
            });
        }
    }
    public ICollectionView EventCollectionView
    {
        get => _eventCollectionView;
        set => SetProperty(ref _eventCollectionView, value);
    }

    public string EventFilterText
    {
        get => _eventFilterText;
        // Refreshing re-runs DoEventFilter, which in turn refreshes each group's children.
        set => SetProperty(ref _eventFilterText, value, () => EventCollectionView.Refresh());
    }

    public string ExtraText
    {
        get => _extraText;
        set => SetProperty(ref _extraText, value);
    }

    public string FilterText
    {
        get => _filterText;
        // A new filter text re-marks the resource view so that IsValid is applied with the new
        // text.
        set => SetProperty(ref _filterText, value, MarkAndApply);
    }

    public bool IsResourceSelected
    {
        get => _isResourceSelected;
        set => SetProperty(ref _isResourceSelected, value);
    }

    public LPRAccessControlVm LPRAccessControlVm
    {
        get => _lprAccessControlVm;
        set
        {
            // Each newly assigned model gets fresh Save and Cancel commands. Save is enabled only
            // while the current access-control model validates, and a clone is taken as the cancel
            // snapshot.
            SetProperty(ref _lprAccessControlVm, value);

            if (_lprAccessControlVm != null)
            {
                _lprAccessControlVm.SaveCommand = new DelegateCommand(ExecuteVaxOkCommand, () => GetAccessControlVm()?.ValidateEvent() ?? false);
                _lprAccessControlVm.CancelCommand = new DelegateCommand(ExecuteVaxCancelCommand);
                _clonedLprAccessControlVm = _lprAccessControlVm.Clone();
            }
        }
    }
    public int MinSecs
    {
        get => _minSecs;
        set
        {
            // Negative values are dropped without a notification, and the previous value stays.
            if (value >= 0)
            {
                SetProperty(ref _minSecs, value);
                NotifyValidationChanged();
            }
        }
    }

    public List<SelectableVm<ResourceVm>> ResourceCollection
    {
        get => _resourceCollection;
        // The view is rebuilt asynchronously on the UI dispatcher. The old visitor is disposed, a
        // new one filtered by IsValid replaces it, and the marks are applied again; when there is
        // no current Application, nothing is rebuilt.
        set => SetProperty(ref _resourceCollection, value, () =>
        {
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                _collectionViewVisitor?.Dispose();
                _collectionViewVisitor = new CollectionViewVisitor<SelectableVm<ResourceVm>>(_resourceCollection, IsValid);
                ResourceCollectionView = _collectionViewVisitor.CollectionView;
                MarkAndApply();
            });
        });
    }
    public ICollectionView ResourceCollectionView
    {
        get => _resourceCollectionView;
        set => SetProperty(ref _resourceCollectionView, value);
    }
    public bool ResourceDropdownEnabled
    {
        get => _resourceDropdownEnabled;
        set => SetProperty(ref _resourceDropdownEnabled, value);
    }
    public string SelectedDays
    {
        // When nothing is stored, the getter returns the localized placeholder, and SelectedText
        // below follows the same pattern.
        get => _selectedDays ?? _localeService.GetLocaleString(ResourceKeys.SelectDays);
        set
        {
            SetProperty(ref _selectedDays, value);
            NotifyValidationChanged();
        }
    }

    public IEventItem SelectedEvent
    {
        get => _selectedEvent;
        set
        {
            if (_changeInProgress)
            {
                return;
            }

            // When no top-level item contains the value, the stored selection is kept and a
            // notification is raised, so bound controls read back the previous event.
            var selectedGroupItem = _groupList.FirstOrDefault(v => v.Contains(value));

            if (selectedGroupItem == null)
            {
                RaisePropertyChanged();
                NotifyValidationChanged();
                return;
            }

            // The guard covers marking the group and calling LoadState on every event, because
            // those calls can feed back into this setter through SelectionChanged. It is cleared
            // before LoadDataOnEventChange so the later steps run normally.
            _changeInProgress = true;
            selectedGroupItem.IsSelected = true;
            SetProperty(ref _selectedEvent, value);
            EventCollection.ToList().ForEach(m => m.LoadState(value));
            _changeInProgress = false;
            LoadDataOnEventChange();
            SelectedEventName = _selectedEvent.EventDescription;
            NotifyValidationChanged();
            _selectedEvent?.NotifyPropertyChanged();
        }
    }
    public string SelectedEventName
    {
        get => _selectedEventName;
        set => SetProperty(ref _selectedEventName, value);
    }
    public string SelectedText
    {
        get => _selectedText ?? _localeService.GetLocaleString(ResourceKeys.SelectResources);
        set
        {
            SetProperty(ref _selectedText, value);
            NotifyValidationChanged();
            // A resource counts as chosen only when the text is set and differs from the localized
            // placeholder.
            IsResourceSelected = _selectedText != null && _selectedText != _localeService.GetLocaleString(ResourceKeys.SelectResources);
        }
    }
    public bool ShowAdvancedFilter
    {
        get => _showAdvancedFilter;

        set => SetProperty(ref _showAdvancedFilter, value);
    }
    public bool ShowExtraData
    {
        get => _showExtraData;
        set => SetProperty(ref _showExtraData, value);
    }

    public bool ShowMinTime
    {
        get => _showMinTime;
        set => SetProperty(ref _showMinTime, value);
    }

    public VaxAccessControlVm VaxAccessControlVm
    {
        get => _vaxAccessControlVm;
        set
        {
            SetProperty(ref _vaxAccessControlVm, value);

            if (_vaxAccessControlVm != null)
            {
                _vaxAccessControlVm.SaveCommand = new DelegateCommand(ExecuteVaxOkCommand, () => GetAccessControlVm()?.ValidateEvent() ?? false);
                _vaxAccessControlVm.CancelCommand = new DelegateCommand(ExecuteVaxCancelCommand);
                // The partner users cached at assignment time are passed in, and later stream
                // emissions are not pushed to this model.
                _vaxAccessControlVm.VaxPartnerUsers = _vaxPartnerUsers;
                _clonedVaxAccessControlVm = _vaxAccessControlVm.Clone();
            }
        }
    }

    public SearchForCriteriaVm Clone()
    {
        // MemberwiseClone shares most references with the source, such as the event collection,
        // the disposables and the services. The visitor is detached, and the bookmark, the
        // resources and the access-control models are copied; assigning them through their setters
        // wires new commands and snapshots to the clone.
        var value = (SearchForCriteriaVm)MemberwiseClone();
        value._collectionViewVisitor = null;
        value.BookmarkModel = BookmarkModel?.Clone();
        value.ResourceCollection = [];
        for (var i = 0; i < ResourceCollection.Count; i++)
        {
            value.ResourceCollection.Add(ResourceCollection[i].Clone());
        }
        value.VaxAccessControlVm = (VaxAccessControlVm)VaxAccessControlVm?.Clone();
        value.LPRAccessControlVm = (LPRAccessControlVm)LPRAccessControlVm?.Clone();

        return value;
    }

    public override void Dispose()
    {
        // Base cleanup comes first. The bookmark handler is removed before the bookmark is
        // disposed, and then the subscriptions, the access-control models, the wrapped stream
        // resources and the visitor are released.
        base.Dispose();
        UnsubscribeBookmarkValidation();
        BookmarkModel?.Dispose();
        _disposables?.Dispose();
        VaxAccessControlVm?.Dispose();
        LPRAccessControlVm?.Dispose();

        _vaxPartnerUsersDisposables?.Dispose();
        _vaxPartnerUsersDisposables = null;
        _resources?.ForEach(v => { v.Dispose(); });
        _resources?.Clear();
        _collectionViewVisitor?.Dispose();
    }

    public DialogVm GetAdvancedSearchDialogVm()
    {
        // Created on first use and reused afterwards. ExecuteAdvancedFiltersCommand replaces
        // Content and Header each time it opens the dialog.
        return _advancedSearchDialogVm ??= new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 747,
            Height = 639,
            ShowHeader = true,
            Header = Common.UI.Constants.ResourceKeys.ConfigureAccess,
            CancelCommand = new DelegateCommand(ExecuteVaxCancelCommand)
        };
    }

    public EventQueryModel GetState()
    {
        // Event fields come from SelectedEvent.GetItem(), and the select-all entry is left out of
        // ResourceIds. MinSecs 0 becomes an empty string and 30 becomes "30", and without a
        // bookmark the state of a new BookmarkVm is used.
        var eventQueryModel = new EventQueryModel();

        if (SelectedEvent != null)
        {
            eventQueryModel.EventId = SelectedEvent.GetItem().ID.ToString();
            eventQueryModel.EventCode = SelectedEvent.GetItem().EventCode.ToString();
            eventQueryModel.EventName = SelectedEvent.GetItem().EventName;
        }

        eventQueryModel.ResourceIds = ResourceCollection.Where(v => v != _dummyResource && v.IsSelected).Select(v => v.Item.ResourceModel.Id.ToString()).ToArray();

        eventQueryModel.AdditionalSerachCriteria = new AdditionalSearchCriteria
        {
            MinTime = MinSecs == 0 ? string.Empty : MinSecs.ToString(),
            ExtraData = ExtraText ?? string.Empty,
            BookmarkData = BookmarkModel == null ? new BookmarkVm().GetState() : BookmarkModel.GetState()
        };

        // The advanced filter is written only for event types that show it, taken from the LPR or
        // Vax model according to _isLpr.
        if (ShowAdvancedFilter)
        {
            eventQueryModel.AdditionalSerachCriteria.AdvancedFilter = _isLpr ? LPRAccessControlVm?.GetEventState() : VaxAccessControlVm?.GetEventState();
        }

        return eventQueryModel;
    }

    public void LoadQueryModel(EventQueryModel eventQueryModel)
    {
        // The query must be stored before SelectedEvent is set, because the event change
        // repopulates resources and applies _eventQueryModel.ResourceIds during that step.
        _eventQueryModel = eventQueryModel;

        // Events are matched by comparing the query's EventCode with each item's EventCode as a
        // string. When none matches, the setter keeps the current event and LoadQueryData applies
        // the data to it.
        SelectedEvent = EventCollection.FirstOrDefault(v => string.Equals(_eventQueryModel.EventCode, v.Item.EventCode.ToString()));

        LoadQueryData();
    }

    public void Restore(SearchForCriteriaVm searchForCriteriaVm)
    {
        // Backing fields are written directly so the setters' side effects do not run, such as
        // validation events and the IsResourceSelected update. The properties are then announced
        // by name.
        _selectedText = searchForCriteriaVm.SelectedText;
        _selectedEvent = searchForCriteriaVm.SelectedEvent;
        _selectedEventName = searchForCriteriaVm.SelectedEventName;
        _selectedDays = searchForCriteriaVm.SelectedDays;
        _bookmarkModel?.Restore(searchForCriteriaVm.BookmarkModel);
        RaisePropertyChanged(nameof(SelectedText));
        RaisePropertyChanged(nameof(SelectedEvent));
        RaisePropertyChanged(nameof(SelectedDays));
        RaisePropertyChanged(nameof(SelectedEventName));

        // Selections are copied by position, and only when both lists have the same length.
        // Copying an IsSelected value can fire Rvm_PropertyChanged on subscribed entries, which
        // recomputes the select-all entry and SelectedText.
        if (ResourceCollection?.Count == searchForCriteriaVm.ResourceCollection?.Count && searchForCriteriaVm.ResourceCollection != null && ResourceCollection != null)
        {
            for (var i = 0; i < searchForCriteriaVm.ResourceCollection.Count; i++)
            {
                ResourceCollection[i].IsSelected = searchForCriteriaVm.ResourceCollection[i].IsSelected;
            }
        }

        VaxAccessControlVm?.Restore(searchForCriteriaVm.VaxAccessControlVm);
        LPRAccessControlVm?.Restore(searchForCriteriaVm.LPRAccessControlVm);
    }


    public void UnsubscribeBookmarkValidation()
    {
        if (BookmarkModel != null)
        {
            BookmarkModel.PropertyChanged -= BookmarkModel_PropertyChanged;
        }
    }

    public bool Validate()
    {
        // Valid when the resource text differs from the localized placeholder and an event is
        // chosen.
        return SelectedText != _localeService.GetLocaleString(ResourceKeys.SelectResources) && SelectedEvent != null;
    }

    internal bool IsEqualAdditionalCriteria(SearchForCriteriaVm searchCriteriaClone)
    {
        // With no current access-control model, the criteria count as equal.
        return GetAccessControlVm()?.Equals(searchCriteriaClone.GetAccessControlVm()) ?? true;
    }

    private void BookmarkModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Reacts only to a bookmark property named "SelectedText", because nameof resolves to this
        // class's property of the same name.
        if (e.PropertyName == nameof(SelectedText))
        {
            NotifyValidationChanged();
        }
    }

    private bool DoEventFilter(object obj)
    {
        // A group stays visible when its own filtered children are not empty after a refresh.
        if (obj is EventGroupVm model)
        {
            model.Collection.Refresh();
            return !model.Collection.IsEmpty;
        }

        if (obj is EventVm eventVm)
        {
            // Events match on a trimmed, case-insensitive substring of EventDisplayText. For
            // example, " door " matches "Door Forced", and an empty filter lets everything
            // through.
            var filterText = EventFilterText?.Trim();
            if (!string.IsNullOrWhiteSpace(filterText))
            {
                return eventVm.EventDisplayText.Contains(filterText, StringComparison.OrdinalIgnoreCase);
            }
        }

        return true;
    }

    private void ExecuteAdvancedFiltersCommand()
    {
        var advancedSearchDialogVm = GetAdvancedSearchDialogVm();
        // The dialog shows whichever access-control model _isLpr selects, with the matching
        // header.
        advancedSearchDialogVm.Content = GetAccessControlVm();
        advancedSearchDialogVm.Header = _isLpr ? Common.UI.Constants.ResourceKeys.ConfigureLPR : Common.UI.Constants.ResourceKeys.ConfigureAccess;
        _dialogService.ShowDialog(advancedSearchDialogVm);
    }

    private void ExecuteVaxCancelCommand()
    {
        // The live model is rolled back to the snapshot from the last OK, assignment or query load
        // before the dialog closes.
        GetAccessControlVm().Restore(GetClonedAccessControlVm());
        _dialogService.HideDialog(_advancedSearchDialogVm);
    }

    private void ExecuteVaxOkCommand()
    {
        // Updating the snapshot here means a later Cancel reverts only to this point.
        if (_isLpr)
        {
            _clonedLprAccessControlVm = LPRAccessControlVm?.Clone();
        }
        else
        {
            _clonedVaxAccessControlVm = VaxAccessControlVm?.Clone();
        }
        _dialogService.HideDialog(_advancedSearchDialogVm);
        NotifyValidationChanged();
    }

    private ObservableCollection<EventVm> FilterValidEvents(ObservableCollection<EventVm> events)
    {
        // Do not display the following events in the search menu
        var excludedList = new List<int> { 80 };

        return new ObservableCollection<EventVm>(events.Where(m => !excludedList.Contains(m.Item.ID)));
    }

    private AccessControlVm GetAccessControlVm()
    {
        return _isLpr ? LPRAccessControlVm : VaxAccessControlVm;
    }

    private AccessControlVm GetClonedAccessControlVm()
    {
        return _isLpr ? _clonedLprAccessControlVm : _clonedVaxAccessControlVm;
    }

    private List<IEventItem> Group(List<EventVm> events)
    {
        return new EventItemVisitor<EventVm, EventGroupVm>().Group(events);
    }

    private void GroupVM_SelectionChanged(EventVm obj)
    {
        SelectedEvent = obj;
    }

    /// <summary>
    /// With no filter text every entry passes, and the select-all entry passes for any text. Other
    /// entries need a case-insensitive match on the trimmed text.
    /// </summary>
    private bool IsValid(SelectableVm<ResourceVm> vm)
    {
        return string.IsNullOrWhiteSpace(FilterText) ||
               vm == _dummyResource ||
               vm.Item.ResourceModel.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private void LoadDataOnEventChange()
    {
        try
        {
            // Both flags are reset first, and PopulateResourcesAsPerEvent turns them back on for
            // event types that use them.
            ShowExtraData = false;
            ShowAdvancedFilter = false;
            if (SelectedEvent != null)
            {
                // A bookmark model built from AuditUsers exists only when the event's bookmark
                // flag is true, and otherwise it is null.
                BookmarkModel = SelectedEvent.GetItem().IsBookmarkRealtedSettingsApplicable == true
                    ? new BookmarkVm(AuditUsers.Select(v => new SelectableVm<AuditUser>(v)).ToList(),
                        _localeService)
                    : null;

                ShowMinTime = SelectedEvent.GetItem().IsMinimalDurationSettingsApplicable == true;
                MinSecs = 0;
                PopulateResourcesAsPerEvent();
            }
            else
            {
                BookmarkModel = null;
                ShowMinTime = false;
            }

            // Only the bookmark created here gets the validation handler, and
            // UnsubscribeBookmarkValidation removes it.
            if (BookmarkModel != null)
            {
                BookmarkModel.PropertyChanged += BookmarkModel_PropertyChanged;
            }
        }
        catch (Exception e)
        {
            // Any failure while loading is logged as a stack trace and not rethrown.
            _logger.Error(e.StackTrace);
        }
    }

    private void LoadQueryData()
    {
        BookmarkModel?.LoadQueryModel(_eventQueryModel?.AdditionalSerachCriteria?.BookmarkData);
        // An empty MinTime gives 0, and non-numeric text makes int.Parse throw a FormatException.
        MinSecs = string.IsNullOrWhiteSpace(_eventQueryModel?.AdditionalSerachCriteria?.MinTime) ? 0 : int.Parse(_eventQueryModel.AdditionalSerachCriteria.MinTime);
        _ignorePropChange = true;
        ResourceCollection.ForEach(v => { v.IsSelected = _eventQueryModel.ResourceIds.Contains(v.Item.ResourceModel.Id.ToString()); });
        var selectedResources = ResourceCollection.Where(v => v != _dummyResource && v.IsSelected).ToList();
        // No selection shows the placeholder. One selection, or a first name containing the
        // DatabaseStatus key, shows that name; otherwise the text is a count, so three cameras
        // give "3 " plus the localized "Selected" text.
        SelectedText = selectedResources.Count == 0 ? _localeService.GetLocaleString(ResourceKeys.SelectResources) : selectedResources.Count == 1 || selectedResources[0].Item.ResourceModel.Name.Contains(ResourceKeys.DatabaseStatus) ? selectedResources[0].Item.ResourceModel.Name : $"{selectedResources.Count} {_localeService.GetLocaleString(ResourceKeys.Selected)}";
        _ignorePropChange = false;

        // ShowAdvancedFilter was set during resource population for this event. The filter is
        // loaded only when the query carries conditions, and a fresh cancel snapshot is taken
        // afterwards.
        if (ShowAdvancedFilter)
        {
            if (_eventQueryModel?.AdditionalSerachCriteria?.AdvancedFilter?.Conditions != null)
            {
                if (_isLpr)
                {
                    LPRAccessControlVm.LoadState(_eventQueryModel?.AdditionalSerachCriteria);
                    _clonedLprAccessControlVm = LPRAccessControlVm.Clone();
                }
                else
                {
                    VaxAccessControlVm.LoadState(_eventQueryModel?.AdditionalSerachCriteria);
                    _clonedVaxAccessControlVm = VaxAccessControlVm.Clone();
                }
            }
        }
    }

    /// <summary>
    /// Runs without being awaited. It does nothing until a visitor exists and swallows any
    /// exception from marking.
    /// </summary>
    private async void MarkAndApply()
    {
        try
        {
            if (_collectionViewVisitor is not null)
                await _collectionViewVisitor.MarkAndApply();
        }
        catch (Exception)
        {
            // Ignore
        }
    }

    private void NotifyValidationChanged()
    {
        ValidationChanged?.Invoke();
    }

    private void PopulateResourcesAsPerEvent()
    {
        // Old entries lose their handler and are cleared under the guard, so the clearing does not
        // recompute SelectedText.
        _ignorePropChange = true;
        ResourceCollection.ForEach(v =>
        {
            if (v != _dummyResource)
            {
                v.PropertyChanged -= Rvm_PropertyChanged;
            }
            v.IsSelected = false;
        });
        _ignorePropChange = false;

        // Each rebuilt list starts with the select-all entry. The dropdown, the advanced filter
        // and _isLpr are reset before the event type decides them again.
        var resources = new List<SelectableVm<ResourceVm>> { _dummyResource };
        ResourceDropdownEnabled = true;
        ShowAdvancedFilter = false;
        _isLpr = false;

        // The trimmed RelatedResources text selects the case. Text that matches no case gives a
        // list holding only the select-all entry.
        var resourceType = SelectedEvent.GetItem().RelatedResources.Trim();

        List<SelectableVm<ResourceVm>> resourceCollection;

        switch (resourceType)
        {
            case "NVRs":
                resourceCollection = _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.NVR).ToList();

                break;
            case "Audio Channels":
                resourceCollection = _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.AudioChannel).ToList();
                break;
            case "Video Channels":
            case "Cameras":
                // For the event code compared here, cameras come from CmsResourceList as new
                // wrappers. Otherwise camera and encoder entries are taken from _resources.
                resourceCollection = SelectedEvent.GetItem().EventCode == 4169 ?
                    _eventAlarmModelService.CmsResourceList.Where(r => r.ResourceType == ResourceType.Camera).Select(v => new SelectableVm<ResourceVm>(new ResourceVm { ResourceModel = v })).ToList() :
                    _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.Camera || r.Item.ResourceModel.ResourceType == ResourceType.Encoder).ToList();
                break;
            case "Digital Inputs":
                resourceCollection = _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.DigitalInput).ToList();
                break;
            case "Relays":
                resourceCollection = _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.Relay).ToList();
                break;
            case "Vax Doors":
                // Door events create the Vax model once and keep it for later door events.
                ShowAdvancedFilter = true;
                VaxAccessControlVm ??= new VaxAccessControlVm(_localeService);
                RaisePropertyChanged(nameof(AccessControlVm));
                resourceCollection = _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.Door).ToList();
                break;
            case "LPR Video Sensors":
                ShowAdvancedFilter = true;
                _isLpr = true;
                LPRAccessControlVm ??= new LPRAccessControlVm(_localeService);
                RaisePropertyChanged(nameof(AccessControlVm));
                resourceCollection = _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.LPRSensorResource).ToList();
                break;
            case "Open Alarms":
                // The reference-data cases build entries from IDs returned by the service and
                // disable the dropdown.
                resourceCollection = _eventAlarmModelService.GetEventReferenceDataModel("Open Alarms").Select(v => new SelectableVm<ResourceVm>(new ResourceVm
                {
                    ResourceModel = new ResourceModel { Name = SelectedEvent.EventDescription, Id = v }
                })).ToList();
                ResourceDropdownEnabled = false;
                break;
            case "Operational Databases":
                resourceCollection = _eventAlarmModelService.GetEventReferenceDataModel("Operational Databases").Select(v => new SelectableVm<ResourceVm>(new ResourceVm
                {
                    ResourceModel = new ResourceModel { Name = ResourceKeys.DatabaseStatus, Id = v }
                })).ToList();
                ResourceDropdownEnabled = false;
                break;
            case "Upp Date Expiration":
                resourceCollection = _eventAlarmModelService.GetEventReferenceDataModel("Upp Date Expiration").Select(v => new SelectableVm<ResourceVm>(new ResourceVm
                {
                    ResourceModel = new ResourceModel { Name = SelectedEvent.EventDescription, Id = v }
                })).ToList();
                ResourceDropdownEnabled = false;
                break;

            case "Event Listeners":
                // Listener events also show the extra-data text box. Entry IDs are parsed with
                // Guid.Parse, which throws when an ID is not a valid GUID.
                ShowExtraData = true;
                resourceCollection = _eventAlarmModelService.ExternalEventList.Select(v => new SelectableVm<ResourceVm>(new ResourceVm
                {
                    ResourceModel = new ResourceModel { Name = v.Name, Id = Guid.Parse(v.Id) }
                })).ToList();
                break;
            case "Partner Details":
                resourceCollection = _eventAlarmModelService.ExternalPartnerEventList.Select(v => new SelectableVm<ResourceVm>(new ResourceVm
                {
                    ResourceModel = new ResourceModel { Name = v.Name, Id = Guid.Parse(v.Id) }
                })).ToList();
                break;
            default:
                resourceCollection = [];
                break;
        }

        // Only the new entries are subscribed. Assigning ResourceCollection schedules the view
        // rebuild on the dispatcher.
        resourceCollection.ForEach(v => { v.PropertyChanged += Rvm_PropertyChanged; });
        resources.AddRange(resourceCollection);
        ResourceCollection = resources;
        _ignorePropChange = true;

        // The stored query IDs are applied to every entry, including the select-all entry, and
        // here the text shows the first selected name, never a count.
        if (_eventQueryModel?.ResourceIds != null)
        {
            ResourceCollection.ForEach(v => { v.IsSelected = _eventQueryModel.ResourceIds.Contains(v.Item.ResourceModel.Id.ToString()); });
        }
        var selectedResources = ResourceCollection.Where(v => v != _dummyResource && v.IsSelected).ToList();
        SelectedText = selectedResources.Count == 0 ? _localeService.GetLocaleString(ResourceKeys.SelectResources) : selectedResources[0].Item.ResourceModel.Name;
        _ignorePropChange = false;
    }

    private void Rvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Acts only on IsSelected changes that arrive while the guard is clear, and sets the guard
        // itself while it changes other entries.
        if (!_ignorePropChange && e.PropertyName == nameof(SelectableVm<ResourceVm>.IsSelected))
        {
            var rvm = sender as SelectableVm<ResourceVm>;
            _ignorePropChange = true;
            if (rvm == _dummyResource)
            {
                // Toggling the select-all entry copies its state to every entry, itself included.
                ResourceCollection.ForEach(v =>
                {
                    // ReSharper disable once PossibleNullReferenceException
                    v.IsSelected = rvm.IsSelected;
                });
            }
            else
            {
                // The select-all entry is marked only when every other entry is selected. With
                // three entries, selecting two leaves it clear, and selecting the third marks it.
                _dummyResource.IsSelected = !ResourceCollection.Any(v => v != _dummyResource && !v.IsSelected);
            }

            var selectedResources = ResourceCollection.Where(v => v != _dummyResource && v.IsSelected).ToList();
            // Zero selections show the placeholder and one shows its name. Two or more show the
            // count, for example "2 " plus the localized "Selected" text.
            SelectedText = selectedResources.Count == 0 ? _localeService.GetLocaleString(ResourceKeys.SelectResources) : selectedResources.Count == 1 ? selectedResources[0].Item.ResourceModel.Name : $"{selectedResources.Count} {_localeService.GetLocaleString(ResourceKeys.Selected)}";
            _ignorePropChange = false;
        }
    }
}
