using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;
using Prism.Ioc;

namespace Dravavik.Monitoring.ViewModels
{
    /// <summary>
    /// Keeps a layout tab in step with the saved view it shows on the
    /// server: when the view is deleted, the tab asks to be closed.
    /// </summary>
    public class TabContentViewVisitorVm : IDisposable
    {
        private readonly TabContentLayoutVm _host;
        private readonly IResourceService _resourceService;
        private ViewResourceVm _viewVm;
        private IDisposable _subscription;

        public TabContentViewVisitorVm(TabContentLayoutVm host)
        {
            _host = host;
            _resourceService = ContainerLocator.Container.Resolve<IResourceService>();
        }

        public void Accept(ViewResourceVm viewVm)
        {
            _viewVm = viewVm;
            _subscription ??= _resourceService.ResourceStream.Where(v => v.Any()).Subscribe(ProcessResources);
        }

        private void ProcessResources(List<Dravavik.Common.Models.ResourceModel> resources)
        {
            var shown = _viewVm?.ResourceModel;
            if (shown != null && resources.All(v => v.Id != shown.Id))
                _host.RaiseRequestDisposal();
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            _subscription = null;
            _viewVm = null;
        }
    }
}
