using Dravavik.Common.Models;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs;
using Dravavik.Configuration.ViewModels.NetworkDevices.RecordingFailover;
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
        Assert.True(volume.Allocated);
        Assert.False(volume.IsDirty);

        volume.Allocated = false;

        Assert.True(volume.IsDirty);
    }
}
