/*
 * Shows internet gateway health as a table of rows plus a gateway summary tile. LoadModel fetches
 * the gateways once to fill a map from gateway Id to a "host-name" label. It then subscribes to
 * gateway create and delete updates, which keep that map current and drop the rows of deleted
 * gateways. It also subscribes to gateway health snapshots, which rebuild all rows and use the map
 * for their names. Because LoadModel runs from the constructor without being awaited, both
 * subscriptions start only after the fetch ends.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.ViewModels.Home;
using Dravavik.Dashboard.ViewModels.InternetGateway.Health;

namespace Dravavik.Dashboard.ViewModels.InternetGateway
{
    public class GatewayVm : ContentVm
    {
        private readonly IInternetGatewayHealthService _internetGatewayHealthService;
        private readonly IDashboardNotificationService _dashboardNotificationService;
        private ObservableCollection<InternetGatewayModel> _internetGatewayHealth;
        public TileVm TileVm { get; set; }

        public GatewayVm(IWebApiClient webApiClient, IDashboardNotificationService dashboardNotificationService,
            IResourceService resourceService, IDashboardService dashboardService,
            INavigationService navigationService, IInternetGatewayHealthService internetGatewayHealthService)
        {
            Order = 5;
            DisplayName = "Internet Gateways";
            ContentType = Dravavik.Dashboard.ViewModels.ContentType.Gateway;
            IconKey = IconKeys.InternetGatewaysIcon;
            _internetGatewayHealthService = internetGatewayHealthService;
            _dashboardNotificationService = dashboardNotificationService;
            // This tile is owned here: Dispose disposes it and OnLogout resets its counters.
            TileVm = new TileVm(ContentType.Gateway, dashboardService, dashboardService.GatewayHealthStream, navigationService, dashboardNotificationService, resourceService);
            LoadModel();
        }
        public ObservableCollection<InternetGatewayModel> InternetGatewayHealths
        {
            get { return _internetGatewayHealth; }
            set
            {
                SetProperty(ref _internetGatewayHealth, value);
            }
        }
        /// <summary>
        /// Labels join host and name with a dash; rows are found by this exact text, so the format
        /// must match in both handlers.
        /// </summary>
        public Dictionary<Guid, string> GateWayResouceDictionary = new Dictionary<Guid, string>();
        /// <summary>
        /// Holds both subscriptions made in LoadModel and ends them in Dispose.
        /// </summary>
        readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private ObservableCollection<HealthMonitoringVm> _internetGatewayHealthStatsCollection = new ObservableCollection<HealthMonitoringVm>();
        public ObservableCollection<HealthMonitoringVm> InternetGatewayHealthStatsCollection
        {
            get { return _internetGatewayHealthStatsCollection; }
            set { SetProperty(ref _internetGatewayHealthStatsCollection, value); }
        }


        /// <summary>
        /// Runs on after the constructor returns; InternetGatewayHealths stays null until the fetch
        /// returns a non-empty list.
        /// </summary>
        private async void LoadModel()
        {

            try
            {
                var list = await _internetGatewayHealthService.GetInternetGatewayHealth();
                if (list != null && list.Any())
                {
                    InternetGatewayHealths = new ObservableCollection<InternetGatewayModel>(list);
                    foreach (var item in InternetGatewayHealths)
                    {
                        // A repeated Id keeps its first label.
                        if (!GateWayResouceDictionary.ContainsKey(item.Id))
                        {
                            GateWayResouceDictionary.Add(item.Id, item.EndPoint.Host + "-" + item.Name);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Without the initial list the label map starts empty; the subscriptions below
                // are still set up.
            }

            _subscriptions.Add(_dashboardNotificationService.InternetGatewayUpdateStream.Subscribe(v =>
            {
                if (v.Operation == Common.Models.Enums.EventOperation.Create)
                {
                    // A create event carries the new gateway as JSON in its first ExtraData entry.
                    var createEvent = JsonConvert.DeserializeObject<InternetGatewayNotifModel>(v.ExtraData[0].Value);
                    if (!GateWayResouceDictionary.ContainsKey(createEvent.Data.Id))
                    {
                        GateWayResouceDictionary.Add(createEvent.Data.Id, createEvent.Data.EndPoint.Host + "-" + createEvent.Data.Name);
                    }
                }
                else if (v.Operation == Common.Models.Enums.EventOperation.Deleted)
                {
                    // A delete for an unknown Id changes nothing except the re-sort below.
                    if (GateWayResouceDictionary.ContainsKey(v.SourceId))
                    {
                        var hostName = GateWayResouceDictionary[v.SourceId];
                        // Matching rows are listed now, before the label is removed from the map,
                        // and are removed later on the UI thread.
                        var deleteGateWayHealthInfo = InternetGatewayHealthStatsCollection.Where(n => n.ResourceName == hostName).ToList();
                        Application.Current?.Dispatcher?.InvokeAsync(() =>
                        {
                            deleteGateWayHealthInfo.ForEach(n => InternetGatewayHealthStatsCollection.Remove(n));
                        });
                        GateWayResouceDictionary.Remove(v.SourceId);
                    }

                }
                // After every update event the rows are replaced by a copy sorted by the Type
                // text, so that "Error" rows come before "Warning" rows.
                InternetGatewayHealthStatsCollection = new ObservableCollection<HealthMonitoringVm>(InternetGatewayHealthStatsCollection.OrderBy(b => b.Type));
            }));

            // Each snapshot replaces all rows, so the rows reflect only the latest notification
            // list.
            _subscriptions.Add(_dashboardNotificationService.SubscribeHealthStatus(GetResourceCategory(ContentType.Gateway)).Subscribe(v =>
            {
                // Cleared (None) entries are dropped. A source Id missing from the map gives a null
                // ResourceName.
                var list = v.NotificationModelList.Invoke().Where(d => d.WarningType != Common.UI.ViewModels.WarningType.None).Select(ii => new HealthMonitoringVm()
                {
                    EventStartTime = ii.SystemEvent.Time.ToShortTimeString(),
                    Remark = _localeService.GetLocaleString("12000"),
                    ResourceName = GateWayResouceDictionary.FirstOrDefault(m => m.Key == ii.SystemEvent.SourceId).Value,
                    Type = ii.WarningType.ToString()
                }).Distinct().ToList();
                // The collection is assigned on the UI dispatcher, sorted by Type as in the update
                // handler.
                Application.Current?.Dispatcher?.InvokeAsync(() => InternetGatewayHealthStatsCollection
                = new ObservableCollection<HealthMonitoringVm>(list.OrderBy(b => b.Type)));
            }));
        }

        /// <summary>
        /// Maps a content type to its notification category; any type not listed falls back to
        /// Camera.
        /// </summary>
        public static Dravavik.Dashboard.Models.ResourceCategory GetResourceCategory(ContentType contentType)
        {
            return contentType switch
            {
                ContentType.AppServer => Dravavik.Dashboard.Models.ResourceCategory.AppServer,
                ContentType.Nvr => Dravavik.Dashboard.Models.ResourceCategory.NVR,
                ContentType.Device => Dravavik.Dashboard.Models.ResourceCategory.Camera,
                ContentType.Gateway => Dravavik.Dashboard.Models.ResourceCategory.Gateway,
                ContentType.Security => Dravavik.Dashboard.Models.ResourceCategory.Security,
                _ => Dravavik.Dashboard.Models.ResourceCategory.Camera
            };
        }
        /// <summary>
        /// Ends the owned tile and both stream subscriptions after the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            TileVm?.Dispose();
            _subscriptions?.Dispose();
        }
        /// <summary>
        /// Logout clears the rows and tile counters but keeps the label map and subscriptions, so
        /// later snapshots fill the rows again.
        /// </summary>
        protected override void OnLogout()
        {
            base.OnLogout();
            InternetGatewayHealths?.Clear();
            InternetGatewayHealthStatsCollection?.Clear();
            TileVm.CleanUp();
        }
    }
}
