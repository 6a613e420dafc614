/*
 * Covers the selection logic of two dialogs. In the Active Directory group picker, the rows share
 * the dialog's SelectGroupCommand, and checking rows changes the dialog's count and its
 * all-selected flag. The log collection device list is loaded with recorders, agents and
 * application servers; it reports the checked ids, raises an error when none is checked, and sets
 * a dirty flag.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Maintenance.LogCollection;
using Dravavik.Configuration.ViewModels.UserManagement.UserManager.Group;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class SystemUsersTests
{
    [Fact]
    public void DirectoryGroupsAreAddedAsCheckedWithTheDirectoryAuthentication()
    {
        var dialog = new ActiveDirectoryDialogVm(null);
        dialog.ActiveDirGroupInfos = new(new[] { "ops", "admins", "guests" }.Select(name =>
        {
            var row = new ActiveDirGroupInfo();
            // Each row is given the dialog's SelectGroupCommand; the count assertions below rely
            // on the rows reporting their selection through it.
            row.LoadModel(new ActiveDirectoryGroup { Name = name, Description = name + " group" }, dialog.SelectGroupCommand);
            return row;
        }));

        dialog.ActiveDirGroupInfos[0].IsSelected = true;
        dialog.ActiveDirGroupInfos[2].IsSelected = true;
        Assert.Equal(2, dialog.SelectedGroupCount);
        Assert.False(dialog.IsAllSelected);

        var groups = dialog.GetActiveDirGroups();
        Assert.Equal(["ops", "guests"], groups.Select(v => v.Name));
        // Every returned group carries the same fixed authentication service id, whichever group
        // it came from.
        Assert.All(groups, v => Assert.Equal("00000000-0000-0000-0000-000000000002", v.AuthenticationServiceId));

        dialog.IsAllSelected = true;
        Assert.Equal(3, dialog.SelectedGroupCount);
        Assert.Equal(3, dialog.GetActiveDirGroups().Count);
    }

    [Fact]
    public void LogCollectionStartsWithTheServersCheckedAndNeedsOneChecked()
    {
        var nvr = new Nvr { Id = Guid.NewGuid(), Name = "nvr", EndPoint = new EndPoint { Host = "10.0.0.5" } };
        var server = new AppServer { Id = Guid.NewGuid(), Name = "app", SyncSetting = true };
        var agent = new RasAgentInfo { Id = Guid.NewGuid(), ServerType = "RAS", EndPoint = new EndPoint { Host = "10.0.0.9" } };
        var devices = new NetworkDevicesVm(null, null);

        devices.LoadModel([nvr], [agent], [server, new AppServer { Id = Guid.NewGuid(), SyncSetting = false }], null);

        // Only the server with SyncSetting true starts checked, together with the agent; the
        // recorder starts unchecked. The default result lists the server first, then the agent.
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
