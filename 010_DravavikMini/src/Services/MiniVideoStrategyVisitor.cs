using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// The player's strategy for every audio and video resource: the source is a local file, which
    /// is always there, so the host plays it directly (the camera strategy, online) and never
    /// switches, unlike the thick client's AVStrategyVisitor, which watches NVR, remote NVR and camera.
    /// </summary>
    public class MiniVideoStrategyVisitor : IAVStrategyVisitor
    {
        private static readonly StrategyModel FileStrategy = new StrategyModel(StrategyType.CAMERA, Status.Online);

        public void AcceptHost(AVBaseResourceVm videoResourceVm, ISystemLogger logger = null)
        {
            videoResourceVm?.Visit(FileStrategy);
        }

        public StrategyModel GetStrategy() => FileStrategy;

        public void Dispose()
        {
        }
    }
}
