/*
 * Runs a search panel that offers a filterable list of resources and a time-frame picker backed by
 * a custom date-range dialog. Resource models arrive on an observable stream. Each emission is
 * mapped to cached view models through the factory, special group categories are dropped unless
 * playback channels are enabled in user settings, and the result is wrapped in a
 * CollectionViewVisitor whose view is exposed as ResourceCollection, with IsValid as its
 * predicate. A preset time frame sets To to now and From by a day count. A custom pick opens the
 * dialog over the shared DateRangeQueryVm. OK copies the dialog's range back, and Cancel restores
 * the range that was in force before. SearchCommand is assigned from outside and is used without a
 * null check, so it must be set before SelectedText, SelectedItem or Reset are used.
 */
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Extensions;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Dravavik.Common.Helpers;

namespace Dravavik.Search.ViewModels
{
    public class SearchControlVm : ModuleVmBase
    {
        private readonly DialogVm _dialogVm;
        private readonly DateRangeQueryVm _dateRangeQueryVm = new DateRangeQueryVm();
        private EnumDateRangeKey _eumDateRangeKey = EnumDateRangeKey.CustomRange;
        private readonly IObservable<List<ResourceModel>> _resourceService;
        private ICollectionViewVisitor<ResourceVm> _collectionViewVisitor;
        /// <summary>
        /// Custom ranges are shown as "from , to". The culture handler in the constructor detects a
        /// custom range by looking for the " , " separator.
        /// </summary>
        private const string SelectedTextFormat = "{0} , {1}";
        private readonly IUserSettingsService _userSettingsService;
        private List<ResourceVm> _resourceVm;
        private readonly IResourceVmFactory _resourceVmFactory;
        private bool _isFilterTextClear;

        /// <summary>
        /// Range saved just before a preset is picked, so Cancel can put it back when the earlier
        /// choice was a custom range.
        /// </summary>
        private DateTime _previousFromValue;
        private DateTime _previousToValue;

        private DateTime _from;
        private DateTime _to;

        private ObservableCollection<ResourceVm> _resourceCollection;
        private ICollectionView _resourceCollectionView;

        private string _filterText;

        private ResourceVm _selectedItem;

        private DelegateCommand _showRangeDialog, _cancelCommand, _okCommand, _clearFilterTextCommand;

        private ObservableCollection<TimeFrameRangeItem> _timeFrameRangeList;
        private ICollectionView _timeFrameCollectionView;
        private bool _isDateRangeSelected;
        private string _selectedText;
        /// <summary>
        /// Key that was in force when the custom range dialog was opened. Cancel uses it to decide
        /// between restoring the saved values and recomputing a preset.
        /// </summary>
        private EnumDateRangeKey _prevEumDateRangeKey;
        private DelegateCommand<TimeFrameRangeItem> _selectRangeCommand;

        public SearchControlVm(IObservable<List<ResourceModel>> resourceService,
            IDialogService dialogService,
            IUserSettingsService userSettingsService,
            IResourceVmFactory resourceVmFactory)
        {
            // Built once and reused for every showing. Its content is the same DateRangeQueryVm
            // that the From and To setters write into.
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 747,
                Height = 639,
                Content = _dateRangeQueryVm,
                ShowHeader = true,
                Header = Common.UI.Constants.ResourceKeys.SelectSearchRange,
            };
            // Reading these properties creates the commands, so _okCommand exists before the
            // PropertyChanged handler below calls it.
            _dialogVm.CancelCommand = CancelCommand;
            _dialogVm.OkCommand = DialogOkCommand;

            // The From and To setters also push each value into the dialog model. The starting
            // window is the last three hours.
            From = DateTime.Now.AddHours(-3);
            To = DateTime.Now;

            SubscribeLocaleChange();

            DialogService = dialogService;
            _resourceService = resourceService;
            _userSettingsService = userSettingsService;
            _resourceVmFactory = resourceVmFactory;
            // Set through the field rather than the property, because the setter would call
            // SearchCommand while it is still unassigned and would also mark the time as changed.
            _selectedText = _localeService.GetLocaleString(ResourceKeys.Timeframe);
            IsTimeChanged = false;

            LoadResources();
            AddTimeFrameRangeList();

            // Rebuilds the preset list on a locale notification, so the display texts follow the
            // new language. Each new item is wired to the same SelectRangeCommand.
            _localeService.NotificationChannel.Subscribe(_ => AddTimeFrameRangeList());
            // After a culture change and a 300 ms delay, a custom range label is formatted again
            // with the current DateTimeFormat. Exceptions are swallowed because this async lambda
            // has no caller to report them to.
            _localeService.CultureInfoStream.Subscribe(async _ =>
            {
                try
                {
                    await Task.Delay(300);
                    if (SelectedText.Contains(" , "))
                    {
                        SetCustomRange();
                    }
                }
                catch (Exception)
                {
                }
            });

            // The OK button's can-execute compares To with From, so it is queried again whenever
            // either endpoint changes in the dialog.
            _dateRangeQueryVm.PropertyChanged += (_, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(_dateRangeQueryVm.To):
                    case nameof(_dateRangeQueryVm.From):
                        _okCommand.RaiseCanExecuteChanged();
                        break;
                }
            };

            // On each settings push, the resource view is rebuilt on the UI dispatcher in the same
            // steps LoadResources uses. The flag is read from the service's current UserSettings,
            // not from the pushed settings object.
            _userSettingsService?.UserSettingsStream
                .ObserveOn(Application.Current.Dispatcher)
                .Subscribe(settings =>
                {
                    if (settings?.RemoteSettings?.Bag == null) return;
                    var isShowPlaybackChannels = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ShowPlaybackChannels ?? false;
                    // Nothing can be rebuilt until the resource stream has delivered at least one
                    // non-empty list.
                    if (_resourceVm?.Any() != true) return;
                    var list = isShowPlaybackChannels ? _resourceVm : _resourceVm.Where(v => !v.IsSpecialGroupCategory()).ToList();
                    // Backing list that SetSelectedItem searches. The view shown to the UI comes
                    // from the visitor.
                    _resourceCollection = new ObservableCollection<ResourceVm>(list);
                    // The old visitor is disposed before it is replaced, so only one visitor stays
                    // attached to the list.
                    _collectionViewVisitor?.Dispose();
                    _collectionViewVisitor = new CollectionViewVisitor<ResourceVm>(list, IsValid);
                    ResourceCollection = _collectionViewVisitor.CollectionView;
                    MarkAndApply();
                });

            Init();
        }

        // When module is removed from the region navigation logout() iscalled. Use this override method instead.
        protected override void OnLogout()
        {
            // Detaches the view from its source and replaces it with an empty view, so bindings
            // see no items, then drops the cached resource list and the visitor.
            base.OnLogout();

            // detach the IEditableCollectionView from the source
            if (ResourceCollection != null)
            {
                (ResourceCollection as CollectionView)?.DetachFromSourceCollection();
                _resourceCollection = null;
                ResourceCollection = CollectionViewSource.GetDefaultView(Enumerable.Empty<ICollectionObject>());
            }
            _resourceVm?.Clear();
            _resourceVm = null;
            _collectionViewVisitor?.Dispose();
        }

        /// <summary>
        /// Determines whether this instance can save date time.
        /// </summary>
        /// <returns></returns>
        private bool CanSaveDateTime()
        {
            // Equal endpoints are accepted; only a To earlier than From disables OK.
            return _dateRangeQueryVm.To >= _dateRangeQueryVm.From;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Runs the cancel logic first, which hides the dialog and restores the earlier range.
            // The selection is then cleared through the field, because the SelectedItem setter
            // ignores null, and the change is raised by hand.
            CancelCommand.Execute();
            _selectedItem = null;
            RaisePropertyChanged(nameof(SelectedItem));
            // Setting SelectedText marks IsTimeChanged true, so the flag is cleared afterwards.
            SelectedText = _localeService.GetLocaleString(ResourceKeys.Timeframe);
            IsTimeChanged = false;
            SearchCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        /// <value>
        /// The date time.
        /// </value>
        public DateTime From
        {
            get => _from;
            set
            {
                // The dialog model gets the value before this property raises its change, and its
                // blackout range is recomputed afterwards from the new value.
                _dateRangeQueryVm.SetFrom(value);
                SetProperty(ref _from, value);
                _dateRangeQueryVm.SetFromBlackoutRange();
            }
        }

        /// <summary>
        /// Gets or sets to.
        /// </summary>
        /// <value>
        /// To.
        /// </value>
        public DateTime To
        {
            get => _to;
            set
            {
                _dateRangeQueryVm.SetTo(value);
                SetProperty(ref _to, value);
                _dateRangeQueryVm.SetToBlackoutRange();
            }
        }

        public IDialogService DialogService { get; set; }

        /// <summary>
        /// Gets the resource collection.
        /// </summary>
        /// <value>
        /// The resource collection.
        /// </value>
        public ICollectionView ResourceCollection
        {
            get => _resourceCollectionView;
            set => SetProperty(ref _resourceCollectionView, value);
        }

        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        /// <value>
        /// The filter text.
        /// </value>
        public string FilterText
        {
            get => _filterText;
            // Each change of the filter text re-runs the visitor so the view is filtered again by
            // IsValid.
            set => SetProperty(ref _filterText, value, MarkAndApply);
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public ResourceVm SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Null is ignored, so clearing the selection in the list keeps the previous item.
                // Reset clears it through the field instead.
                if (value == null) return;
                SetProperty(ref _selectedItem, value, () => { SearchCommand.RaiseCanExecuteChanged(); });
            }
        }

        /// <summary>
        /// Gets the show timespan dialogue command.
        /// </summary>
        /// <value>
        /// The show range dialog.
        /// </value>
        public DelegateCommand ShowRangeDialog => _showRangeDialog ?? (_showRangeDialog = new DelegateCommand(ExecuteShowRangeDialog));

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

        /// <summary>
        /// Can execute only while CanSaveDateTime holds, that is To at or after From.
        /// </summary>
        public DelegateCommand DialogOkCommand => _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOkCommand, CanSaveDateTime));

        public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ?? (_clearFilterTextCommand = new DelegateCommand(ExecuteClearFilterText));


        /// <summary>
        /// Applies the filter to the resource collection.
        /// </summary>
        private async void MarkAndApply()
        {
            try
            {
                // The visitor is null until the first resource load, so this step then does
                // nothing. Exceptions are caught here because the method is async void.
                var t = _collectionViewVisitor?.MarkAndApply();
                if (t != null) await t;
            }
            catch (Exception)
            {
            }
        }

        public DelegateCommand SearchCommand { get; set; }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            DialogService.HideDialog(_dialogVm);
            _dateRangeQueryVm.BlackoutRangeList = null;
            // When the earlier choice was a custom range, the saved values come back and the label
            // is left as it was, because choosing a custom range does not change the label before
            // OK.
            if (_prevEumDateRangeKey == EnumDateRangeKey.CustomRange)
            {
                To = _previousToValue;
                From = _previousFromValue;
            }
            else
            {
                // To is set before From because GetFromDateRange counts back from To. For example,
                // with Last7Days as the earlier key, From becomes now minus 7 days.
                To = DateTime.Now;
                From = GetFromDateRange(_prevEumDateRangeKey);
                SelectedText = TimeFrameRangeList.FirstOrDefault(d => d.Key.Equals(_prevEumDateRangeKey))?.DisplayText;
            }
        }

        /// <summary>
        /// Executes the show timespan dialog.
        /// </summary>
        private void ExecuteShowRangeDialog()
        {
			// Clears any limit on the dialog's range before it is shown.
			_dateRangeQueryVm.ResetRangeLimit();
            DialogService.ShowDialog(_dialogVm);
            
        }

        /// <summary>
        /// Executes the ok command.
        /// </summary>
        private void ExecuteOkCommand()
        {
            DialogService.HideDialog(_dialogVm);
            _dateRangeQueryVm.BlackoutRangeList = null;
            // Copies the confirmed dialog range into this model, then labels it as a custom range.
            From = _dateRangeQueryVm.From;
            To = _dateRangeQueryVm.To;
            SetCustomRange();
        }

        private void SetCustomRange()
        {
            // Produces "from , to", with both ends formatted by DateTimeFormat. This is the
            // separator the culture handler searches for.
            SelectedText = string.Format(SelectedTextFormat, From.ToString(DateTimeFormat), To.ToString(DateTimeFormat));
        }

        /// <summary>
        /// Executes the clear filter text command.
        /// </summary>
        private void ExecuteClearFilterText()
        {
            _isFilterTextClear = true;
            FilterText = string.Empty;
        }

        public void LoadResources()
        {
            ShowProgressSpinner();
            // Every emission rebuilds the list. The view is replaced on the UI dispatcher because
            // the stream may deliver on another thread.
            _resourceService.Subscribe(v =>
            {
                _resourceVm = v.Select(d => _resourceVmFactory.GetCachedVm<ResourceVm>(d, _systemLogger)).ToList();
                if (_resourceVm?.Any() != true) return;
                var isShowPlaybackChannels = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ShowPlaybackChannels ?? false;
                var list = isShowPlaybackChannels ? _resourceVm : _resourceVm.Where(r => !r.IsSpecialGroupCategory()).ToList();
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    _resourceCollection = new ObservableCollection<ResourceVm>(list);
                    _collectionViewVisitor?.Dispose();
                    _collectionViewVisitor = new CollectionViewVisitor<ResourceVm>(list, IsValid);
                    ResourceCollection = _collectionViewVisitor.CollectionView;
                    MarkAndApply();
                    HideProgressSpinner();
                });
            });
        }

        private bool IsValid(ResourceVm vm)
        {
            // Empty or whitespace filter text lets every resource through. Otherwise the trimmed
            // text must appear, ignoring case, in the category or the resource name, so "cam"
            // matches a name "Lobby Camera".
            return string.IsNullOrWhiteSpace(FilterText) ||
                   vm.DisplayCategory.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase) ||
                   vm.ResourceModel.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets the selected item.
        /// </summary>
        /// <param name="resourceId">The resource unique identifier.</param>
        public void SetSelectedItem(Guid resourceId)
        {
            // Searches only the backing list, which may exclude special group categories. When
            // nothing matches, null is passed and the setter ignores it, so the earlier selection
            // stays.
            SelectedItem = _resourceCollection?.FirstOrDefault(v => v.ResourceModel.Id == resourceId);
        }

        /// <summary>
		/// Sets the valid range limit.
		/// </summary>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		public void SetRangeLimit(DateTime from, DateTime to)
		{
			// Bounds for the range the dialog accepts.
			_dateRangeQueryVm.ValidFrom = from;
			_dateRangeQueryVm.ValidTo = to;
		}
        
        public ObservableCollection<TimeFrameRangeItem> TimeFrameRangeList
        {
            get => _timeFrameRangeList;
            set => SetProperty(ref _timeFrameRangeList, value);
        }

        public ICollectionView TimeFrameCollectionView
        {
            get => _timeFrameCollectionView;
            set => SetProperty(ref _timeFrameCollectionView, value);
        }

        public bool IsDateRangeSelected
        {
            get => _isDateRangeSelected;
            set => SetProperty(ref _isDateRangeSelected, value);
        }

        public string SelectedText
        {
            get => _selectedText;
            set
            {
                // Any assignment, even of the same text, marks the time as changed and queries
                // SearchCommand again.
                SetProperty(ref _selectedText, value);
                IsTimeChanged = true;
                SearchCommand.RaiseCanExecuteChanged();
                // False when the text is null or is still the localized Timeframe placeholder.
                IsDateRangeSelected = _selectedText != null && _selectedText != _localeService.GetLocaleString(ResourceKeys.Timeframe);
            }
        }

        private void AddTimeFrameRangeList()
        {
            // Five presets, with the custom range first. All of them run the same command, which
            // branches on Key.
            TimeFrameRangeList = new ObservableCollection<TimeFrameRangeItem>
            {
                new TimeFrameRangeItem{DisplayText=_localeService.GetLocaleString("custom_range"),Key = EnumDateRangeKey.CustomRange,SelectRangeCommand=SelectRangeCommand},
                new TimeFrameRangeItem{DisplayText=_localeService.GetLocaleString("last_1_day"),Key = EnumDateRangeKey.Last1Day,SelectRangeCommand=SelectRangeCommand},
                new TimeFrameRangeItem{DisplayText=_localeService.GetLocaleString("last_7_day"),Key = EnumDateRangeKey.Last7Days,SelectRangeCommand=SelectRangeCommand},
                new TimeFrameRangeItem{DisplayText=_localeService.GetLocaleString("last_14_day"),Key = EnumDateRangeKey.Last14Days,SelectRangeCommand=SelectRangeCommand},
                new TimeFrameRangeItem{DisplayText=_localeService.GetLocaleString("last_30_day"),Key = EnumDateRangeKey.Last30Days,SelectRangeCommand=SelectRangeCommand}
            };
        }

        public DelegateCommand<TimeFrameRangeItem> SelectRangeCommand => _selectRangeCommand ?? (_selectRangeCommand = new DelegateCommand<TimeFrameRangeItem>(ExecuteSelectRangeCommand));

        private void ExecuteSelectRangeCommand(TimeFrameRangeItem timeFrameRangeItem)
        {
            // Saved before anything changes, so Cancel can restore them if the custom dialog is
            // dismissed.
            _previousToValue = To;
            _previousFromValue = From;

            // To is set first because GetFromDateRange counts back from To.
            To = DateTime.Now;
            From = GetFromDateRange(timeFrameRangeItem.Key);

            // A custom range opens the dialog and leaves the label unchanged until OK. A preset
            // updates the label at once.
            if (timeFrameRangeItem.Key == EnumDateRangeKey.CustomRange)
            {
                // _eumDateRangeKey is only updated at the end of this method, so here it still
                // holds the key from before this pick.
                _prevEumDateRangeKey = _eumDateRangeKey;
                ExecuteShowRangeDialog();
            }
            else
            {
                SelectedText = timeFrameRangeItem.DisplayText;
            }

            _eumDateRangeKey = timeFrameRangeItem.Key;
        }

        private DateTime GetFromDateRange(EnumDateRangeKey key)
        {
            var selectedDays = TimeFrameRangeItem.GetDaysByEnum(key);
            // The -1 returned for a key without a day count, such as CustomRange, gives three
            // hours back from To. Last14Days gives 14, so From is To minus 14 days.
            if (selectedDays == -1) return To.AddHours(-3);
            return To.AddDays(-selectedDays);
        }

        /// <summary>
        /// False after construction and after Reset; becomes true on the next SelectedText
        /// assignment.
        /// </summary>
        public bool IsTimeChanged { get; private set; }
    }

    public class TimeFrameRangeItem : LocaleVm
    {
        private string _displayText;
        /// <summary>
        /// Day counts for the presets. CustomRange is deliberately absent so that it maps to -1.
        /// </summary>
        private static readonly Dictionary<EnumDateRangeKey, int> DateRangeDict =
            new Dictionary<EnumDateRangeKey, int>
            {
                { EnumDateRangeKey.Last1Day, 1 },
                { EnumDateRangeKey.Last7Days, 7 },
                { EnumDateRangeKey.Last14Days, 14 },
                { EnumDateRangeKey.Last30Days, 30 }
            };

        public string DisplayText
        {
            get => _displayText;
            set => SetProperty(ref _displayText, value);
        }

        public EnumDateRangeKey Key { get; set; }

        public DelegateCommand<TimeFrameRangeItem> SelectRangeCommand { get; set; }

        public static int GetDaysByEnum(EnumDateRangeKey enumDate)
        {
            // Returns -1 for any key that is not in the table.
            return DateRangeDict.GetValueOrDefault(enumDate, -1);
        }
    }
}
