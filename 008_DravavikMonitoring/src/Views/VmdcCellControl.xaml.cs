/*
 * A cell control that resolves the floating view service from the Prism container once, when it is
 * constructed. It exposes the service through the attached property of FloatingViewBridgeBehavior,
 * and the static constructor adds this type as an owner of that property. On every Loaded event,
 * the service's container is set to the nearest matching ancestor. A double-click assigns the
 * service to the property again.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Monitoring.Views
{
    public partial class VmdcCellControl
    {
        private readonly IFloatingViewService _floatingViewService;
        private bool _isloaded;

        public IFloatingViewService IFloatingViewService
        {
            get => (IFloatingViewService)GetValue(FloatingViewBridgeBehavior.IFloatingViewServiceProperty);
            set => SetValue(FloatingViewBridgeBehavior.IFloatingViewServiceProperty, value);
        }

        static VmdcCellControl()
        {
            FloatingViewBridgeBehavior.IFloatingViewServiceProperty.AddOwner(typeof(VmdcCellControl));
        }

        public VmdcCellControl()
        {
            InitializeComponent();
            _floatingViewService = ContainerLocator.Container.Resolve<IFloatingViewService>();
            this.Loaded += VmdcCellControl_Loaded;
        }

        private void VmdcCellControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree. The property
            // is set on the first load only.
            if (!_isloaded)
            {
                _isloaded = true;
                this.IFloatingViewService = _floatingViewService;
            }

            // This runs on every load because the ancestor may have changed. The "as" cast passes
            // null if the search finds nothing that implements the interface.
            _floatingViewService.SetContainer(TreeHelper.VisualUpwardSearch<IFloatingViewContainer>(this, true) as IFloatingViewContainer);
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IFloatingViewService = _floatingViewService;
        }
    }
}
