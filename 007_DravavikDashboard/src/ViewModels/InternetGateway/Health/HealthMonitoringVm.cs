/*
 * Holds one row of the gateway health table as bindable text properties that notify the view when
 * a value changes.
 */
using Prism.Mvvm;

namespace Dravavik.Dashboard.ViewModels.InternetGateway.Health
{
    internal class HealthMonitoring
    {
    }
    public class HealthMonitoringVm : BindableBase
    {
        private string _type;
        private string _resourceName;
        private string _eventStartTime;
        private string _remark;
        private string _action;

        /// <summary>
        /// GatewayVm sets this to the warning type name and uses it to sort rows.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value); }
        }

        /// <summary>
        /// Holds the "host-name" label; GatewayVm finds the rows to delete by comparing this text.
        /// </summary>
        public string ResourceName
        {
            get { return _resourceName; }
            set { SetProperty(ref _resourceName, value); }
        }

        public string EventStartTime
        {
            get { return _eventStartTime; }
            set { SetProperty(ref _eventStartTime, value); }
        }

        public string Remark
        {
            get { return _remark; }
            set { SetProperty(ref _remark, value); }
        }

        public string Action
        {
            get { return _action; }
            set { SetProperty(ref _action, value); }
        }
    }
}
