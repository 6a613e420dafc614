/*
 * Adapts authorization roles to the shared multi-choice pick list and exposes its items and
 * selection under role names.
 */
using System.Collections.Generic;
using System.Linq;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Advanced.Actions;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    /// <summary>
    /// The authorization roles notified of an alarm.
    /// </summary>
    public class AlarmRoleVm : AlarmSelectionVm
    {
        public AlarmRoleVm() : base(ResourceKeys.SelectRole)
        {
        }

        public List<ItemVm> RoleList => Items;
        public List<ItemVm> SelectedRoleList => SelectedItems;

        public void LoadRole(List<AuthorizationRole> roles) =>
            LoadItems(roles?.Select(v => new ItemVm { Id = v.Id.ToString(), Name = v.Name }).OrderBy(v => v.Name).ToList());

        public void LoadSelectedRoles(string[] roles) => LoadSelection(roles);
    }
}
