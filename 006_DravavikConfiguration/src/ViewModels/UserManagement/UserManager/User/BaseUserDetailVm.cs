/*
 * Holds a user's editable details for binding, with each setter going through SetProperty; only
 * UserName also passes ValidateErrors, which flags a null, empty or whitespace name.
 */
using Dravavik.Common.UI.Helpers;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.User
{
    public class BaseUserDetailVm : ChangeNotifier
    {
        /// <summary>
        /// Id is a plain auto-property, so changing it skips SetProperty and raises no
        /// notification.
        /// </summary>
        public string Id { get; set; }
        private string username;
        public string UserName
        {
            get { return username; }
            set { SetProperty(ref username, value, ValidateErrors); }
        }


        private string firstname;
        public string FirstName
        {
            get { return firstname; }
            set { SetProperty(ref firstname, value); }
        }

        private string lastname;
        public string LastName
        {
            get { return lastname; }
            set { SetProperty(ref lastname, value); }
        }

        private string remarks;
        public string Remarks
        {
            get { return remarks; }
            set { SetProperty(ref remarks, value); }
        }


        public void ValidateErrors()
        {
            // UserName errors are cleared before the check, so a name that turns valid, e.g. "bob"
            // after "  ", keeps no stale message.
            ClearErrors(nameof(UserName));

            if (String.IsNullOrWhiteSpace(UserName))
            {
                SetErrors(nameof(UserName), new List<string> { "Username can't be empty !" });
            }
        }
    }
}
