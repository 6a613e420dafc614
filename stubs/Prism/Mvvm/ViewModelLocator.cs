// Stand-in for Prism's view model location (Prism is not served here), written from the project's callers.
using System.Windows;

namespace Prism.Mvvm
{
    /// <summary>Finds and creates the view model of a view: a registered pair first, else by naming convention.</summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> Registrations = new Dictionary<string, Type>();
        private static Func<object, Type, object> _viewModelFactory = (view, type) => Activator.CreateInstance(type);

        /// <summary>Maps the view whose full type name is viewTypeName to viewModelType; this wins over the convention.</summary>
        public static void Register(string viewTypeName, Type viewModelType) => Registrations[viewTypeName] = viewModelType;

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

        internal static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory) => _viewModelFactory = viewModelFactory;

        /// <summary>Creates the view's view model and hands it to setDataContextCallback; does nothing when none is found.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            var viewType = view.GetType();
            if (!Registrations.TryGetValue(viewType.ToString(), out var viewModelType))
                viewModelType = ByConvention(viewType);
            if (viewModelType != null)
                setDataContextCallback(view, _viewModelFactory(view, viewModelType));
        }

        // A.Views.LoginView -> A.ViewModels.LoginViewModel, A.Views.Login -> A.ViewModels.LoginViewModel.
        private static Type ByConvention(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        /// <summary>Gives a view that has no DataContext yet its view model, unless AutoWireViewModel is set to false.</summary>
        internal static void AutoWire(object view)
        {
            if (view is FrameworkElement element && element.DataContext == null && GetAutoWireViewModel(element) != false)
                ViewModelLocationProvider.AutoWireViewModelChanged(element, (v, viewModel) => ((FrameworkElement)v).DataContext = viewModel);
        }

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The designer has no container to build view models with.
            if (e.NewValue is true && !System.ComponentModel.DesignerProperties.GetIsInDesignMode(d))
                ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
        }
    }
}
