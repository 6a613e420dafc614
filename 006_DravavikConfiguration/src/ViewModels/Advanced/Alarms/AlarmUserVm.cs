/*
 * Adapts users to the shared pick list; the items arrive ready-made, and a saved selection is
 * matched by user id.
 */
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.Alarms;
using Dravavik.Configuration.ViewModels.Advanced.Actions;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    /// <summary>
    /// The users notified of an alarm.
    /// </summary>
    public class AlarmUserVm : AlarmSelectionVm
    {
        public AlarmUserVm() : base(ResourceKeys.SelectUser)
        {
        }

        public List<ItemVm> UserList => Items;
        public List<ItemVm> SelectedUsers => SelectedItems;

        public void LoadUser(List<ItemVm> users) => LoadItems(users);

        /// <summary>
        /// A null user list clears the selection.
        /// </summary>
        public void LoadSelectedUser(List<User> users) => LoadSelection(users?.Select(v => v.Id));
    }
}
