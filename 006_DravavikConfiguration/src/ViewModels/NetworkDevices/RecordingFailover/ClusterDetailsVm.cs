using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.RecordingFailover
{
    /// <summary>
    /// The picker behind a cluster's add buttons: the NVRs ("None") or failover NVRs ("Redundant")
    /// that no cluster holds yet; the checked ones go into the cluster.
    /// </summary>
    public class ClusterDetailsVm : LocaleVm
    {
        public string RedundantType { get; private set; }

        public ObservableCollection<NVRInfoVm> AvailableNvrs { get; } = new();

        public ICommand OkCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public void Load(string redundantType, IEnumerable<Nvr> nvrs, ICollection<Guid> usedIds)
        {
            RedundantType = redundantType;
            AvailableNvrs.Clear();
            foreach (var nvr in GetAvailableNvrs(nvrs, redundantType, usedIds))
            {
                AvailableNvrs.Add(new NVRInfoVm
                {
                    Id = nvr.Id,
                    Name = nvr.Name,
                    IP = nvr.EndPoint?.Host,
                    Port = nvr.EndPoint?.Port ?? 0,
                    RedundantType = nvr.RedundantType
                });
            }
        }

        public List<NVRInfoVm> GetSelected() => AvailableNvrs.Where(v => v.IsSelected).ToList();

        /// <summary>
        /// "Redundant" offers the failover NVRs, any other type the NVRs that are not redundant;
        /// an NVR already in a cluster (usedIds) is not offered again.
        /// </summary>
        public static IEnumerable<Nvr> GetAvailableNvrs(IEnumerable<Nvr> nvrs, string redundantType, ICollection<Guid> usedIds)
        {
            var wanted = redundantType == "Redundant" ? Dravavik.Common.Models.Resources.RedundantType.Redundant : Dravavik.Common.Models.Resources.RedundantType.None;
            return nvrs.Where(v => v.RedundantType == wanted && !usedIds.Contains(v.Id));
        }
    }
}
