using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers.ResourceVmVisitor
{
    /// <summary>
    /// The strategy of a removed channel: the camera is gone, only its recordings on the NVR remain,
    /// so the host plays from the NVR and never switches (unlike AVStrategyVisitor, which watches
    /// the NVR, remote NVR and camera and moves to the one that answers).
    /// </summary>
    public class RemovedCameraStrategyVisitor : IAVStrategyVisitor
    {
        private static readonly StrategyModel NvrStrategy = new StrategyModel(StrategyType.NVR, Status.None);
        private AVBaseResourceVm _resourceVm;

        public void AcceptHost(AVBaseResourceVm videoResourceVm, ISystemLogger logger = null)
        {
            if (_resourceVm == videoResourceVm)
            {
                return;
            }

            _resourceVm = videoResourceVm;
            _resourceVm?.Visit(NvrStrategy);
        }

        public StrategyModel GetStrategy() => NvrStrategy;

        public void Dispose()
        {
            _resourceVm = null;
        }
    }
}
