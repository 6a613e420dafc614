/*
 * Chooses which of three display strategies drives a resource view model and keeps that choice
 * current as strategies change state. AcceptHost binds a host, tears down any previous strategies
 * and builds fresh ones. Each strategy's CanExecuteChanged event is pushed into a subject, sampled
 * every three seconds, and the latest sample reruns the selection. The selection prefers the
 * executable strategy with the lowest Priority number and hands its StrategyModel to the host
 * through Visit. GetStrategy applies the same ranking on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers.ResourceVmVisitor
{
    public class AVStrategyVisitor : IAVStrategyVisitor
    {
        private IDisposable _subscription;
        /// <summary>
        /// Created once per visitor, so the subscriptions built for successive hosts all read from
        /// this same stream.
        /// </summary>
        private readonly Subject<Tuple<Strategy,bool>> _executeChangeStream= new Subject<Tuple<Strategy, bool>>();
        private AVBaseResourceVm _resourceVm;
        private readonly IResourceNotificationService _resourceNotificationService;
        private readonly IServerStatusNotifier _serverStatusNotifier;
        private readonly INetworkBeater _pingService;
        private List<Strategy> _strategies;
        private Strategy _currentStrategy;
        private ISystemLogger _logger;
        public ResourceModel ResourceModel{ get; set; }

        public AVStrategyVisitor(IResourceNotificationService resourceNotificationService,
                IServerStatusNotifier serverStatusNotifier, INetworkBeater pingService)
        {
            _resourceNotificationService = resourceNotificationService;
            _serverStatusNotifier = serverStatusNotifier;
            _pingService = pingService;
        }

        /// <summary>
        /// The sender is ignored and the whole list is re-ranked. With priorities 1, 2 and 3, if
        /// only the priority 2 and 3 strategies can execute, priority 2 is visited.
        /// </summary>
        private void Strategy_CanExecuteChanged(Strategy sender, bool isActive)
        {            
            if(isActive)
            {
                var currentStrategy = _strategies
                                        .Where(v => v.CanExecute == true)
                                        .OrderBy(v => v.Priority)
                                        .ToList()
                                        .FirstOrDefault();
                // On an activation with nothing executable, the host keeps whatever model it was
                // last given.
                if(currentStrategy != null)
                    Visit(currentStrategy);
            }

            else
            {
                var currentStrategy = _strategies
                                        .Where(v => v.CanExecute == true)
                                        .OrderBy(v => v.Priority)
                                        .ToList()
                                        .FirstOrDefault();

                // On a deactivation with nothing executable, the highest Priority number is
                // visited as a fallback, the priority 3 strategy with the list built here.
                currentStrategy ??= _strategies
                                                .OrderByDescending(v => v.Priority)
                                                .ToList()
                                                .FirstOrDefault();
                                        

                if(currentStrategy != null)
                    Visit(currentStrategy);
            }
        }

        private void Handle(Strategy strategy, bool isActive){
            _executeChangeStream.OnNext(new Tuple<Strategy, bool>(strategy,isActive));
        }

        /// <summary>
        /// Rebinding the same host is a no-op, so its strategies are not rebuilt.
        /// </summary>
        public void AcceptHost(AVBaseResourceVm aVResourceVm, ISystemLogger logger = null)
        {
            if(_resourceVm == aVResourceVm)
                return;

            _resourceVm = aVResourceVm;
            _logger = logger;

            // CreateStrategies reads _resourceVm.ResourceModel, so the new host must be stored
            // before this point.
            Cleanup();
            CreateStrategies();
        }

        private void CreateStrategies()
        {

            // Sample forwards only the newest notification per three-second window. Changes at 0.5
            // s, 1 s and 2 s cause a single reselection, using the 2 s one.
            _subscription = _executeChangeStream
                                .Sample(TimeSpan.FromSeconds(3))
                                .Subscribe(v =>
                                {
                                    // A failed reselection is logged instead of escaping the
                                    // subscription callback.
                                    try
                                    {
                                        Strategy_CanExecuteChanged(v.Item1, v.Item2);
                                    }
                                    catch (Exception e)
                                    {
                                        _logger?.Error("Error occurred in strategy", e);
                                    }
                                });

            // A lower Priority number is preferred, so the NVR strategy wins whenever it can
            // execute.
            _strategies = new List<Strategy>()
            {
                new NvrStrategy(_resourceNotificationService, _serverStatusNotifier, _pingService, _resourceVm.ResourceModel)
                {
                    Priority = 1,
                    StrategyModel = new StrategyModel()
                    {
                        StrategyType = StrategyType.NVR
                    },
                },
                new RnvrStrategy(_resourceNotificationService, _serverStatusNotifier, _pingService , _resourceVm.ResourceModel)
                {
                    Priority = 2,
                    StrategyModel = new StrategyModel
                    {
                        StrategyType = StrategyType.RNVR
                    }
                },
                new CameraStrategy(_resourceNotificationService, _serverStatusNotifier, _pingService, _resourceVm.ResourceModel)
                {
                    Priority = 3,
                    StrategyModel = new StrategyModel
                    {
                        StrategyType = StrategyType.CAMERA
                    }
                },
            };

            // The subject does not buffer, so the subscription and these handlers are attached
            // before Activate to catch changes raised during activation.
            _strategies.ForEach(v => v.CanExecuteChanged += Handle);

            _strategies.ForEach(v => v.Activate());
        }

        private void Cleanup()
        {
            _subscription?.Dispose();
            _strategies?.ForEach(v =>
            {
                // Handle is detached before disposal, so nothing raised while a strategy is
                // disposed reaches the stream.
                v.CanExecuteChanged -= Handle;
                v.Dispose();
            });
           
            _strategies?.Clear();
        }

        private void Visit(Strategy strategy)
        {
            _currentStrategy = strategy;
            _resourceVm.Visit(strategy.StrategyModel);
        }

        public StrategyModel GetStrategy()
        {
            // Returns null until a host has been accepted and strategies exist.
            var strategy = _strategies?
                            .Where(v => v.CanExecute == true)
                            .OrderBy(v => v.Priority)
                            .ToList()
                            .FirstOrDefault();

            strategy ??= _strategies?
                                    .OrderByDescending(v => v.Priority)
                                    .ToList()
                                    .FirstOrDefault();

            return strategy?.StrategyModel;
        }

        public void Dispose()
        {
            Cleanup();
            // Clearing the host makes a later AcceptHost with the same view model rebuild the
            // strategies instead of returning early.
            _resourceVm = null;
        }
    }
}
