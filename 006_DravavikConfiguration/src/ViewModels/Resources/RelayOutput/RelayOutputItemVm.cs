using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.RelayOutput
{
    /// <summary>
    /// Represents the view model for list items of relay outputs.
    /// Implements the <see cref="ChangeNotifier" />
    /// </summary>
    /// <seealso cref="ChangeNotifier" />
    [JsonObject(MemberSerialization.OptIn)]
    public class RelayOutputItemVm: ChangeNotifier, ISupportLazyLoading
    {
        private const string Inactive = "Inactive";

        #region Backing Fields
        private ResourceModel _resourceModel;
        private bool _isSelected;
        private DelegateCommand<RelayOutputItemVm> _singleSelectCommand;
        private string _status;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the resource model
        /// </summary>
        public ResourceModel ResourceModel => _resourceModel;
        /// <summary>
        /// Gets or sets the flag whether the item is selected
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Loads data
        /// </summary>
        /// <param name="resourceModel">The resource model</param>
        public void Load(ResourceModel resourceModel)
        {
            _resourceModel = resourceModel;
            // Offline takes precedence over the event state. A null EventState is passed on as a
            // null string.
            Status = _resourceModel.IsOffline ? "Offline" : ResourceHelper.GetRelayOutputEventState(resourceModel.EventState.ToString(), resourceModel.IsOffline); 
            // Paired with the removal in Dispose. Without it, the model would keep raising status
            // updates into items that Load has discarded.
            _resourceModel.OnStatusChange += ResourceModel_OnStatusChange;
        }

        private void ResourceModel_OnStatusChange(object sender, string e)
        {
            // Only EventState changes refresh Status.
            if (e == nameof(ResourceModel.EventState) && sender is ResourceModel point)
            {
                Status = point.IsOffline? "Offline":ResourceHelper.GetRelayOutputEventState(point.EventState.ToString(), point.IsOffline);
            }
        }

        /// <summary>
        /// Gets or sets the command for item single selection
        /// </summary>
        public DelegateCommand<RelayOutputItemVm> SingleSelectCommand
        {
            get => _singleSelectCommand;
            set => SetProperty(ref _singleSelectCommand, value);
        }
        #endregion

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => _resourceModel.Name;

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Gets or sets the flag whether the item is marked by search
        /// </summary>
        public bool IsMarked { get; set; }

        /// <summary>
        /// Releases resources.
        /// </summary>
        [SuppressMessage("ReSharper", "StyleCop.SA1201")]
        public override void Dispose()
        {
            _resourceModel.OnStatusChange -= ResourceModel_OnStatusChange;
            base.Dispose();
        }
    }
}
