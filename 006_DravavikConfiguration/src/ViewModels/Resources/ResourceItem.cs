using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// One resource as the source of an event condition: which resource, which event on it and
    /// whether the condition is active. ParentVm is the event the resource was listed under.
    /// </summary>
    public class ResourceItem : ChangeNotifier
    {
        private bool _isSelected;
        private bool _isActive;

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
        public string ListenerText { get; set; }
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

        public void ResetState()
        {
            IsSelected = false;
        }
    }
}
