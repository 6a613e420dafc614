/*
 * Keeps in-memory lists of RAS agents and application servers, loaded from the web API and then
 * kept current from change notifications. The constructor subscribes to Changed notifications from
 * AppServer and RasService sources, batches them over 800 ms, and splits each non-empty batch into
 * deletions, additions and changes, handled in that order. Each list is published through a
 * BehaviorSubject. RAS agent edits work on the list held by the subject, while app server edits
 * work on the _appServer field and then republish it. LoadResources fills both lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Configuration.Contracts;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;

namespace Dravavik.Configuration.Services.Maintenance
{
    internal class LogCollectionService : ILogCollectionService
    {
        public readonly IWebApiClient _webApiClient;
        /// <summary>
        /// Set only by GetRASAgentInfo; after a load it is the same list instance the subject
        /// holds, so later adds and deletes show through RasAgents.
        /// </summary>
        private List<RasAgentInfo> _agents;
        public IReadOnlyList<RasAgentInfo> RasAgents => _agents;
        private List<AppServer> _appServer;
        public IReadOnlyList<AppServer> AppServers => _appServer;
        /// <summary>
        /// Subscribers receive a new list per emission, so changing it does not touch the held
        /// list, though the items are shared; a null value passes through as null.
        /// </summary>
        public IObservable<List<RasAgentInfo>> RasAgentInfoStream => _rasAgentInfo.Select(v => v != null ? new List<RasAgentInfo>(v) : v);
        public IObservable<List<AppServer>> AppServerInfoStream => _appserverInfo.Select(v => v != null ? new List<AppServer>(v) : v);

        /// <summary>
        /// Starts with an empty list so Take(1) in AddRasAgent and DeleteRasAgent always gets a
        /// current value.
        /// </summary>
        private readonly BehaviorSubject<List<RasAgentInfo>> _rasAgentInfo =
            new BehaviorSubject<List<RasAgentInfo>>(new List<RasAgentInfo>(0));
        private readonly BehaviorSubject<List<AppServer>> _appserverInfo =
            new BehaviorSubject<List<AppServer>>(new List<AppServer>(0));

        public LogCollectionService(IWebApiClient webApiClient, INotificationService notificationService)
        {
            _webApiClient = webApiClient;
            // Buffer emits on every 800 ms tick even when nothing arrived, hence the Count filter.
            // If a server is both deleted and added within one window, the delete runs first and
            // the add second, so the server ends up present whatever order the events came in.
            notificationService.Subscribe(EventType.Changed, true)
                .Where(v=>v.SourceType == Common.Models.Enums.SourceType.AppServer
                || v.SourceType == Common.Models.Enums.SourceType.RasService)
                .Buffer(TimeSpan.FromMilliseconds(800))
                .Where(buffer => buffer.Count > 0)
                .Subscribe(v => NotificationReceived(v.ToList()));
        }

        private void NotificationReceived(List<SystemEvent> events)
        {
            var deleted = events.Where(v => v.Operation == EventOperation.Deleted).ToList();
            var added = events.Where(v => v.Operation == EventOperation.Added).ToList();
            var change = events.Where(v => v.Operation == EventOperation.Changed).ToList();

            if (deleted.Any())
            {
                HandleDeleted(deleted);
            }
            if (added.Any())
            {
                HandleAdded(added);
            }
            if (change.Any())
            {
                HandleChanged(change);
            }
        }
        private void HandleAdded(List<SystemEvent> @event)
        {
            HandleAddedRasAgent(@event);
            HandleAddedAppServer(@event);
        }
        private void HandleDeleted(List<SystemEvent> events)
        {
            HandleDeletedAppServer(events);
            HandleDeletedRasServer(events);
        }
        /// <summary>
        /// Only app server changes are applied; Changed events from RasService sources are dropped
        /// here.
        /// </summary>
        private void HandleChanged(List<SystemEvent> @event)
        {
            HandleChangeAppServer(@event);
        }
        private void HandleChangeAppServer(List<SystemEvent> @event)
        {
            // Only events carrying ExtraData are used; a payload that deserializes to null or has
            // null Data is skipped.
            var appdata = @event
                .Where(v => v.ExtraData != null && v.SourceType == SourceType.AppServer)
                .Select(v => JsonConvert.DeserializeObject<AppServerData>(v.GetObject().Value))
                .Where(v => v?.Data != null).ToList();
            appdata?.ForEach(v => UpdateAppServer(v));
        }
        private void HandleAddedRasAgent(List<SystemEvent> @event)
        {
            var agentRes = @event.Where(v => v.ExtraData != null && v.SourceType == SourceType.RasService)
                .Select(v => JsonConvert.DeserializeObject<RasAgentData>(v.GetObject().Value))
                .Where(v => v?.Data != null).ToList();
            if (agentRes.Any())
            {
                AddRasAgent(agentRes);
            }
        }
        private void HandleAddedAppServer(List<SystemEvent> @event)
        {
            var appRes = @event.Where(v=>v.ExtraData != null && v.SourceType == SourceType.AppServer)
                .Select(v => JsonConvert.DeserializeObject<AppServerData>(v.GetObject().Value))
                .Where(v => v?.Data != null).ToList();
            if (appRes.Any())
            {
                AddAppServer(appRes);
            }
        }
        private void HandleDeletedRasServer(List<SystemEvent> @event)
        {
            // Deletions are matched by SourceId alone, so they need no ExtraData payload.
            var delRes = @event.Where(v=>v.SourceType==SourceType.RasService).Select(s => s.SourceId).ToList();
            if (delRes.Any())
            {
                DeleteRasAgent(delRes);
            }
        }
        private void HandleDeletedAppServer(List<SystemEvent> @event)
        {
            var delRes = @event.Where(v=>v.SourceType==SourceType.AppServer).Select(s => s.SourceId).ToList();
            if (delRes.Any())
            {
                DeleteAppServer(delRes);
            }
        }

        /// <summary>
        /// If the call returns null, _agents becomes null but the subject keeps publishing its
        /// previous list.
        /// </summary>
        private async Task GetRASAgentInfo()
        {
            var res = await _webApiClient.GetAsync<List<RasAgentInfo>>("/AppServer/api/v1/ras-agents").ConfigureAwait(false);
            _agents = res;
            if (res != null)
                _rasAgentInfo.OnNext(res);
        }
        /// <summary>
        /// Exceptions are swallowed; agents load first, so a failure there also skips loading app
        /// servers.
        /// </summary>
        public async void LoadResources()
        {
            try
            {
                await GetRASAgentInfo();
                await GetAppServers();
            }
            catch (Exception)
            {
            }
        }
        private async Task GetAppServers()
        {
            var url = "/AppServer/api/v1/application-servers";
            var res = await _webApiClient.GetAsync<List<AppServer>>(url).ConfigureAwait(false);
            _appServer = res;
            if (res != null)
                _appserverInfo.OnNext(res);
        }
        public void AddRasAgent(List<RasAgentData> res)
        {
            // Take(1) on the BehaviorSubject reads its current list at once; agents whose Id is
            // already listed are skipped, and the same list instance is appended to and
            // republished.
            _rasAgentInfo.Take(1).Subscribe(v =>
            {
                var agents = res.Where(r => !v.Any(s => r.Data.Id == s.Id)).Select(d => d.Data).ToList();
                if (agents != null && agents.Any())
                {
                    v.AddRange(agents);
                    _rasAgentInfo.OnNext(v);
                }
            });
        }
        public void AddAppServer(List<AppServerData> res)
        {
            // Creates the list when nothing has been loaded yet. For example, with no load done
            // and two new servers, the list becomes those two and is published.
            var data = _appServer ??= new ();
            var app = res.Where(r => !data.Any(s => r.Data.Id == s.Id)).Select(d => d.Data).ToList();
            if (app != null && app.Any())
            {
                data.AddRange(app);
                _appserverInfo.OnNext(data);
            }
        }
        /// <summary>
        /// The match is removed and the new data appended, so an updated server moves to the end; a
        /// change for an Id not in the list is ignored and adds nothing.
        /// </summary>
        private void UpdateAppServer(AppServerData res)
        {
            var appserver = _appServer?.FirstOrDefault(r => res.Data.Id == r.Id);
            if (appserver != null)
            {
                _appServer.Remove(appserver);
                _appServer.Add(res.Data);
                _appserverInfo.OnNext(_appServer);
            }
        }
        public void DeleteAppServer(List<Guid> res)
        {
            // Matches are collected into a separate list first so _appServer is not modified while
            // it is being enumerated.
            var appserver = _appServer?.Where(r => res.Any(s => r.Id == s)).ToList();
            if (appserver != null && appserver.Any())
            {
                appserver.ForEach(n =>
                {
                    _appServer.Remove(n);
                });
                _appserverInfo.OnNext(_appServer);
            }
        }
        public void DeleteRasAgent(List<Guid> res)
        {
            _rasAgentInfo.Take(1).Subscribe(v =>
            {
                // Matches are collected before removal for the same reason, and the subject's own
                // list is edited and republished.
                var agents = v.Where(r => res.Any(s => r.Id == s)).ToList();
                if (agents != null && agents.Any())
                {
                    agents.ForEach(n =>
                    {
                        v.Remove(n);
                    });
                    _rasAgentInfo.OnNext(v);
                }
            });

        }
        /// <summary>
        /// Only the subjects are reset; _agents and _appServer keep their contents, and later app
        /// server events keep editing and republishing _appServer.
        /// </summary>
        public void ClearResources()
        {
            _rasAgentInfo.OnNext(new List<RasAgentInfo>(0));
            _appserverInfo.OnNext(new List<AppServer>(0));
        }
    }
}
