using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Settings.Devices.Camera.Generic.RecordingSettings.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// One resource as the source of an event condition: which resource, which event on it and
    /// whether the condition is active. ParentVm is the event the resource was listed under.
    /// </summary>
    public class ResourceItem : ChangeNotifier, ISupportLazyLoading
    {
        private bool _isSelected;
        private bool _isActive;
        private AppliedEventVm _appliedEventVm;
        private string _listenerText;

        public string ResourceId { get; set; }
        public string Name { get; set; }
        public string EventName { get; set; }
        public EventType EventType { get; set; }

        /// <summary>
        /// The event type written into the saved condition; it can differ from the shown EventType.
        /// </summary>
        public EventType ConditionEventType { get; set; }
        public SourceType SourceType { get; set; }
        public string SummaryText { get; set; }

        /// <summary>
        /// The listener text of an external event, from which the condition's XPath is taken.
        /// </summary>
        public string ListenerText
        {
            get => _listenerText;
            set => SetProperty(ref _listenerText, value);
        }

        public bool IsMarked { get; set; }
        [JsonIgnore]
        public ConfigEventVm ParentVm { get; set; }
        [JsonIgnore]
        public DelegateCommand<ResourceItem> SelectResourceItemCommand { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        /// <summary>
        /// Restores the saved state of this resource: selected when a saved entry names it, with
        /// that entry's active state.
        /// </summary>
        public void LoadModel(List<AppliedEventVm> models)
        {
            var item = models?.FirstOrDefault(v => v.ParentVm?.ResourceId == ResourceId);
            IsSelected = item != null;
            if (item != null)
            {
                IsActive = item.ParentVm.IsActive;
            }
        }

        /// <summary>
        /// Restores the listener text from a saved condition's ExtraDataXml (the quoted text of its XPath).
        /// </summary>
        public void LoadModel(string extraDataXml)
        {
            ListenerText = RecordingSettingsHelper.GetXpathValue(extraDataXml);
        }

        /// <summary>
        /// Takes the current listener text as the unchanged baseline.
        /// </summary>
        public void RegisterChanges()
        {
            var listenerText = ListenerText;
            RegisterProp(nameof(ListenerText), () => ListenerText != listenerText);
        }

        public void ResetState()
        {
            IsSelected = false;
        }

        /// <summary>
        /// The applied-event entry of this resource; the same instance on every call, so the event
        /// picker can remove the entry it added.
        /// </summary>
        public AppliedEventVm GetModel()
        {
            return _appliedEventVm ??= new AppliedEventVm { ParentVm = this, DisplayText = $"{Name} - {EventName}" };
        }
    }
}
