/*
 * Backs a WPF event-picker screen in which the user chooses an event from EventList, ticks
 * resources for it in a filterable list, and collects the picks as AppliedEventVm entries in
 * SelectedResourceItemList. Candidate resources come from the event service's reactive streams and
 * service lists, and each event caches its own candidate list in ResCol, chosen by the event's
 * RelatedResources text. Load and LoadEvent rebuild the selection from stored recording conditions
 * or rule conditions. GetRecordingConditionList and GetRuleConditions turn the selection back into
 * models, and the rule path maps event types through TransformEventType while LoadEvent reverses
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources.Common;
using Dravavik.Configuration.ViewModels.Settings.Devices.Camera.Generic.RecordingSettings.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// View model derived from LocaleVm; it owns the stream subscriptions held in _disposables and
    /// releases them, together with its lists, in Dispose.
    /// </summary>
    public class DravavikEventVm : LocaleVm
    {
        /// <summary>
        /// Holds the three stream subscriptions made in the constructor; disposing it stops the
        /// callbacks that write _resources, _externalEvents and _devices.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();
        /// <summary>
        /// Latest non-null snapshot from ResourceStream, wrapped in SelectableVm; it stays null
        /// until the first emission, and GetResourceList returns an empty list while it does.
        /// </summary>
        private List<SelectableVm<ResourceVm>> _resources;
        /// <summary>
        /// The constructor attaches CollectionChanged to this initial instance, so
        /// OnCollectionChangeAction follows this collection object.
        /// </summary>
        private ObservableCollection<AppliedEventVm> _selectedResourceItemList = new();
        private List<ResourceItem> _resourceCollection = new();
        /// <summary>
        /// Builds the filtered ICollectionView over ResourceCollection with IsValid as the
        /// predicate; the ResourceCollection setter disposes it and creates a new one on each
        /// change.
        /// </summary>
        private ICollectionViewVisitor<ResourceItem> _collectionViewVisitor;
        private readonly IEventService _eventService;
        /// <summary>
        /// Invoked on every change to SelectedResourceItemList, including the Clear calls in Load,
        /// LoadEvent, ResetState and Dispose.
        /// </summary>
        public System.Action OnCollectionChangeAction;
        public ICommand _clearFilterTextCommand;
        private DelegateCommand<ResourceItem> _selectResourceItemCommand;
        private string _filterText = string.Empty;
        public bool IsAnyResource { get; set; }
        public string PartnerName { get; set; }

        /// <summary>
        /// Clears the filter through the FilterText property, so MarkAndApply runs and the view
        /// shows every row again.
        /// </summary>
        public ICommand ClearFilterTextCommand => _clearFilterTextCommand ??= new DelegateCommand(() => FilterText = string.Empty);

        /// <summary>
        /// One command instance shared by every row built in GetResourceItem,
        /// GetExternalResourceItem and GetResourceActiveItem, so toggling any row goes through
        /// ExecuteSelectedItemCommand.
        /// </summary>
        public DelegateCommand<ResourceItem> SelectResourceItemCommand => _selectResourceItemCommand ??= new DelegateCommand<ResourceItem>(ExecuteSelectedItemCommand);

        /// <summary>
        /// Flips the row's IsSelected and mirrors the new state into SelectedResourceItemList.
        /// Selecting adds the row's GetModel result, and deselecting removes by equality, so
        /// GetModel must give back an object equal to the one added earlier for the entry to leave
        /// the list.
        /// </summary>
        private void ExecuteSelectedItemCommand(ResourceItem resourceItem)
        {
            resourceItem.IsSelected = !resourceItem.IsSelected;

            if (resourceItem.IsSelected)
            {
                SelectedResourceItemList.Add(resourceItem.GetModel());
            }
            else
            {
                SelectedResourceItemList.Remove(resourceItem.GetModel());
            }
        }

        /// <summary>
        /// Applied events built by LoadEvent; SelectEventCommand passes this list to each newly
        /// chosen event's LoadModel, and it stays until the next LoadEvent. It is null if LoadEvent
        /// has not run or the model had no conditions.
        /// </summary>
        private List<AppliedEventVm> _model;
        private bool _showExtraData;
        private bool _resourceDropdownEnabled;
        private bool _showAdvancedFilter;
        private ICollectionView _resourceCollectionView;
        /// <summary>
        /// Current event; its ResCol caches that event's candidate rows between selections.
        /// </summary>
        private ConfigEventVm _selectedEvent;
        private List<IEventItem> _eventList;
        private DelegateCommand<ConfigEventVm> _selectEventCommand;
        private DelegateCommand<AppliedEventVm> _deleteResourceItemCommand;
        private DelegateCommand<bool?> _activeAllCommand;
        private DelegateCommand<bool?> _selectAllCommand;
        private List<ExternalEventListener> _externalEvents;
        private List<Dravavik.Common.Models.Resources.Device> _devices;

        /// <summary>
        /// Stream emissions that are null are dropped. Each later resource snapshot replaces
        /// _resources, and if an event with related resources is open, its list is rebuilt with
        /// forceUpdate set so the cached ResCol is replaced by fresh data instead of being reused.
        /// </summary>
        public DravavikEventVm(IEventService eventService, IResourceService resourcesService)
        {
            _eventService = eventService;

            SelectedResourceItemList.CollectionChanged += SelectedResourceItemList_CollectionChanged;

            _disposables.Add(_eventService.ResourceStream.Where(v => v != null).Subscribe(v =>
            {
                _resources = v.Select(k => new SelectableVm<ResourceVm>(k)).ToList();

                if (!string.IsNullOrWhiteSpace(SelectedEvent?.Item?.RelatedResources))
                {
                    PopulateResourcesAsPerEvent(true);
                }
            }));
            _disposables.Add(resourcesService.ExternalEventsStream.Subscribe(v => _externalEvents = v));
            _disposables.Add(resourcesService.DevicesStream.Subscribe(v => _devices = v));
        }

        /// <summary>
        /// Forwards every change to the optional callback, with no inspection of the change
        /// arguments.
        /// </summary>
        private void SelectedResourceItemList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChangeAction?.Invoke();
        }

        /// <summary>
        /// Loads events for the two mode flags into EventList. If the service call throws, the
        /// exception is caught and ignored, EventList keeps its previous value (null on first use),
        /// and LoadEvent then skips reselecting an event.
        /// </summary>
        public async Task InitDravavikEvent(bool vasConfig = false, bool IsRuleAlarm = false)
        {
            try
            {
                EventList = await _eventService.GetEventsAsync(vasConfig, IsRuleAlarm);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the selection from recording conditions. Each condition becomes an
        /// AppliedEventVm whose ParentVm is a plain ResourceItem carrying the stored source id,
        /// event type and source type, with IsActive true only for EventState.Active. Unlike
        /// LoadEvent, types are kept exactly as stored and no event is selected afterwards.
        /// </summary>
        public void Load(List<RecordingCondition> recordingConditionList)
        {
            SelectedResourceItemList.Clear();

            var startingPoints = recordingConditionList.Select(v => new AppliedEventVm()
            {
                DisplayText = _eventService.GetEventConditionName(v.EventRecordingCondition),
                ParentVm = new ResourceItem()
                {
                    ResourceId = v.EventRecordingCondition.SourceId,
                    EventType = v.EventRecordingCondition.EventType,
                    SourceType = v.EventRecordingCondition.SourceType,
                    SummaryText = _eventService.GetEventConditionName(v.EventRecordingCondition),
                    IsActive = v.EventRecordingCondition.EventState == EventState.Active,
                }
            })?.ToList();

            // An empty input list leaves the selection cleared.
            if (startingPoints != null && startingPoints.Any())
            {
                SelectedResourceItemList.AddRange(startingPoints);
            }
        }
        /// <summary>
        /// Rebuilds the selection from a rule's conditions; a null EventConditions leaves _model
        /// null and the selection empty. External events become ExternalEventItem rows with
        /// ListenerText read from ExtraDataXml. Every other condition goes through
        /// DetransformEventType, so a stored ValWatchdogEvent condition comes back as
        /// EquipmentLost.
        /// </summary>
        public void LoadEvent(SpecifyEventModel model)
        {
            SelectedResourceItemList.Clear();

            _model = model.EventConditions?.Select(v =>
            {
                if (v.EventType != EventType.ExternalEvent)
                {
                    return new AppliedEventVm()
                    {
                        ParentVm = new ResourceItem()
                        {
                            ResourceId = v.SourceId,
                            EventType = DetransformEventType(v.EventType, v.SourceType),
                            SourceType = v.SourceType,
                            IsActive = v.EventState == EventState.Active,
                            SummaryText = _eventService.GetEventConditionName(v)
                        },
                        DisplayText = _eventService.GetEventConditionName(v)
                    };
                }
                else
                {
                    return new AppliedEventVm()
                    {
                        ParentVm = new ExternalEventItem()
                        {
                            ResourceId = v.SourceId,
                            EventType = v.EventType,
                            SourceType = v.SourceType,
                            IsActive = v.EventState == EventState.Active,
                            ListenerText = RecordingSettingsHelper.GetXpathValue(v.ExtraDataXml),
                            SummaryText = _eventService.GetEventConditionName(v)
                        },
                        DisplayText = _eventService.GetEventConditionName(v)
                    };
                }
            })?.ToList();

            // The selection is filled before the event is selected, so LoadModel and the row lists
            // can already see the applied entries.
            if (_model != null && _model.Any())
            {
                SelectedResourceItemList.AddRange(_model);
            }

            // Only the first applied event decides which event opens; with no conditions,
            // GetSelectedEvent falls back to the MotionDetected entry.
            var firstAppliedEvent = _model?.FirstOrDefault();

            // Opening an event requires the event list to be loaded first, so InitDravavikEvent
            // should run before LoadEvent.
            if (EventList != null)
            {
                // The cast requires the match to be a ConfigEventVm. A null match casts to null,
                // the SelectedEvent setter ignores it, and the command then reloads whichever
                // event was already selected.
                var selectedEvent = (ConfigEventVm)GetSelectedEvent(firstAppliedEvent);
                SelectEventCommand?.Execute(selectedEvent);
            }
        }

        /// <summary>
        /// Reverses TransformEventType so stored rule conditions show under the event the user
        /// picked. DigitalInputPresence is split on source type: an Alarm source maps back to
        /// AlarmEvent, an AlarmSeverity source to AlarmSeverityChange, and any other source stays
        /// DigitalInputPresence. Keep both methods in step when adding a pair.
        /// </summary>
        private EventType DetransformEventType(EventType eventType, SourceType sourceType)
        {
            switch (eventType)
            {
                case EventType.DigitalInputPresence:
                    if (sourceType == SourceType.Alarm)
                    {
                        return EventType.AlarmEvent;
                    }
                    else if (sourceType == SourceType.AlarmSeverity)
                    {
                        return EventType.AlarmSeverityChange;
                    }
                    else
                    {
                        return eventType;
                    }
                case EventType.ValWatchdogEvent:
                    return EventType.EquipmentLost;
                case EventType.ValWatchdogOutOfService:
                    return EventType.EquipmentOutOfService;
                case EventType.ValEquipmentStateActivated:
                    return EventType.EquipmentActive;
                case EventType.ValEquipmentStateDeactivated:
                    return EventType.EquipmentInActive;
                case EventType.ValEquipStateOffline:
                    return EventType.EquipmentOptionalOffline;
                case EventType.ValWatchdogOnline:
                    return EventType.EquipmentCommunicationError;
                default:
                    return eventType;
            }
        }

        /// <summary>
        /// Looks for the applied event's type at the top level of EventList first, then inside each
        /// ConfigEventGroupVm's own EventList, one level deep, and returns the first match or null.
        /// The MotionDetected fallback for a null argument searches the top level only.
        /// </summary>
        private IEventItem GetSelectedEvent(AppliedEventVm appliedEvent)
        {
            if (appliedEvent == null)
            {
                return EventList.FirstOrDefault(v => v.EventType == EventType.MotionDetected);
            }

            var item = EventList.FirstOrDefault(v => v.EventType == appliedEvent.ParentVm.EventType);

            if (item != null)
            {
                return item;
            }
            else
            {
                foreach (var group in EventList)
                {
                    if (group is ConfigEventGroupVm groupVm)
                    {
                        var matchedItem = groupVm.EventList.FirstOrDefault(v => v.EventType == appliedEvent.ParentVm.EventType);

                        if (matchedItem != null)
                        {
                            return matchedItem;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes a snapshot of the selection and maps each entry's ParentVm, so the result has one
        /// condition per applied entry, in list order.
        /// </summary>
        public List<RecordingCondition> GetRecordingConditionList()
        {
            return SelectedResourceItemList.ToList().Select(v => ToRecordingCondition(v.ParentVm)).ToList();
        }

        /// <summary>
        /// Recording conditions keep the event type untransformed, unlike GetRuleConditions, and
        /// use the row's SummaryText as the name.
        /// </summary>
        private RecordingCondition ToRecordingCondition(ResourceItem v)
        {
            return new RecordingCondition()
            {
                Name = v.SummaryText,
                EventRecordingCondition = new EventCondition()
                {
                    SourceId = v.ResourceId == Guid.Empty.ToString() ? null : v.ResourceId,
                    EventState = GetEventState(v),
                    SourceType = v.SourceType,
                    EventType = v.EventType
                }
            };
        }

        /// <summary>
        /// Rule conditions store transformed types: EquipmentLost is written as ValWatchdogEvent,
        /// and both AlarmEvent and AlarmSeverityChange become DigitalInputPresence. The source type
        /// is kept, Alarm or AlarmSeverity from GetSourceType, and that is what lets LoadEvent tell
        /// the two apart again.
        /// </summary>
        public List<EventCondition> GetRuleConditions()
        {
            return SelectedResourceItemList.ToList().Select(v => SelectedEventCondition(v.ParentVm)).ToList();
        }

        /// <summary>
        /// ExtraDataXml is set only for ExternalEvent rows and is built from ListenerText; every
        /// other type gets null.
        /// </summary>
        private EventCondition SelectedEventCondition(ResourceItem v)
        {
            return new EventCondition()
            {
                SourceId = v.ResourceId,
                EventState = GetEventState(v),
                SourceType = v.SourceType,
                EventType = TransformEventType(v.EventType),
                ExtraDataXml = v.EventType == EventType.ExternalEvent ? GetTargetValue(v.ListenerText) : null
            };
        }

        private string GetTargetValue(string v)
        {
            return $".//*[contains(text(),'{v}')]";
        }

        /// <summary>
        /// Uses the row's untransformed type. VideoLoss and TimelapseRecordingStarted follow
        /// IsActive, giving Off or Active. A row typed DigitalInputPresence always gets Exception,
        /// whatever IsActive says. Every other type, including an AlarmEvent row that
        /// GetRuleConditions later writes as DigitalInputPresence, gets Active.
        /// </summary>
        private EventState GetEventState(ResourceItem resource)
        {
            switch (resource.EventType)
            {
                case EventType.VideoLoss:
                case EventType.TimelapseRecordingStarted:

                    if (!resource.IsActive)
                    {
                        return EventState.Off;
                    }
                    else
                    {
                        return EventState.Active;
                    }
                case EventType.DigitalInputPresence:
                    return EventState.Exception;
                default:
                    return EventState.Active;
            }
        }

        public DelegateCommand ApplyCommand { get; set; }

        public DelegateCommand ApplyAndCloseCommand { get; set; }

        public bool VASAIConfigured { get; set; }
        public bool IsRuleSetting { get; set; }

        public bool ShowExtraData
        {
            get => _showExtraData;
            set => SetProperty(ref _showExtraData, value);
        }

        public bool ResourceDropdownEnabled
        {
            get => _resourceDropdownEnabled;
            set => SetProperty(ref _resourceDropdownEnabled, value);
        }

        public bool ShowAdvancedFilter
        {
            get => _showAdvancedFilter;
            set => SetProperty(ref _showAdvancedFilter, value);
        }

        #region Properties

        public ObservableCollection<AppliedEventVm> SelectedResourceItemList
        {
            get => _selectedResourceItemList;
            set => SetProperty(ref _selectedResourceItemList, value);
        }


        /// <summary>
        /// After a change, the callback rebuilds the collection view on the UI dispatcher,
        /// disposing the old visitor first. Assigning ResourceCollectionView then applies the
        /// current filter through MarkAndApply.
        /// </summary>
        public List<ResourceItem> ResourceCollection
        {
            get => _resourceCollection;
            set => SetProperty(ref _resourceCollection, value, () =>
            {
                // Dispatcher.Invoke blocks until the rebuild has run. Without a current
                // Application, the rebuild is skipped and the old view stays.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    _collectionViewVisitor?.Dispose();
                    _collectionViewVisitor = new CollectionViewVisitor<ResourceItem>(_resourceCollection, IsValid);
                    ResourceCollectionView = _collectionViewVisitor.CollectionView;
                });
            });
        }

        public ICollectionView ResourceCollectionView
        {
            get => _resourceCollectionView;
            // A newly assigned view is filtered right away, so it shows only rows that pass
            // IsValid.
            set => SetProperty(ref _resourceCollectionView, value, MarkAndApply);
        }

        public string FilterText
        {
            get => _filterText;
            // Each text change runs MarkAndApply, which re-evaluates IsValid for every row in the
            // current view.
            set => SetProperty(ref _filterText, value, MarkAndApply);
        }

        /// <summary>
        /// Assigning null is ignored, so SelectedEvent keeps its last non-null value. Any non-null
        /// assignment clears FilterText, even when the same event is assigned again.
        /// </summary>
        public ConfigEventVm SelectedEvent
        {
            get => _selectedEvent;
            set
            {
                if (value != null)
                {
                    SetProperty(ref _selectedEvent, value);
                    FilterText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only InitDravavikEvent writes this list; LoadEvent and GetSelectedEvent read it, and
        /// ResetState walks it.
        /// </summary>
        public List<IEventItem> EventList
        {
            get => _eventList;
            private set => SetProperty(ref _eventList, value);
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Selects the event, rebuilds its resource rows, and then hands it _model from LoadEvent.
        /// The rows are built before LoadModel runs, and _model is null if LoadEvent never built
        /// one.
        /// </summary>
        public DelegateCommand<ConfigEventVm> SelectEventCommand
        {
            get => _selectEventCommand ??= new DelegateCommand<ConfigEventVm>(eventVM =>
            {
                SelectedEvent = eventVM;

                if (SelectedEvent != null)
                {
                    LoadDataOnEventChange();
                    SelectedEvent.LoadModel(_model);
                }
            });
        }

        public DelegateCommand<AppliedEventVm> DeleteResourceItemCommand
        {
            get => _deleteResourceItemCommand ??= new DelegateCommand<AppliedEventVm>(ExeDeleteResourceItemCommand);
        }

        /// <summary>
        /// Removes the entry and unticks the first row in the current ResourceCollection with the
        /// same ResourceId. Rows cached in other events' ResCol lists are not touched.
        /// </summary>
        private void ExeDeleteResourceItemCommand(AppliedEventVm appliedEventVm)
        {
            SelectedResourceItemList.Remove(appliedEventVm);

            var item = ResourceCollection.FirstOrDefault(o => o.ResourceId == appliedEventVm.ParentVm.ResourceId);

            if (item != null)
            {
                item.IsSelected = false;
            }
        }


        public DelegateCommand<bool?> ActiveAllCommand
        {
            get => _activeAllCommand ??= new DelegateCommand<bool?>(ExeActiveAllCommand);
        }

        /// <summary>
        /// Sets the event's IsActiveAll to the opposite of the incoming state. It then lets the
        /// event update the first applied entry of its own type, if there is one.
        /// </summary>
        private void ExeActiveAllCommand(bool? isActiveAll)
        {
            SelectedEvent.IsActiveAll = !isActiveAll.Value;

            var eventItem = SelectedResourceItemList.FirstOrDefault(v => v.ParentVm.EventType == SelectedEvent.EventType);

            if (eventItem != null)
            {
                SelectedEvent.UpdateAppliedEventState(eventItem);
            }
        }

        public DelegateCommand MaximumLimitReachedCommand { get; set; }

        // Command to select all the items and show in the selected resource items
        public DelegateCommand<bool?> SelectAllCommand
        {
            get => _selectAllCommand ??= new DelegateCommand<bool?>(ExeSelectAllCommand);
        }

        /// <summary>
        /// Negates the incoming state, marks all of the event's rows through MarkSelection, and
        /// then brings SelectedResourceItemList in line with the new state.
        /// </summary>
        private void ExeSelectAllCommand(bool? isAllSelected)
        {
            SelectedEvent.IsSelected = !isAllSelected.Value;
            SelectedEvent.MarkSelection(!isAllSelected.Value);
            SelectAllResources();
        }

        /// <summary>
        /// Selecting all swaps every entry of this event type for the single entry from
        /// SelectedEvent.GetModel. Unselecting removes that single entry and adds back the model of
        /// each row still ticked. For example, with three rows ticked, selecting all leaves one
        /// aggregate entry in place of those three.
        /// </summary>
        private void SelectAllResources()
        {
            if (SelectedEvent.IsSelected)
            {
                var selectedParentObject = SelectedEvent.GetModel();

                var selectedItem = SelectedResourceItemList.Where(v => v.ParentVm?.EventType == SelectedEvent.EventType);

                if (selectedItem != null)
                {
                    SelectedResourceItemList.RemoveMany(selectedItem);
                }

                SelectedResourceItemList.Add(selectedParentObject);
            }
            else
            {
                var removableItem = SelectedEvent.GetModel();
                var relatedItem = ResourceCollection.Where(v => v.IsSelected).Select(v => v.GetModel()).ToList();
                SelectedResourceItemList.Remove(removableItem);
                // This overload adds each model in the list as its own entry.
                SelectedResourceItemList.Add(relatedItem);
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Resets the dropdown and advanced-filter flags before GetResourceList, because some cases
        /// set them again. Assigning ResourceCollection then rebuilds the filtered view.
        /// </summary>
        private void PopulateResourcesAsPerEvent(bool forceUpdate = false)
        {
            ResourceDropdownEnabled = true;
            ShowAdvancedFilter = false;

            ResourceCollection = GetResourceList(forceUpdate);
        }

        /// <summary>
        /// Switches on the event's trimmed RelatedResources text. Each case rebuilds ResCol only
        /// when it is null or forceUpdate is set, so returning to an event reuses its cached rows
        /// and their tick state. Unknown or null text keeps the existing list, or starts an empty
        /// one.
        /// </summary>
        private List<ResourceItem> GetResourceList(bool forceUpdate = false)
        {
            if (_resources == null)
            {
                return new List<ResourceItem>();
            }

            string relatedResources = SelectedEvent?.GetItem()?.RelatedResources?.Trim();
            switch (relatedResources)
            {
                case nameof(DravavikResourceType.NVRs):
                    // The NVRs case label is the enum member name produced by nameof, so it must
                    // match that name exactly.
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.NVR).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    break;
                case "Audio Channels":
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.Microphone).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    break;
                case "Cameras":
                    // Camera rows come from the service's Devices list, not from _resources, and
                    // each is named after its endpoint host. They are still reached only once
                    // _resources is non-null, because of the early return.
                    var devices = _eventService.Devices;
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? devices.Select(v => new SelectableVm<ResourceVm>(new ResourceVm() { ResourceModel = new Dravavik.Common.Models.ResourceModel() { Name = v.EndPoint?.Host, Id = v.Id, ResourceType = ResourceType.Device } })).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;

                    break;
                case "Video Channels":
                    // For BasicCmsMappingReceived, video channel rows are built from the CMS
                    // resource list instead of _resources.
                    if (SelectedEvent.GetItem().EventCode == (int)EventType.BasicCmsMappingReceived)
                    {
                        var CmsResourceList = _eventService.CmsResourceList;
                        SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? CmsResourceList.Where(r => r.ResourceType == ResourceType.Device).Select(v => new SelectableVm<ResourceVm>(new ResourceVm() { ResourceModel = v })).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                        break;
                    }
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.Device).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    break;
                case "Digital Inputs":
                    // Digital inputs and relays get ResourceActiveItem rows rather than plain
                    // ResourceItem rows.
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.DigitalInput).Select((v) => GetResourceActiveItem(v.Item, v.Item.IsActivated)).ToList() : SelectedEvent.ResCol;
                    break;


                case "Relays":
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.RelayOutput).Select((v) => GetResourceActiveItem(v.Item, v.Item.IsActivated)).ToList() : SelectedEvent.ResCol;
                    break;

                case "Vax Doors":
                    // Door and LPR sensor lists switch on the advanced filter;
                    // PopulateResourcesAsPerEvent has turned it off beforehand.
                    ShowAdvancedFilter = true;
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.VAXDoorResource).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    break;

                case "LPR Video Sensors":
                    ShowAdvancedFilter = true;
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? _resources.Where(r => r.Item.ResourceModel.ResourceType == ResourceType.LPRSensorResource).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    break;

                case "Open Alarms":
                    // One row per reference id, each named after the event description, and the
                    // dropdown is disabled for this list.
                    var alarmId = _eventService.GetEventReferenceDataModel("Open Alarms");
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? alarmId.Select(v => new SelectableVm<ResourceVm>(new ResourceVm() { ResourceModel = new Dravavik.Common.Models.ResourceModel() { Name = SelectedEvent.EventDescription, Id = v } })).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    ResourceDropdownEnabled = false;
                    break;

                case "Operational Databases":
                    // Builds a single fixed row from the first reference id; First throws if the
                    // service returns no ids.
                    var operationalId = _eventService.GetEventReferenceDataModel("Operational Databases");
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? (new List<SelectableVm<ResourceVm>>
                    {
                        new SelectableVm<ResourceVm>(new ResourceVm() { ResourceModel = new Dravavik.Common.Models.ResourceModel() { Name = "Operation Database Status", Id = operationalId.First() } })
                    }).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    ResourceDropdownEnabled = false;
                    break;

                case "Upp Date Expiration":
                    var uppUpdateId = _eventService.GetEventReferenceDataModel("Upp Date Expiration");
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? uppUpdateId.Select(v => new SelectableVm<ResourceVm>(new ResourceVm() { ResourceModel = new Dravavik.Common.Models.ResourceModel() { Name = SelectedEvent.EventDescription, Id = v } })).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    ResourceDropdownEnabled = false;
                    break;

                case "Event Listeners":
                    // Listener rows show extra data and become ExternalEventItem rows. Guid.Parse
                    // requires every listener Id to be Guid text.
                    ShowExtraData = true;
                    var externalEvent = _eventService.ExternalEventList;
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? externalEvent.Select(v => new SelectableVm<ResourceVm>(new ResourceVm() { ResourceModel = new Dravavik.Common.Models.ResourceModel() { Name = v.Name, Id = Guid.Parse(v.Id), ResourceType = ResourceType.EventListener } })).Select((v) => GetExternalResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    break;

                case "Partner Details":
                    var externalPartnerEvent = _eventService.ExternalPartnerEventList;
                    // Partner rows also parse their Id with Guid.Parse, and carry no resource
                    // type, so GetSourceType takes its result from the ExternalPartnerEvent case.
                    SelectedEvent.ResCol = (SelectedEvent.ResCol == null) | forceUpdate ? externalPartnerEvent.Select(v => new SelectableVm<ResourceVm>(new ResourceVm() { ResourceModel = new Dravavik.Common.Models.ResourceModel() { Name = v.Name, Id = Guid.Parse(v.Id) } })).Select((v) => GetResourceItem(v.Item)).ToList() : SelectedEvent.ResCol;
                    break;

                default:
                    // Keeps whatever list the event already has, or gives it an empty one.
                    SelectedEvent.ResCol ??= new List<ResourceItem>();
                    break;
            }

            return SelectedEvent.ResCol;
        }

        /// <summary>
        /// Builds a selectable row tied to the current event. It takes its type from the event
        /// code, its source type from GetSourceType, and prefers DisplayName over Name for the
        /// label.
        /// </summary>
        private ResourceItem GetResourceItem(ResourceVm resourceVm)
        {
            SourceType sourceType = GetSourceType(resourceVm.ResourceModel.ResourceType);

            return new ResourceItem()
            {
                ResourceId = resourceVm.Id,
                EventName = SelectedEvent.Item.EventDisplayText,
                EventType = (EventType)SelectedEvent.Item.EventCode,
                SourceType = sourceType,
                Name = resourceVm.DisplayName ?? resourceVm.Name,
                ParentVm = SelectedEvent,
                SelectResourceItemCommand = SelectResourceItemCommand
            };
        }

        /// <summary>
        /// Starts from a case-insensitive parse of the resource type name into SourceType; a failed
        /// parse leaves the default SourceType value. The event code then overrides it: a Device
        /// resource under AlarmEvent becomes Alarm, and under UppDateExpiration becomes System. The
        /// default label's position among the cases does not change which case matches.
        /// </summary>
        private SourceType GetSourceType(ResourceType resourceType)
        {
            Enum.TryParse<SourceType>(resourceType.ToString(), true, out var sourceType);

            switch ((EventType)SelectedEvent.Item.EventCode)
            {
                case EventType.AlarmEvent:
                    sourceType = SourceType.Alarm;
                    break;
                case EventType.AlarmSeverityChange:
                    sourceType = SourceType.AlarmSeverity;
                    break;
                default:
                    break;
                case EventType.UppDateExpiration:
                case EventType.UpdateStatusDatabase:
                    sourceType = SourceType.System;
                    break;
                case EventType.ExternalEvent:
                    sourceType = SourceType.ExternalEventListenerState;
                    break;
                case EventType.ExternalPartnerEvent:
                    sourceType = SourceType.ExternalPartnerState;
                    break;
            }

            return sourceType;
        }

        /// <summary>
        /// Maps UI event types to stored types for rule conditions. Any type without a case passes
        /// through unchanged.
        /// </summary>
        private EventType TransformEventType(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.AlarmEvent:
                case EventType.AlarmSeverityChange:
                    return EventType.DigitalInputPresence;
                case EventType.EquipmentLost:
                    return EventType.ValWatchdogEvent;
                case EventType.EquipmentOutOfService:
                    return EventType.ValWatchdogOutOfService;
                case EventType.EquipmentActive:
                    return EventType.ValEquipmentStateActivated;
                case EventType.EquipmentInActive:
                    return EventType.ValEquipmentStateDeactivated;
                case EventType.EquipmentOptionalOffline:
                    return EventType.ValEquipStateOffline;
                case EventType.EquipmentCommunicationError:
                    return EventType.ValWatchdogOnline;
                default:
                    return eventType;
            }
        }

        /// <summary>
        /// Listener rows always use ExternalEventListenerState and the plain Name, whatever the
        /// resource type is.
        /// </summary>
        private ResourceItem GetExternalResourceItem(ResourceVm resourceVm)
        {
            return new ExternalEventItem()
            {
                ResourceId = resourceVm.Id,
                EventName = SelectedEvent.Item.EventDisplayText,
                EventType = (EventType)SelectedEvent.Item.EventCode,
                SourceType = SourceType.ExternalEventListenerState,
                Name = resourceVm.Name,
                ParentVm = SelectedEvent,
                SelectResourceItemCommand = SelectResourceItemCommand
            };
        }

        /// <summary>
        /// Source type comes only from parsing the resource type name, with no event-code
        /// overrides. EventName here comes from Item.EventName, while the other row builders use
        /// EventDisplayText.
        /// </summary>
        private ResourceItem GetResourceActiveItem(ResourceVm resourceVm, bool isActivated)
        {
            Enum.TryParse<SourceType>(resourceVm.ResourceModel.ResourceType.ToString(), true, out var sourceType);

            return new ResourceActiveItem()
            {
                ResourceId = resourceVm.Id,
                EventName = SelectedEvent.Item.EventName,
                EventType = (EventType)SelectedEvent.Item.EventCode,
                SourceType = sourceType,
                Name = resourceVm.Name,
                ParentVm = SelectedEvent,
                SelectResourceItemCommand = SelectResourceItemCommand
            };
        }

        /// <summary>
        /// Runs the visitor's filter pass on the UI dispatcher. Because the lambda is async, Invoke
        /// returns once it reaches its first await, not when filtering finishes.
        /// </summary>
        private void MarkAndApply()
        {
            Application.Current?.Dispatcher?.Invoke(async () =>
            {
                await _collectionViewVisitor?.MarkAndApply();
            });
        }

        /// <summary>
        /// A blank filter keeps every row; otherwise the row is kept when its Name contains the
        /// trimmed text, ignoring case. For example, the filter " cam " keeps "Lobby Camera".
        /// </summary>
        private bool IsValid(ResourceItem vm)
        {
            return string.IsNullOrWhiteSpace(FilterText) || vm.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears the extra-data and advanced-filter flags so they do not carry over from the
        /// previous event. Any exception while building the rows is caught and ignored, leaving the
        /// previous ResourceCollection in place.
        /// </summary>
        private void LoadDataOnEventChange()
        {
            try
            {
                ShowExtraData = false;
                ShowAdvancedFilter = false;

                if (SelectedEvent != null)
                {
                    PopulateResourcesAsPerEvent();
                }
            }
            catch (Exception e)
            {
            }
        }


        #endregion Methods

        /// <summary>
        /// Disposes the subscriptions before clearing _resources, so no stream callback can refill
        /// it afterwards. Clearing SelectedResourceItemList still raises OnCollectionChangeAction.
        /// </summary>
        public override void Dispose()
        {
            _disposables?.Dispose();
            _resources?.Clear();
            ResourceCollection?.Clear();
            SelectedResourceItemList.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Lets each event reset its own state, then clears ResourceCollection in place without
        /// going through its setter, and empties the selection.
        /// </summary>
        internal void ResetState()
        {
            EventList?.ForEach(v => v.ResetState());

            ResourceCollection.Clear();
            SelectedResourceItemList.Clear();
        }
    }
}
