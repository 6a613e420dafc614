/*
 * Reduces one or more AVBaseResourceVm instances to a single StrategyModel pairing a strategy type
 * with a status. GetStrategy resets the result to NoAction/None and hands this visitor to each
 * held view model's Accept. The Visit overloads for cameras, remote NVRs and NVRs write a result
 * only while it is still NoAction, so the first resource that produces a strategy decides it.
 * Disposing the visitor also disposes the view models it holds.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.Utilities;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers.ResourceVmVisitor
{
    public class ResourceVmVisitor : IAVStrategyVisitor
    {
        private readonly IEnumerable<AVBaseResourceVm>? _videoResourceVms;
        private readonly ISystemLogger? _logger;
        /// <summary>
        /// Result shared by the Visit overloads while GetStrategy walks the list.
        /// </summary>
        StrategyModel _strategyModel;

        /// <summary>
        /// A null sequence throws ArgumentNullException; an empty one is accepted and makes
        /// GetStrategy return NoAction with None.
        /// </summary>
        public ResourceVmVisitor(IEnumerable<AVBaseResourceVm>? videoResourceVms)
        {
            _videoResourceVms = videoResourceVms ?? throw new ArgumentNullException(nameof(videoResourceVms));
        }

        /// <summary>
        /// Wraps the single view model in a one-element list; only this overload stores a logger.
        /// </summary>
        public ResourceVmVisitor(AVBaseResourceVm resourceVm, ISystemLogger? logger = null)
            :this(new List<AVBaseResourceVm> { resourceVm})
        {
            _logger = logger;
        }

        public void AcceptHost(AVBaseResourceVm videoResourceVm, ISystemLogger? logger)
        {
            videoResourceVm.Accept(this);
        }
        
        public void Visit(CameraResourceVm camera)
        {
            // Once an earlier resource has set a strategy, this camera leaves it unchanged.
            if (_strategyModel.Model == StrategyType.NoAction)
            {
                var status = Status.None;

                if (camera.ResourceAvailability == Status.Online)
                {
                    status = Status.Online;
                }
                else if (camera.ResourceAvailability == Status.Offline)
                {
                    status = Status.Offline;
                }
                
                // Availability decides when it is Online or Offline; any other value falls back to
                // ConnectionStatus. Example: availability Ready with ConnectionStatus Online gives
                // CAMERA/Online.
                _strategyModel = new StrategyModel(StrategyType.CAMERA, status == Status.None
                    ? camera.ConnectionStatus
                    : status);
            }
        }

        public void Visit(RemoteNVRResourceVm remoteNvr)
        {
            if (_strategyModel.Model == StrategyType.NoAction)
            {
                var status = Status.None;

                if (remoteNvr.ResourceAvailability == Status.Online)
                {
                    status = Status.Online;
                }
                else if (remoteNvr.ResourceAvailability == Status.Offline)
                {
                    status = Status.Offline;
                }
                
                // Same availability rule as for cameras, tagged RNVR.
                _strategyModel = new(StrategyType.RNVR, status == Status.None
                    ? remoteNvr.ConnectionStatus
                    : status);
            }
        }

        public void Visit(NvrResourceVm nvrResourceVm)
        {
            if (_strategyModel.Model == StrategyType.NoAction)
            {
                // An NVR sets NVR/None only when its device status is null; otherwise the result
                // stays NoAction and a later resource in the list can still decide it.
                if (nvrResourceVm.NvrDeviceStatus == null)
                {
                    _strategyModel = new(StrategyType.NVR, Status.None);
                }
            }
        }

        public StrategyModel GetStrategy()
        { 
            var list = _videoResourceVms;
            // Resetting here stops a previous call's result from blocking the Visit overloads,
            // because they only write while the model is NoAction.
            _strategyModel = new(StrategyType.NoAction, Status.None);
            
            if (list != null)
            {
                foreach (var resourceVm in list)
                {
                    resourceVm.Accept(this);
                }
            }
            return _strategyModel;
        }

        public void Dispose()
        {
            // Disposing the visitor also disposes the held resource view models through Each.
            _videoResourceVms?.Each(v=>v.Dispose());
            GC.SuppressFinalize(this);
        }
    }

    public enum StrategyType 
    {
        NVR,
        RNVR,
        CAMERA,
        NoAction,
        Disconnected
    }

    /// <summary>
    /// A strategy and its status. new StrategyModel() is NoAction and None; GetStrategy still
    /// sets NoAction first.
    /// </summary>
    public class StrategyModel(StrategyType model, Status status)
    {
        public StrategyModel() : this(StrategyType.NoAction, Status.None) { }

        /// <summary>
        /// Model can still be changed after construction, also through the StrategyType alias,
        /// while Status is fixed when the object is built.
        /// </summary>
        public StrategyType Model { get; set; } = model;
        public Status Status { get; } = status;

        /// <summary>The name AVStrategyVisitor gives Model.</summary>
        public StrategyType StrategyType { get => Model; set => Model = value; }
    }

    public enum Status
    {
        None, Offline, Online, Ready
    }
}
