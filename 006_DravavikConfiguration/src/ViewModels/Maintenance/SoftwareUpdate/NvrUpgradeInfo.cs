/*
 * Bindable row for one NVR in a software upgrade list. It holds its address, name, status text,
 * selection and upgrade status, and each of these properties notifies the view through Prism's
 * SetProperty when its value changes.
 */
using System;

namespace Dravavik.Configuration.ViewModels.Maintenance.SoftwareUpdate
{
    public class NvrUpgradeInfo : Prism.Mvvm.BindableBase
    {
        private string _ipAddress;
        private string _name;
        private string _statusInfo;
        private bool _isSelected;
        private bool _nvrUpgradeStatus;
        /// <summary>
        /// Plain auto-property with no change notification, so the view does not see later changes
        /// to it.
        /// </summary>
        public Guid Id { get; set; }

        public string IpAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string StatusInfo
        {
            get => _statusInfo;
            set => SetProperty(ref _statusInfo, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool NvrUpgradeStatus
        {
            get => _nvrUpgradeStatus;
            set => SetProperty(ref _nvrUpgradeStatus, value);
        }
    }
}
