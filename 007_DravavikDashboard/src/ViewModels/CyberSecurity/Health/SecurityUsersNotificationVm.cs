/*
 * A bindable row describing a security notification about a user. The type, resource, start time,
 * remark, event, user, role and action text raise change notification through SetProperty. The two
 * commands, Id and IsMarked are plain auto-properties that raise no notification, so the view does
 * not see later changes to them. The class also implements ISupportLazyLoading.
 */
using Prism.Mvvm;
using System;
using System.Windows.Input;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Health
{
    public class SecurityUsersNotificationVm : BaseVm, ISupportLazyLoading
    {
        #region Type

        private string _type;
        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        #endregion Type

        #region ResourceName

        private string _resourceName;
        public string ResourceName
        {
            get => _resourceName;
            set => SetProperty(ref _resourceName, value);
        }

        #endregion ResourceName

        #region EventStartTime

        private string _eventStartTime;
        public string EventStartTime
        {
            get => _eventStartTime;
            set => SetProperty(ref _eventStartTime, value);
        }

        #endregion EventStartTime

        #region Remark

        private string _remark;
        public string Remark
        {
            get => _remark;
            set => SetProperty(ref _remark, value);
        }

        #endregion Remark

        #region Event

        private string _event;
        public string Event
        {
            get => _event;
            set => SetProperty(ref _event, value);
        }

        #endregion Event

        #region User

        private string _user;
        public string User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        #endregion User

        #region AssingedRole

        private string _assingedRole;
        public string AssingedRole
        {
            get => _assingedRole;
            set => SetProperty(ref _assingedRole, value);
        }

        #endregion AssingedRole

        #region Action

        private string _action;
        public string Action
        {
            get => _action;
            set => SetProperty(ref _action, value);
        }

        #endregion Action

        #region NavigateToDeviceCommand

        /// <summary>
        /// Assigned from outside the row; because it raises no change notification, set it before
        /// the row is bound.
        /// </summary>
        public ICommand NavigateToDeviceCommand { get; set; }

        #endregion NavigateToDeviceCommand

        #region ClearMessageCommand

        public ICommand ClearMessageCommand { get; set; }

        #endregion ClearMessageCommand

        #region Id

        /// <summary>
        /// Only code in this assembly can set Id, and it stays null until it is set.
        /// </summary>
        public Guid? Id { get; internal set; }

        #endregion Id

        #region IsMarked

        /// <summary>
        /// A plain flag; changing it does not notify bound views.
        /// </summary>
        public bool IsMarked { get; set; }

        #endregion IsMarked
    }
}
