/*
 * Drives the VAX module tab. The constructor subscribes to VaxConfigEvent. Each event sets the
 * tab's visibility here and copies the enabled flag and address into the VaxContentVm that the
 * container injects through the property. Closing the view disposes this view model, the content
 * view model and the subscription together.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Vax.Constants;
using Unity;
using System.Windows.Input;

namespace Dravavik.Vax.ViewModels;

public class VaxModuleVm : ViewModelBase
{ 
    #region Fields

    private readonly IDisposable _eventSubscription;

    private ISystemLogger? _logger;

    #endregion

        #region Dependency Properties

        // Dependancy injection attribute (specific framwework syntax is different here)
        [Dependency]
        public VaxContentVm? VaxContentVm { get; set; }

        #endregion

        #region Constructor

        public override string ModuleName { get; set; } = Common.Modules.VaxModule;

        public override string ModuleHeaderKey { get; set; } = ResourceKeys.Vax;

    private ICommand? _closingViewCommand;


    public VaxModuleVm(IEventAggregator eventAggregator)
    {
        SubscribeLocaleChange();
        // ModuleName's property initializer has already run at this point, so the logger is named
        // after the VAX module.
        _logger = _loggerFactory.GetSystemLogger(ModuleName);
        _eventSubscription = eventAggregator
                .GetEvent<Common.Models.App.VaxConfigEvent>()
                .Subscribe(HandleVaxConfigUpdates);
    }

    #endregion



        #region Methods

        /// <summary>
        /// The content view model is dereferenced without a check, so property injection must be
        /// complete before the first event arrives. A null Url from the event clears the content
        /// address.
        /// </summary>
        private void HandleVaxConfigUpdates(VaxConfigContext configContext)
        {
            IsVisible = configContext.IsVisible;
            VaxContentVm!.IsEnabled = configContext.IsEnabled;
            VaxContentVm.Url = configContext.Url;
        }

        #endregion

        /// <summary>
        /// The command is created on first access and then reused.
        /// </summary>
        public ICommand ClosingViewCommand => _closingViewCommand ??= new DelegateCommand(ExecuteClosingViewCommand);

        private void ExecuteClosingViewCommand()
        {
            Dispose();
        }

        /// <summary>
        /// The content view model is disposed here as well. After this runs, later config events no
        /// longer reach the handler.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            VaxContentVm?.Dispose();
            _eventSubscription.Dispose();
        }
}
