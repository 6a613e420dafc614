/*
 * Covers recorder settings view models: the cluster picker's filter, a network archive volume, the
 * network folder credentials dialog, and the remote settings dialog. The remote settings dialog
 * uses an INvrService faked by member name. That fake returns a single eth0 interface and refuses
 * the update.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs;
using Dravavik.Configuration.ViewModels.NetworkDevices.RecordingFailover;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class NvrGatewayTests
{
    [Fact]
    public void ClusterPickerOffersOnlyNvrsOfTheAskedKindThatNoClusterHolds()
    {
        var inCluster = new Nvr { Id = Guid.NewGuid(), RedundantType = RedundantType.None };
        var free = new Nvr { Id = Guid.NewGuid(), RedundantType = RedundantType.None };
        var failover = new Nvr { Id = Guid.NewGuid(), RedundantType = RedundantType.Redundant };
        Nvr[] nvrs = [inCluster, free, failover];

        // GetAvailableNvrs matches RedundantType by its name string and drops each recorder whose
        // id is in the third argument.
        Assert.Equal([free], ClusterDetailsVm.GetAvailableNvrs(nvrs, "None", [inCluster.Id]));
        Assert.Equal([failover], ClusterDetailsVm.GetAvailableNvrs(nvrs, "Redundant", [inCluster.Id]));
    }

    [Fact]
    public void NetworkArchiveDriveIsAllocatedWhileEnabledAndDirtyOnceChanged()
    {
        var volume = new NvrVolumeVm(null);
        volume.LoadModel(new Volume
        {
            Type = VolumeType.Network,
            Allocated = false,
            StorageExtraData = new StorageExtraData { IsDriveEnable = true }
        }, new Nvr { EndPoint = new EndPoint { Host = "10.0.0.5" } });

        Assert.True(volume.IsNetworkDrive);
        // A network volume whose drive is enabled shows as allocated, although the model says it
        // is not, and it is not marked dirty by that.
        Assert.True(volume.Allocated);
        Assert.False(volume.IsDirty);

        volume.Allocated = false;

        Assert.True(volume.IsDirty);
    }

    [Fact]
    public void FolderCredentialsEditedAfterAPassedTestMustBeTestedAgainBeforeApply()
    {
        var dialog = new NvrEditNetworkFolderCredentialDialogVm(null);
        dialog.LoadModel(new Nvr(), new Volume());
        dialog.UserName = "admin";
        dialog.Password = "right";
        // Setting ShowTestConnectionSuccessMsg to true stands for a passed connection test.
        dialog.ShowTestConnectionSuccessMsg = true;
        Assert.True(dialog.ApplyCommand.CanExecute(null));

        dialog.Password = "untested";

        // Changing the password after that pass disables Apply.
        Assert.False(dialog.ApplyCommand.CanExecute(null));
    }

    [Fact]
    public void NvrRemoteSettingsSaveAnEditedInterfaceAndStayOpenWhenTheServerRefuses()
    {
        var nvrService = Fake<INvrService>.With(new()
        {
            [nameof(INvrService.NvrPhysicalNetworkInterfaces)] = _ => new List<NetworkInterface>
            {
                new() { Name = "eth0", IPv4 = new IpConfigV4 { Addresses = [new IP { IPAddress = "10.0.0.5", SubnetBits = 24 }] } }
            },
            [nameof(INvrService.UpdateNvrRemoteSetting)] = _ => false,
        });
        var closed = false;
        var dialog = new NvrRemoteSettingsDialogVm(nvrService) { CancelCommand = new Prism.Commands.DelegateCommand(() => closed = true) };
        dialog.LoadModel(new NvrItem(new Nvr { Credentials = new Credentials { Username = "admin" } }));
        dialog.IsEnabled = true;
        // Enabled but unchanged, the settings cannot be saved.
        Assert.False(dialog.SaveNvrRemoteSettingCommand.CanExecute());

        dialog.SelectedNWInterfaceVm.IpAddress = "10.0.0.6";
        // Editing the selected interface's address enables saving.
        Assert.True(dialog.SaveNvrRemoteSettingCommand.CanExecute());

        dialog.SaveNvrRemoteSettingCommand.Execute();
        // The service refuses the update, and the dialog does not invoke CancelCommand, so it
        // stays open.
        Assert.False(closed);
    }
}
