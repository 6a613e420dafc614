/*
 * Builds the lists of NVRs and application servers (including remote agents) that a user picks
 * from for log collection, and reports which ones were chosen. NetworkDevicesVm.LoadModel clears
 * any earlier items, creates one item view model per device, and subscribes to each item's
 * property changes. Whenever an item's selection changes, AnySelected is recomputed and an error
 * is flagged if nothing is selected. GetModel reads the chosen ids back, Reset deselects
 * everything, and Unload detaches handlers and clears both lists. Each item records its starting
 * IsSelected in RegisterProp so the change tracker can tell whether the user altered it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using Prism.Services.Dialogs;
using Dravavik.Common.Contracts;
using Dravavik.Common.Extensions;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;


namespace Dravavik.Configuration.ViewModels.Maintenance.LogCollection
{
    /// <summary>
    /// Keeps AnySelected and the error state in step with the IsSelected values of every item in
    /// the two lists.
    /// </summary>
    public class NetworkDevicesVm : ChangeNotifier
    {
        private readonly IResourceNotificationService _resourceNotificationService;
        private readonly IAppVersionHandler _appVersionHandler;
        private readonly IDisposable _disposable;
        /// <summary>
        /// Ids chosen earlier. When this is null, app servers start selected and NVRs start
        /// unselected.
        /// </summary>
        private List<Guid> _selectedAdvancedLogModeServers;
        private List<Nvr> _nvrs = new List<Nvr>();
        private ObservableCollection<AppServerInfoVm> _applicationServersList = new ObservableCollection<AppServerInfoVm>();
        private ObservableCollection<NvrItemVm> _nvrsList= new ObservableCollection<NvrItemVm>();
        /// <summary>
        /// When true, every item starts selected whatever the id list holds.
        /// </summary>
        private bool _isAllSelectLog;
        private AppServerInfo _appServerInfo;
        private bool _anySelected;

        public NetworkDevicesVm(IResourceNotificationService resourceNotificationService, IAppVersionHandler appVersionHandler)
        {
            _resourceNotificationService = resourceNotificationService;
            _appVersionHandler = appVersionHandler;
            TrackErrors = true;
        }

        public ObservableCollection<AppServerInfoVm> ApplicationServersList
        {
            get { return _applicationServersList; }
            set { SetProperty(ref _applicationServersList, value); }
        }
        public ObservableCollection<NvrItemVm> NvrsList
        {
            get { return _nvrsList; }
            set { SetProperty(ref _nvrsList, value); }
        }

        public bool AnySelected
        {
            get { return _anySelected; }
            set { SetProperty(ref _anySelected, value); }
        }
        public override void Dispose()
        {
            _disposable?.Dispose();
            base.Dispose();
        }
        
        /// <summary>
        /// Unload runs first so old items lose their handlers. The fields must be set before
        /// LoadNvr and LoadAppServer, because both read them. AnySelected is computed here because
        /// each item gets IsSelected in its initializer, before the handler is attached, so loading
        /// raises no selection event.
        /// </summary>
        public void LoadModel(List<Nvr> nvrs,List<RasAgentInfo> rasAgents, IReadOnlyList<AppServer> appServers,  List<Guid> selectedAdvancedLogModeServers,bool isSelectAllLogServers = false)
        {
            Unload();
            _nvrs = nvrs;
            _selectedAdvancedLogModeServers = selectedAdvancedLogModeServers;
            _isAllSelectLog = isSelectAllLogServers;
            LoadNvr(nvrs);
            LoadAppServer(rasAgents, appServers);
            AnySelected = NvrsList.Any(k=>k.IsSelected) || ApplicationServersList.Any(k=>k.IsSelected);
            SetError(!AnySelected);
        }

        public void LoadAppServer(List<RasAgentInfo> rasAgents,IReadOnlyList<AppServer> appServers)
        {
            ClearServerList();
            // Only app servers with SyncSetting pass the filter. RAS agents are appended
            // afterwards and are not filtered.
            var applicationServers =
                GetAppServerInfo(rasAgents, appServers.Where(v => v.SyncSetting).ToList()).Select(v =>
                {
                    // With a null id list, `?? true` selects the server. For example, with the
                    // list null and all-select off, every server starts selected.
                    AppServerInfoVm appServerVm = new AppServerInfoVm{ IsSelected = _isAllSelectLog || (_selectedAdvancedLogModeServers?.Any(s=>s.Equals(v.Id))??true)};
                    // Subscribing before LoadModel does no harm: LoadModel changes only
                    // DisplayName, which the handler ignores.
                    appServerVm.PropertyChanged += ItemVm_PropertyChanged;
                    // LoadModel calls RegisterProp, which captures the initializer's IsSelected as
                    // the unchanged baseline.
                    appServerVm.LoadModel(v);
                    RegisterObject(appServerVm);
                    return appServerVm;
                }).ToList();
            ApplicationServersList.AddRange(applicationServers);
        }

        public void LoadNvr(List<Nvr> nvrs)
        {
            ClearNvrList();
            List<NvrItemVm> nvrItems = nvrs.Select(v =>
                                        {
                                            // Unlike the servers, a null list gives false here.
                                            // For example, with the list [A], NVR A starts
                                            // selected and NVR B does not.
                                            NvrItemVm nvrVm = new() {IsSelected = _isAllSelectLog || (_selectedAdvancedLogModeServers?.Any(s => s.Equals(v.Id)) ?? false)};
                                            nvrVm.LoadModel(v);
                                            nvrVm.PropertyChanged += ItemVm_PropertyChanged;
                                            RegisterObject(nvrVm);
                                            return nvrVm;
                                        }).ToList();
            if (nvrItems!=null && nvrItems.Any())
            {
                // Sorting by DisplayName ("host - name") groups NVRs by host first. App servers
                // keep their input order.
                NvrsList.AddRange(nvrItems.OrderBy(v=>v.DisplayName).ToList());
            }
            
        }

        /// <summary>
        /// Each IsSelected change fires ItemVm_PropertyChanged, which drives AnySelected to false.
        /// SetError(true) then also covers empty lists, where no event fires, before the dirty and
        /// change status are cleared.
        /// </summary>
        public void Reset()
        {
            foreach (NvrItemVm nvrVm in NvrsList)
            {
                nvrVm.IsSelected = false;
            }

            foreach (AppServerInfoVm appServerVm in ApplicationServersList)
            {
                appServerVm.IsSelected = false;
            }
            SetError(true);
            SetDirty(false);
            ResetChangeStatus();
        }
        /// <summary>
        /// Handlers are detached before the lists are cleared, so removed items can no longer
        /// update AnySelected.
        /// </summary>
        public void Unload()
        {
            ClearRegistries();
            ResetChangeStatus();
            ClearNvrList();
            ClearServerList();
        }

        private void ClearServerList()
        {
            foreach (AppServerInfoVm appServerInfoVm in ApplicationServersList)
            {
                appServerInfoVm.PropertyChanged -= ItemVm_PropertyChanged;
            }
            ApplicationServersList.Clear();
            
        }

        private void ClearNvrList()
        {
            foreach (NvrItemVm nvrItemVm in NvrsList)
            {
                nvrItemVm.PropertyChanged -= ItemVm_PropertyChanged;
            }
            NvrsList.Clear();
        }

        /// <summary>
        /// Resets every item's baseline so that its current IsSelected counts as unchanged.
        /// </summary>
        public void RegisterProp()
        {
            foreach (NvrItemVm nvrItemVm in NvrsList)
            {
                nvrItemVm.RegisterProp();
            }

            foreach (AppServerInfoVm appServerInfoVm in ApplicationServersList)
            {
                appServerInfoVm.RegisterProp();
            }
           
        }

        /// <summary>
        /// Each agent becomes an AppServer named "ServerType-Host"; a null EndPoint gives
        /// "ServerType-". A null agent list returns just the app servers.
        /// </summary>
        private List<AppServer> GetAppServerInfo(List<RasAgentInfo> rasAgents,IReadOnlyList<AppServer> appServers)
        {
            var allServers = appServers.ToList();
            var agentServers = rasAgents?.Select(x => new AppServer { Id = x.Id, Name = $"{x.ServerType}-{x.EndPoint?.Host}" }).ToList();
            if (agentServers != null)
            {
                allServers = allServers.Concat(agentServers).ToList();
            }
            return allServers;
        }
        private void ItemVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields "IsSelected", the InfoItemVm property, so this also matches NVR items.
            if (e.PropertyName == nameof(AppServerInfoVm.IsSelected))
            {
                AnySelected = NvrsList.Any(k=>k.IsSelected) || ApplicationServersList.Any(k=>k.IsSelected);
                SetError(!AnySelected);
            }
        }

        /// <summary>
        /// With allItems set, every listed id is returned whether selected or not. NVR ids come
        /// first, then server ids, and an id present in both lists appears twice.
        /// </summary>
        internal List<Guid> GetModel(bool allItems = false)
        {
            List<Guid> items = new List<Guid>();
            if (allItems)
            {
                items.AddRange(NvrsList.Select(n => n.Id).ToList());
                items.AddRange(ApplicationServersList.Select(n => n.Id).ToList());
            }
            else
            {
                items.AddRange(NvrsList.Where(l => l.IsSelected).Select(n => n.Id).ToList());
                items.AddRange(ApplicationServersList.Where(l => l.IsSelected).Select(n => n.Id));
            }
            return items;
        }

        /// <summary>
        /// Only the NVR list is searched, so a server id returns false.
        /// </summary>
        internal bool IsNvr(Guid id)
        {
            return NvrsList.Any(n => n.Id==id );
        }
    }

    public class AppServerInfoVm : InfoItemVm
    {
        public void LoadModel(AppServer appServerInfo)
        {
            Name = appServerInfo.Name;
            Id = appServerInfo.Id;
            DisplayName = Name;
            RegisterProp();
        }
    }

    /// <summary>
    /// Base for both item kinds: a display label, a selection flag, and tracking of whether that
    /// flag has moved from its registered value.
    /// </summary>
    public class InfoItemVm : ChangeNotifier
    {
        private string _displayName;
        private bool _isSelected;

        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public string Name { get; set; }
        public Guid Id { get; set; }

        public void RegisterProp()
        {
            // The value is copied into a local so the lambda compares against the state at
            // registration time. Toggling IsSelected twice makes the item report unchanged again.
            var initIsSelected = IsSelected;
            RegisterProp(nameof(IsSelected), () => initIsSelected != IsSelected);
        }

        
    }
    public class NvrItemVm : InfoItemVm
    {
        public void LoadModel(Nvr nvr)
        {
            Id = nvr.Id;
            Name = nvr.Name;
            // A null EndPoint leaves the host part empty, giving " - Name".
            DisplayName = $"{nvr.EndPoint?.Host} - {Name}";
            RegisterProp();
        }
    }
}
