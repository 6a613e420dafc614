/*
 * A bindable row of the health monitoring grid, one per event source with an active warning. Type,
 * ResourceName, EventStartTime, Remark and Action raise change notifications through SetProperty,
 * while Id, ErrorCode and the navigation command are plain properties set once when the row is
 * built.
 */
using Prism.Mvvm;
using System;
using System.Windows.Input;

namespace Dravavik.Dashboard.ViewModels.Camera.Health
{
    public class HealthItemVm : BindableBase
    {
        private string _type;
        private string _resourceName;
        private string _eventStartTime;
        private string _remark;
        private string _action;

        public ICommand NavigateToDeviceCommand { get; set; }

        /// <summary>
        /// Holds the device resource id used for navigation, or Guid.Empty when no resource was
        /// found.
        /// </summary>
        public Guid Id { get; set; }
        public string Type
        {
            get => _type;
            set { SetProperty(ref _type, value); }
        }

        public string ResourceName
        {
            get => _resourceName;
            set { SetProperty(ref _resourceName, value); }
        }

        public string EventStartTime
        {
            get => _eventStartTime;
            set { SetProperty(ref _eventStartTime, value); }
        }

        public string Remark
        {
            get => _remark;
            set { SetProperty(ref _remark, value); }
        }

        public string Action
        {
            get => _action;
            set { SetProperty(ref _action, value); }
        }

        /// <summary>
        /// Holds the event source key, which links the row to its entry in HealthMonitors.
        /// </summary>
        public string ErrorCode { get; set; }
    }
}
