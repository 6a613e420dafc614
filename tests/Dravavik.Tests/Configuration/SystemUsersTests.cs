using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Maintenance.LogCollection;
using Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class SystemUsersTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RoleMembersAreSavedAsUsersOrAsDirectoryGroups(bool isActiveDirectory)
    {
        var role = new RoleGroupVm();
        role.LoadRoleInfo(new AuthorizationRole
        {
            Name = "operators",
            UserIds = ["u1", "u2"],
            UserGroupIds = ["g1", "g2"]
        }, [new UserGroupInfo { Id = "u1", Name = "anna" }, new UserGroupInfo { Id = "g1", Name = "ops" }], isActiveDirectory);
        Assert.False(role.IsDirty);

        role.DeleteUserGroupCommand.Execute(role.UserGroupList[1]);
        var model = role.GetModel();

        Assert.True(role.IsDirty);
        Assert.Equal(isActiveDirectory ? ["g1"] : [], model.UserGroupIds);
        Assert.Equal(isActiveDirectory ? [] : ["u1"], model.UserIds);
        Assert.Equal(isActiveDirectory ? "ops" : "anna", role.UserGroupList[0].Name);
    }

    [Fact]
    public void LogCollectionStartsWithTheServersCheckedAndNeedsOneChecked()
    {
        var nvr = new Nvr { Id = Guid.NewGuid(), Name = "nvr", EndPoint = new EndPoint { Host = "10.0.0.5" } };
        var server = new AppServer { Id = Guid.NewGuid(), Name = "app", SyncSetting = true };
        var agent = new RasAgentInfo { Id = Guid.NewGuid(), ServerType = "RAS", EndPoint = new EndPoint { Host = "10.0.0.9" } };
        var devices = new NetworkDevicesVm(null, null);

        devices.LoadModel([nvr], [agent], [server, new AppServer { Id = Guid.NewGuid(), SyncSetting = false }], null);

        Assert.Equal([server.Id, agent.Id], devices.GetModel());
        Assert.Equal("10.0.0.5 - nvr", devices.NvrsList.Single().DisplayName);
        Assert.False(devices.HasError);

        devices.ApplicationServersList.ToList().ForEach(v => v.IsSelected = false);
        Assert.True(devices.HasError);

        devices.NvrsList[0].IsSelected = true;
        Assert.False(devices.HasError);
        Assert.True(devices.IsDirty);
        Assert.Equal([nvr.Id, server.Id, agent.Id], devices.GetModel(allItems: true));
    }
}
