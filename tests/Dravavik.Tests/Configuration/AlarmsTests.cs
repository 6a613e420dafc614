/*
 * Checks the alarm editors' role and user pickers and the triggering resource's listener text.
 * Loading a saved selection sets the baseline that IsDirty compares against, so going back to that
 * selection clears IsDirty again. The constructor puts a container holding only the faked locale
 * on ContainerLocator. xUnit builds a new instance for each test, so every test starts with that
 * container.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Dravavik.Common.Models.Alarms;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Advanced.Alarms;
using Dravavik.Configuration.ViewModels.Resources;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Configuration;

[Collection(nameof(ContainerLocator))]
public class AlarmsTests
{
    public AlarmsTests()
    {
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance(Fakes.Locale());
        ContainerLocator.SetContainerExtension(container);
    }

    [Fact]
    public void RolesAndUsersKeepTheSavedSelectionAsBaseline()
    {
        var changed = new List<string>();
        // OnSelectedChanged receives the view model's type name when a role's selection changes.
        var roles = new AlarmRoleVm { OnSelectedChanged = new DelegateCommand<string>(changed.Add) };
        var admin = new AuthorizationRole { Id = Guid.NewGuid(), Name = "Admin" };
        var guard = new AuthorizationRole { Id = Guid.NewGuid(), Name = "Guard" };
        roles.LoadRole([guard, admin]);
        roles.LoadSelectedRoles([guard.Id.ToString()]);

        Assert.Equal(["Guard"], roles.SelectedRoleList.Select(v => v.Name));
        // DisplayText counts the selected roles instead of naming them.
        Assert.Equal("1 Selected", roles.DisplayText);
        Assert.False(roles.IsDirty);

        roles.RoleList.Single(v => v.Name == "Admin").IsSelected = true;
        Assert.True(roles.IsDirty);
        Assert.Equal(2, roles.SelectedRoleList.Count);
        Assert.Equal([nameof(AlarmRoleVm)], changed);

        roles.RoleList.Single(v => v.Name == "Admin").IsSelected = false;
        Assert.False(roles.IsDirty);

        var users = new AlarmUserVm();
        users.LoadUser([new ItemVm { Id = "u1", Name = "ann" }, new ItemVm { Id = "u2", Name = "bob" }]);
        // A saved user is matched to the loaded list by Id.
        users.LoadSelectedUser([new User { Id = "u2", Name = "bob" }]);
        Assert.Equal(["u2"], users.SelectedUsers.Select(v => v.Id));
        // A null selection clears the list, and DisplayText falls back to select_user.
        users.LoadSelectedUser(null);
        Assert.Empty(users.SelectedUsers);
        Assert.Equal("select_user", users.DisplayText);
    }

    [Fact]
    public void TriggeringResourceTakesTheListenerTextOfItsSavedXPath()
    {
        var resource = new ResourceItem();
        // The listener text is the quoted value inside the XPath's contains(text(), ...) test.
        resource.LoadModel(".//*[contains(text(),'door open')]");
        // RegisterChanges fixes the loaded value as the baseline, so only a ListenerText that
        // differs from it counts as dirty.
        resource.RegisterChanges();
        Assert.Equal("door open", resource.ListenerText);

        resource.ListenerText = "door closed";
        Assert.True(resource.IsDirty);

        resource.ListenerText = "door open";
        Assert.False(resource.IsDirty);
    }
}
