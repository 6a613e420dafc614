/*
 * Holds one role's Id and Name for binding, plus a settable command whose parameter is an
 * AuthRole.
 */
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using System;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.User
{
    public class AuthRole : ChangeNotifier
    {
        /// <summary>
        /// Stays null until assigned from outside.
        /// </summary>
        public DelegateCommand<AuthRole> DeleteRoleCommand { get; set; }

        public Guid Id { get; set; }
        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
    }
}
