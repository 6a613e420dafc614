/*
 * Turns incoming system events into alarm views: it plays a chime, picks a grid layout and places
 * the event's resources into tiles. ProcessEvent is the entry point. It resolves the source
 * resource and parses the list of resource ids from the event payload. It then picks a layout
 * through GetAlarmLayout, which tries the current layout, a shrunk one or a freshly sized one.
 * CalculateMap pairs resources with tile numbers, and the new ResourceStates go to
 * AddAlarmResource. One TabContentVmState instance is reused and rewritten by every placement.
 * IsAlarmMonitor changes the layout choice, resource lifespans, what GetState persists and the
 * header text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using ResourceKeys = Dravavik.Monitoring.Constants.ResourceKeys;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Persistence;
using Prism.Events;

namespace Dravavik.Monitoring.ViewModels
{
    /// <summary>
    /// Tab content that fills its grid from alarm events rather than from user actions. Resource
    /// moves are blocked on both the main grid and the audio grid.
    /// </summary>
    public class TabAlarmContentVm : TabContentLayoutVm
    {
        private const string TILE_NUMBER = "TileNumber";
        private const string MONITOR_ID = "MonitorId";
        /// <summary>
        /// Lifespan given to non-map resources placed or refreshed on an alarm monitor.
        /// </summary>
        private const int ResourceLifeSpan = 30000;
        public const string Layout1X1 = "1x1";
        public const string Layout2X2 = "2x2";
        public const string Layout3X3 = "3x3";
        public const string Layout4X4 = "4x4";

        private readonly IChimeService _chimeService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISystemLogger _logger;
        private readonly AlarmNotification _alarmNotification;
        /// <summary>
        /// Mirrors the user's play-sound-with-new-event setting. It stays true until the settings
        /// stream says otherwise, and it also falls back to true when the settings or the flag are
        /// missing.
        /// </summary>
        private bool _alarmNotificationEnabled = true;

        /// <summary>
        /// Shared state rewritten by AddAlarmResource on every event and cleared in Dispose. It
        /// starts with one empty resource state.
        /// </summary>
        private readonly TabContentVmState _tabContentState = new()
        {
            GridVmState = new()
            {
                ResourceStates = [new()]
            }
        };
        /// <summary>
        /// Time of the previous event. MinValue makes the first event count as more than 30 seconds
        /// after the last one, so the first layout choice takes the reducing path.
        /// </summary>
        private DateTime _eventTime = DateTime.MinValue;

        public TabAlarmContentVm(IUserSettingsService userSettingsService,
            IDialogService dialogService, IResourceService resourceService, IEventAggregator eventAggregator,
            IAuthZService authZService,
            IChimeService chimeService,
            AlarmNotification alarmNotification,
            IVmdcMonitoringService vmdcMonitoringService)
            : base(dialogService, resourceService, authZService, vmdcMonitoringService)
        {
            _logger = _loggerFactory.GetSystemLogger(ModuleName);
            _alarmNotification = alarmNotification;
            // Lets the alarm notification bring this tab to the front through RaiseActivateEvent.
            _alarmNotification.SwitchToAlarmTab += _alarmNotification_SwitchToAlarmTab;
            _chimeService = chimeService;
            _eventAggregator = eventAggregator;
            IsAlarmsTab = true;
            BlockResourceMove = true;
            AudioGridVm.BlockResourceMove = BlockResourceMove;

            userSettingsService.UserSettingsStream
                .Subscribe(v => _alarmNotificationEnabled = v?.LocalSettings?.IsPlaySoundWithNewEvent ?? true);
        }

        /// <summary>
        /// Only an alarm monitor persists a state. It saves just the layout taken from the
        /// monitor's layout setting, with no resource states, so tiles are not restored. Other tabs
        /// return null.
        /// </summary>
        public override TabContentVmState GetState()
        {
            if (!IsAlarmMonitor)
            {
                return null;
            }
            var current = VmdcVmsRescuer.GetLayoutType(MonitorInfoResponse?.LayoutSetting);
            var result = new GridVmState()
            {
                TemplateKey = current,
                ResourceStates = [],
            };
            return new TabContentVmState
            {
                GridVmState = result,
            };
        }

        protected override void OnRunContextChanged()
        {
        }

        private void _alarmNotification_SwitchToAlarmTab()
        {
            RaiseActivateEvent();
        }

        /// <summary>
        /// The steps run in order: lookup, parse, notify, choose a layout, map tiles, then load.
        /// Each early return happens before any chime, so an unknown source or an empty resource
        /// list produces no alarm.
        /// </summary>
        public async Task ProcessEvent(SystemEvent eventData)
        {
            if (eventData is null)
            {
                return;
            }
            try
            {
                var resource = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == eventData.SourceId);
                if (resource is null)
                {
                    return;
                }
                var resources = GetResources(eventData);
                if (!resources.Any())
                {
                    return;
                }
                // The chime and notification fire before any layout work, so they happen even if
                // the placement below fails.
                NotifyAlarm();
                var beginning = GetTileBeginIndex(eventData);
                var desiredTemplateKey = GetAlarmLayout(beginning, resources.Count, eventData);
                List<(string, int)> map;
                if (GridVm is null)
                {
                    // With no grid yet, the layout is selected first and the code awaits its load.
                    // If GridVm is still null after selection, it waits a fixed 500 ms instead.
                    // The map is built only afterwards, because CalculateMap reads the grid's
                    // containers.
                    HandleSelectLayout(new SelectLayoutCommand() { LayoutKey = desiredTemplateKey }, "Skip");
                    if (GridVm is not null)
                    {
                        await GridVm.IsLayoutLoaded;
                    }
                    else
                    {
                        await Task.Delay(500);
                    }
                    map = CalculateMap(desiredTemplateKey, resources, beginning);
                }
                else
                {
                    // Here the map is computed from the containers shown before any layout switch.
                    // Only an alarm monitor keeps its grid when the template already matches; any
                    // other tab reselects the layout on every event.
                    map = CalculateMap(desiredTemplateKey, resources, beginning);
                    if ((IsAlarmMonitor && GridVm.TemplateKey != desiredTemplateKey) || !IsAlarmMonitor)
                    {
                        HandleSelectLayout(new SelectLayoutCommand() { LayoutKey = desiredTemplateKey }, "Skip");
                        await GridVm.IsLayoutLoaded;
                    }
                }
                List<ResourceState> resList = [];
                // item1 is a resource id string and item2 a 1-based tile number. If the tile
                // already shows the same resource, an alarm monitor only refreshes its lifespan,
                // and other tabs leave it as is. Failures for one entry are swallowed so the rest
                // still load.
                foreach (var (item1, item2) in map)
                {
                    try
                    {
                        resource = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id.ToString() == item1);
                        if (resource is not null)
                        {
                            var vm = GetContainerIfAlreadyRendering(item2, resource);
                            if (vm is not null)
                            {
                                if (!IsAlarmMonitor)
                                {
                                    continue;
                                }
                                vm.LoadState(new ResourceState() { LifeSpan = ResourceLifeSpan });
                            }
                            else
                            {
                                resList.Add(GetResourceState(item2, resource));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                if (resList.Any())
                {
                    AddAlarmResource(eventData, desiredTemplateKey, resList);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Please increase render delay", ex);
            }
        }

        /// <summary>
        /// Builds the state for one tile. The resource type is parsed by name into SourceType,
        /// ignoring case, and a failed parse leaves the default. Map types set HasContainer on the
        /// shared grid state, so the last resource processed decides that flag. Other types get the
        /// fixed lifespan only on an alarm monitor.
        /// </summary>
        private ResourceState GetResourceState(int targetTile, ResourceModel newRes)
        {
            Enum.TryParse(newRes.ResourceType.ToString(), true, out SourceType resType);
            var res = new ResourceState()
            {
                Id = newRes.Id,
                SourceType = resType,
                TileNumber = targetTile
            };
            var hasContainer = newRes.ResourceType is ResourceType.MapPinned or ResourceType.Map;
            _tabContentState.GridVmState.HasContainer = hasContainer;
            if (!hasContainer && IsAlarmMonitor)
            {
                res.LifeSpan = ResourceLifeSpan;
            }
            return res;
        }
        /// <summary>
        /// Reads the event object's JSON and takes the string values of the children of its last
        /// token as resource ids. A leading null entry stands for the event's own SourceId. A blank
        /// payload or any parse error gives an empty list, which stops ProcessEvent early.
        /// </summary>
        private static List<string> GetResources(SystemEvent eventData)
        {
            try
            {
                var vmJson = eventData.GetObject()?.Value;
                if (!string.IsNullOrWhiteSpace(vmJson))
                {
                    var sourceIds = JToken.Parse(vmJson).Last.Children().Values<string>().ToList();
                    if (sourceIds.Any() && sourceIds[0] is null)
                    {
                        return [eventData.SourceId.ToString()];
                    }
                    return sourceIds;
                }

            }
            catch (Exception)
            {
            }
            return [];
        }
        private void NotifyAlarm()
        {
            // The sound obeys the user setting; the notification itself is always raised.
            if (_alarmNotificationEnabled)
            {
                _chimeService.Play(ChimeType.Alarm);
            }
            _alarmNotification.Notify();
        }

        /// <summary>
        /// Replaces the shared state with the new layout and tiles. If no video or recording tile
        /// is involved and a grid exists, each target tile's current resource is disposed and the
        /// grid reloads in place. Otherwise the whole view is torn down and the full tab state is
        /// reloaded.
        /// </summary>
        private void AddAlarmResource(SystemEvent eventData, string layout, List<ResourceState> resList)
        {
            _tabContentState.GridVmState.TemplateKey = layout;
            _tabContentState.GridVmState.ResourceStates.Clear();
            _tabContentState.GridVmState.ResourceStates = resList;

            var hasPlaybackTile = resList.Any(v =>
                v.SourceType is SourceType.VideoSource or SourceType.RecordingArea);

            if (!hasPlaybackTile && GridVm is not null)
            {
                resList.ForEach(v =>
                {
                    // TileNumber is 1-based, so tile 3 disposes container index 2. Tiles beyond
                    // the current collection are skipped.
                    if (GridVm.ResourceContainerVmCollection.Count >= v.TileNumber)
                        GridVm.ResourceContainerVmCollection[v.TileNumber - 1].DisposeResource();
                });
                GridVm.LoadState(_tabContentState.GridVmState);
                Header = ResourceKeys.View;

            }
            else
            {
                DisposeExistingView(-1);
                LoadState(_tabContentState);
            }
            // True when the event carries no MonitorId. Only then, on a tab that is not an alarm
            // monitor and has no playback tile, is the header switched to the alarms title.
            var sourceMonitor = string.IsNullOrWhiteSpace(eventData.GetKeyValue(MONITOR_ID)?.Value);
            if (!IsAlarmMonitor & sourceMonitor && !hasPlaybackTile)
            {
                Header = ResourceKeys.AlarmsTab;
            }
        }

        /// <summary>
        /// Returns the tile's container only when it already shows the same resource, matched by id
        /// or by a case-insensitive name. Tile 0 or less is read as the first container, and a tile
        /// beyond the collection yields null.
        /// </summary>
        private ResourceContainerVm GetContainerIfAlreadyRendering(int tile, ResourceModel resourceModel)
        {
            ResourceContainerVm resourceContainerVm = null;
            ResourceModel resModel = null;
            if (GridVm is not null && GridVm.ResourceContainerVmCollection.Any() &&
                GridVm.ResourceContainerVmCollection.Count >= tile)
            {
                resourceContainerVm = GridVm.ResourceContainerVmCollection[tile <= 0 ? 0 : tile - 1];
                resModel = (resourceContainerVm.ResourceVm as ResourceVm)?.ResourceModel;
            }
            if (resModel is not null)
            {
                return (resModel.Id == resourceModel.Id || string.Equals(resModel.Name, resourceModel.Name, StringComparison.OrdinalIgnoreCase)) ? resourceContainerVm : null;
            }
            return null;
        }

        private int GetTargetTile(int desiredTile)
        {
            var result = 1;
            if (desiredTile == 0)
            {
                if (GridVm is not null)
                {
                    for (int i = 0; i < GridVm.ResourceContainerVmCollection.Count; i++)
                    {
                        if (GridVm.ResourceContainerVmCollection[i].ResourceVm is null)
                        {
                            result = i + 1;
                            break;
                        }
                    }
                }
            }
            else
            {
                result = desiredTile;
            }
            return result;
        }

        private const int AlarmMonitorTimeThresholdInSeconds = 30;


        /// <summary>
        /// Picks a template key for placing desiredTileCount resources starting at tile beginning,
        /// where 0 means the first free tile. If more than 30 seconds have passed since the
        /// previous event, the grid may shrink through GetReducingLayout. Otherwise the current
        /// layout is kept while it fits. When neither fits, GetAccommodatingLayout sizes a fresh
        /// grid. An alarm monitor with auto layout off always uses its configured layout, or 1x1 if
        /// none is set.
        /// </summary>
        private string GetAlarmLayout(int beginning, int desiredTileCount, SystemEvent eventData)
        {
            var isMonitorEvent = GetEntityNumber(eventData, MONITOR_ID);
            var cleanupRequired = DateTime.Now.Subtract(_eventTime).TotalSeconds > AlarmMonitorTimeThresholdInSeconds;
            _eventTime = DateTime.Now;
            if (!IsAlarmMonitor)
            {
                // Example: beginning 3 with 2 resources gives total 5. If neither the current nor
                // a reduced layout fits, this gives Basic_Layout_6.
                var total = beginning + desiredTileCount;
                var sizingLayout = cleanupRequired ? GetReducingLayout(total, beginning) : GetCurrentLayout(total, beginning);
                sizingLayout ??= GetAccommodatingLayout(total);
                return sizingLayout;
            }
            if (MonitorInfoResponse?.IsAutoLayout == false)
            {
                return VmdcVmsRescuer.GetLayoutType(MonitorInfoResponse?.LayoutSetting ?? Layout1X1);
            }
            if (GridVm is not null && GridVm.ResourceContainerVmCollection.Any())
            {
                if (beginning == 0)
                {
                    if (desiredTileCount == 1)
                    {
                        var sizingLayout = cleanupRequired ? GetReducingLayout(1, beginning) : GetCurrentLayout(1, beginning);
                        sizingLayout ??= GetAccommodatingLayout(GridVm.ResourceContainerVmCollection.Count + 1);
                        return sizingLayout;
                    }
                    // Empty cells minus needed cells. A negative value is the shortfall: 4
                    // containers with 1 empty and 3 needed give -2, so the fallback sizes for 6
                    // and gets Basic_Layout_6.
                    var tileNumber = GridVm.ResourceContainerVmCollection.Count(v => v.ResourceVm is null) - desiredTileCount;
                    {
                        var sizingLayout = cleanupRequired ? GetReducingLayout(desiredTileCount, beginning) : GetCurrentLayout(desiredTileCount, beginning);

                        sizingLayout ??= GetAccommodatingLayout(GridVm.ResourceContainerVmCollection.Count + Math.Abs(tileNumber));
                        return sizingLayout;
                    }
                }

                {
                    var sizingLayout = cleanupRequired ? GetReducingLayout(desiredTileCount, beginning) : GetCurrentLayout(desiredTileCount, beginning);
                    sizingLayout ??= GetAccommodatingLayout(beginning + desiredTileCount);
                    return sizingLayout;
                }
            }

            // With no grid or no containers yet, the layout is sized purely from the requested
            // tiles.
            return GetAccommodatingLayout(beginning == 0 ? desiredTileCount : beginning + desiredTileCount);
        }

        /// <summary>
        /// Keeps the current template when it fits. With a start tile, the collection must reach
        /// beginning + tileCount; otherwise enough empty containers must exist. Returns null when
        /// it does not fit or there is no grid.
        /// </summary>
        private string GetCurrentLayout(int tileCount, int beginning)
        {
            if (GridVm == null) return null;

            if (beginning != 0)
            {
                if (GridVm.ResourceContainerVmCollection.Count < (beginning + tileCount))
                {
                    return null;
                }
            }
            else
            {
                if (GridVm.ResourceContainerVmCollection.Count(v => v.ResourceVm is null) < tileCount)
                {
                    return null;
                }
            }
            return GridVm.TemplateKey;
        }

        /// <summary>
        /// With a start tile, resources go to consecutive tiles from beginning: beginning 3 and two
        /// ids give (id0,3),(id1,4). With beginning 0, occupied containers are skipped, and empty
        /// or not yet created cells up to the layout's capacity take the resources in order. This
        /// path relies on GridVm being set.
        /// </summary>
        private List<(string, int)> CalculateMap(string layout, List<string> resources, int beginning)
        {
            var capacity = LayoutHelper.GetCellCount(layout);
            List<(string, int)> map = [];
            if (beginning != 0)
            {
                map.AddRange(resources.Select((t, i) => (t, i + beginning)).ToList());
                return map;
            }
            var resIndex = 0;
            var resCount = resources.Count;
            // Example: capacity 4 and two containers, the first occupied, with two ids. Index 0 is
            // skipped, index 1 gets (id0,2), and index 2 lies past the collection and gets
            // (id1,3). The loop then stops.
            for (var index = 0; index < capacity; index++)
            {
                if (GridVm.ResourceContainerVmCollection.Count > index)
                {
                    if (GridVm.ResourceContainerVmCollection[index].ResourceVm is not null)
                        continue;
                    map.Add((resources[resIndex++], index + 1));
                    if (resIndex < resCount)
                        continue;
                    break;
                }
                map.Add((resources[resIndex++], index + 1));
                if (resIndex >= resCount)
                {
                    break;
                }
            }
            // A non-zero resIndex means at least one free cell was found, so that partial or full
            // map is final.
            if (resIndex != 0)
            {
                return map;
            }
            // No free cell: either overwrite tiles 1..capacity in order, or, with fewer resources
            // than cells, reuse the containers whose resource was added earliest.
            if (resources.Count >= capacity)
            {
                for (var index = 0; index < capacity; index++)
                {
                    map.Add((resources[resIndex++], index + 1));
                }
            }
            else
            {
                foreach (var v in GridVm.ResourceContainerVmCollection.OrderBy(v => v.ResourceVmAddedOn).ToList())
                {
                    var index = GridVm.ResourceContainerVmCollection.IndexOf(v);
                    map.Add((resources[resIndex++], index + 1));
                    if (resIndex >= resCount) break;
                }
            }
            return map;
        }

        /// <summary>
        /// Chooses a possibly smaller layout that still keeps every occupied tile. With a start
        /// tile, a target past the current capacity gives null and an exact fit keeps the current
        /// key. Otherwise the layout is sized for the larger of the last occupied tile and
        /// beginning + tileCount. Example: beginning 2 and tileCount 1 give 3, and a last occupied
        /// tile of 5 then gives Basic_Layout_6.
        /// </summary>
        private string GetReducingLayout(int tileCount, int beginning)
        {
            if (GridVm == null) return null;

            if (beginning != 0)
            {
                var currentCapacity = LayoutHelper.GetCellCount(GridVm.TemplateKey);
                var toHave = beginning + tileCount;
                if (toHave > currentCapacity)
                {
                    return null;
                }
                if (toHave == currentCapacity)
                {
                    return GridVm.TemplateKey;
                }
                var lastConfigured = 0;
                for (var index = 0; index < GridVm.ResourceContainerVmCollection.Count; index++)
                    if (GridVm.ResourceContainerVmCollection[index].ResourceVm is not null)
                        lastConfigured = index + 1;
                return GetAccommodatingLayout(lastConfigured >= toHave ? lastConfigured : toHave);
            }
            // Cells needed = new tiles + occupied tiles. The loop records the last occupied
            // 1-based position and uses up tileCount for each empty cell. Example: four containers
            // with tiles 1 and 3 occupied and one new tile give need 3 and last 3, so
            // Basic_Layout_4 is chosen. A still-positive tileCount means too few empty cells, so
            // it returns null.
            var toHaveCapacity = tileCount + GridVm.ResourceContainerVmCollection.Count(v => v.ResourceVm is not null);
            var lastIndex = 0;
            for (var index = 0; index < GridVm.ResourceContainerVmCollection.Count; index++)
                if (GridVm.ResourceContainerVmCollection[index].ResourceVm is not null)
                    lastIndex = index + 1;
                else
                    tileCount--;
            return tileCount > 0 ? null : GetAccommodatingLayout(lastIndex >= toHaveCapacity ? lastIndex : toHaveCapacity);
        }

        private string GetResourceName(Guid sourceId)
        {
            return _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == sourceId)?.Name ?? string.Empty;
        }

        public override bool AccomodateResource(ResourceActionModel resourceActionModel)
        {
            return false;
        }

        /// <summary>
        /// A positive tile is 1-based and disposes just that container. Zero or negative tears down
        /// the whole view and clears the icon.
        /// </summary>
        private void DisposeExistingView(int tileToDispose)
        {
            if (tileToDispose > 0)
            {
                GridVm?.DisposeResourceAt(tileToDispose - 1);
                return;
            }
            DoCleanUp();
            IconKey = null;
        }


        /// <summary>
        /// Tears down the view, empties the shared resource states and announces that the alarm
        /// view closed.
        /// </summary>
        public override void Dispose()
        {
            DisposeExistingView(-1);
            _tabContentState.GridVmState.ResourceStates.Clear();
            _eventAggregator.GetEvent<AlarmViewClosedEvent>().Publish();
        }

        /// <summary>
        /// Auto layout, or missing monitor info, always starts at the first free tile (0).
        /// Otherwise the event's TileNumber is used, and an unparsable value (-1) is treated as 0.
        /// </summary>
        private int GetTileBeginIndex(SystemEvent eventData)
        {
            if (MonitorInfoResponse?.IsAutoLayout ?? true)
                return 0;
            var tileBegin = GetEntityNumber(eventData, TILE_NUMBER);
            return tileBegin < 0 ? 0 : tileBegin;
        }

        /// <summary>
        /// Missing or blank key gives 0, a non-numeric value gives -1, and anything else gives the
        /// parsed integer.
        /// </summary>
        private int GetEntityNumber(SystemEvent eventData, string entityName)
        {
            var monitorIdValue = eventData.GetKeyValue(entityName)?.Value;
            var numericValue = 0;
            if (!string.IsNullOrWhiteSpace(monitorIdValue) &&
                !int.TryParse(monitorIdValue, out numericValue))
            {
                return -1;
            }
            return numericValue;
        }

        /// <summary>
        /// Smallest grid holding the given tile count: 0–1 gives Basic_Layout_1, 2–4
        /// Basic_Layout_4, 5–6 Basic_Layout_6, 7–9 Basic_Layout_9, 10–16 Basic_Layout_16, 17–25
        /// Basic_Layout_25, and anything larger Basic_Layout_36.
        /// </summary>
        private static string GetAccommodatingLayout(int tile) =>
            tile switch
            {
                < 2 => LayoutTemplateKeys.Basic_Layout_1,
                < 5 => LayoutTemplateKeys.Basic_Layout_4,
                < 7 => LayoutTemplateKeys.Basic_Layout_6,
                < 10 => LayoutTemplateKeys.Basic_Layout_9,
                < 17 => LayoutTemplateKeys.Basic_Layout_16,
                < 26 => LayoutTemplateKeys.Basic_Layout_25,
                _ => LayoutTemplateKeys.Basic_Layout_36
            };

        private int GetCapacity(string layout) =>
            layout switch
            {
                LayoutTemplateKeys.Basic_Layout_1 => 1,
                LayoutTemplateKeys.Basic_Layout_4 => 4,
                LayoutTemplateKeys.Basic_Layout_6 => 6,
                LayoutTemplateKeys.Basic_Layout_9 => 9,
                LayoutTemplateKeys.Basic_Layout_16 => 16,
                LayoutTemplateKeys.Basic_Layout_25 => 25,
                _ => 36
            };
    }

    public class BUlkAlarmData
    {
        public string Name { get; set; }
        public List<Guid> Data { get; set; }
    }
}
