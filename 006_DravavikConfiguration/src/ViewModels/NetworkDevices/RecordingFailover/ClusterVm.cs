/*
 * View model for one recording-failover cluster, made of primary NVRs and redundant NVRs (RNVRs).
 * LoadModel resolves the model's id lists against RecordingFailoverConfigVm._nvr and builds
 * filterable collection views. It then calls RegisterPropes, so the loaded state becomes the
 * unchanged baseline. Removal commands keep TotalNVR and TotalRNVR in step with the lists. They
 * refuse to remove the PrimaryRNVR and show a reusable error dialog instead. Save, cancel and
 * resource commands come from the owner through LoadCommand, and GetClutser packs the name and ids
 * for creation.
 */
using DynamicData;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.RecordingFailover
{
    public class ClusterVm : ChangeNotifier
    {
        private Guid _id = Guid.Empty;
        public Guid Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        private Guid _primaryRNVR;

        public Guid PrimaryRNVR
        {
            get { return _primaryRNVR; }
            set { SetProperty(ref _primaryRNVR, value); }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private ObservableCollection<NVRInfoVm> _nVRInfoCol = new ObservableCollection<NVRInfoVm>();
        public ObservableCollection<NVRInfoVm> NVRInfoCol
        {
            get { return _nVRInfoCol; }
            // The count is taken only when a new collection is assigned. Add and Remove on the
            // existing collection bypass this setter, so those paths update TotalNVR themselves.
            set { SetProperty(ref _nVRInfoCol, value); TotalNVR = value.Count; }
        }

        private ObservableCollection<NVRInfoVm> _rNVRInfoCol = new ObservableCollection<NVRInfoVm>();
        public ObservableCollection<NVRInfoVm> RNVRInfoCol
        {
            get { return _rNVRInfoCol; }
            set { SetProperty(ref _rNVRInfoCol, value); TotalRNVR = value.Count; }
        }

        private int _totalNVR;

        public int TotalNVR
        {
            get { return _totalNVR; }
            set { SetProperty(ref _totalNVR, value); }
        }

        private int _totalRNVR;

        public int TotalRNVR
        {
            get { return _totalRNVR; }
            set { SetProperty(ref _totalRNVR, value); }
        }


        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        private readonly DialogVm _errorDialogVm;
        public ICommand RemoveResourceCommand { get; set; }
        public ICommand AddResourcesCommand { get; set; }

        /// <summary>
        /// Builds the single error dialog that ShowPrimaryRNVRError reuses; both OK and Cancel only
        /// hide it. The instance starts dirty until RegisterPropes clears the flag.
        /// </summary>
        public ClusterVm()
        {
            this._errorDialogVm = new DialogVm()
            {
                Margin = new global::System.Windows.Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 250,
                Content = new AlertVm()
                {
                    OkContent = "OK",
                    IsCancelVisible = false,
                    ShowWarningIcon = true
                },
                ShowHeader = true,
                ShowCancelButton = false,
                Header = "Error",
                OkCommand = new DelegateCommand(() =>
                {
                    base.HideDialog(this._errorDialogVm);
                }),
                CancelCommand = new DelegateCommand(() =>
                {
                    base.HideDialog(this._errorDialogVm);
                })

            };
            SetDirty(true);
        }

        /// <summary>
        /// Order matters here. The collections are replaced before GetDefaultView wraps them, so
        /// the views filter the new instances. RegisterPropes runs last, so none of these
        /// assignments count as user edits.
        /// </summary>
        public void LoadModel(ClusterModel clusterModel)
        {
            Name = clusterModel.Name;
            Id = clusterModel.Id;
            PrimaryRNVR = clusterModel.PrimaryRNVR;

            NVRInfoCol = this.LoadNVRs(clusterModel.NVRs);
            RNVRInfoCol = this.LoadNVRs(clusterModel.RNVRs);
            NvrCollectionview = CollectionViewSource.GetDefaultView(NVRInfoCol);
            NvrCollectionview.Filter = (o) =>
            {
                var nvrInfoVm = o as NVRInfoVm;
                return nvrInfoVm is not null && (nvrInfoVm.DisplayName?.Contains(FilterNvr ?? string.Empty) ?? false);

            };

            RNVRCollectionview = CollectionViewSource.GetDefaultView(RNVRInfoCol);
            RNVRCollectionview.Filter = (o) =>
            {
                var nvrInfoVm = o as NVRInfoVm;
                return nvrInfoVm is not null && (nvrInfoVm.DisplayName?.Contains(FilterRnvr ?? string.Empty) ?? false);
            };

            RegisterPropes();
        }

        private ICollectionView _nvrCollectionview;
        public ICollectionView NvrCollectionview
        {
            get { return _nvrCollectionview; }
            set
            {
                _nvrCollectionview = value;
            }
        }

        private ICollectionView _rNVRCollectionview;
        public ICollectionView RNVRCollectionview
        {
            get
            {
                return _rNVRCollectionview;
            }
            set
            {
                _rNVRCollectionview = value;
            }

        }

        private string _filterNvr;

        public string FilterNvr
        {
            get { return _filterNvr; }
            set
            {
                SetProperty(ref _filterNvr, value);

                // Refresh re-runs the filter predicate. The null check covers setting the filter
                // before LoadModel has created the view.
                NvrCollectionview?.Refresh();
            }
        }

        private ICommand _clearCommand;
        /// <summary>
        /// Clears only the NVR filter; FilterRnvr is left as it is.
        /// </summary>
        public ICommand ClearFilterTextCommand => this._clearCommand ?? (this._clearCommand = new DelegateCommand(() =>
        {
            this.FilterNvr = string.Empty;
        }));

        private string _filteRnvr;

        public string FilterRnvr
        {
            get { return _filteRnvr; }
            set
            {
                SetProperty(ref _filteRnvr, value);

                RNVRCollectionview?.Refresh();
            }
        }

        /// <summary>
        /// Takes a snapshot of Name, so Name counts as changed only while it differs from that
        /// value. It then registers both collections and each item in them, and marks the instance
        /// clean. Registries are cleared first, so calling this again does not stack registrations.
        /// </summary>
        public void RegisterPropes()
        {
            ClearRegistriedData();
            var snap = this.Name;
            RegisterProp(nameof(this.Name), () => snap != this.Name);

            this.RegisterCollection(this.NVRInfoCol);
            foreach (var item in NVRInfoCol)
            {
                this.RegisterObject(item);
            }

            this.RegisterCollection(this.RNVRInfoCol);
            foreach (var item in RNVRInfoCol)
            {
                this.RegisterObject(item);
            }

            this.SetDirty(false);
        }

        private void ClearRegistriedData()
        {
            ClearRegistries();
            this.RegisterCollection(this.NVRInfoCol, true);
            this.RegisterCollection(this.RNVRInfoCol, true);
        }

        /// <summary>
        /// The first argument is stored as RemoveResourceCommand. Until this runs, SaveCommand is
        /// null and SaveCluster does nothing.
        /// </summary>
        public void LoadCommand(ICommand removeClusterCommand, ICommand addResourcesCommand, ICommand cancelClusterCommand, ICommand saveCommand)
        {
            this.RemoveResourceCommand = removeClusterCommand;
            this.AddResourcesCommand = addResourcesCommand;
            this.CancelCommand = cancelClusterCommand;
            this.SaveCommand = saveCommand;
        }

        /// <summary>
        /// Keeps only entries of the shared _nvr list whose Id appears in nVRIds. Ids missing from
        /// that list are skipped without error, and the result follows _nvr's order, not the order
        /// of nVRIds. nVRIds and each matched EndPoint must be non-null. Each item gets the
        /// single-item RemoveNVRsCommand.
        /// </summary>
        private ObservableCollection<NVRInfoVm> LoadNVRs(List<Guid> nVRIds)
        {
            return new ObservableCollection<NVRInfoVm>(RecordingFailoverConfigVm._nvr.Where(item => nVRIds.Contains(item.Id)).ToList().Select(v => new NVRInfoVm
            {
                Id = v.Id,
                Name = v.Name,
                IP = v.EndPoint.Host,
                Port = v.EndPoint.Port,
                RedundantType = v.RedundantType,
                RemoveCommand = this.RemoveNVRsCommand
            }).ToList());
        }

        public void UpdateRNVRStatus(Guid rNVRId, Guid nVRId)
        {
            var rnvrVm = RNVRInfoCol.FirstOrDefault(item => item.Id == rNVRId);
            if (rnvrVm is not null && nVRId == Guid.Empty)
            {
                rnvrVm.RNVRActiveStatus = string.Empty;
                return;
            }

            var nvrVm = this.NVRInfoCol.FirstOrDefault(item => item.Id == nVRId);

            if (rnvrVm is not null && nvrVm is not null)
                rnvrVm.RNVRActiveStatus = " (Actively backing up NVR - " + nvrVm.IP + ") ";
        }

        public ICommand CancelCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        public void SaveCluster()
        {
            SaveCommand?.Execute(null);
        }

        /// <summary>
        /// Only Name and the two id lists are sent; Id and PrimaryRNVR are not part of the payload.
        /// </summary>
        public CreateClutser GetClutser()
        {
            return new CreateClutser
            {
                Name = Name,
                NVRs = NVRInfoCol.Select(item => item.Id).ToList(),
                RNVRs = RNVRInfoCol.Select(item => item.Id).ToList()
            };
        }

        public ICommand _removeNVRsCommand;
        public ICommand RemoveNVRsCommand => _removeNVRsCommand ?? (_removeNVRsCommand = new DelegateCommand<NVRInfoVm>(ExecuteRemoveNVRsCommand));

        /// <summary>
        /// The item's RedundantType decides which list it leaves. Redundant items come from
        /// RNVRInfoCol and are blocked when they are the primary. Any other type comes from
        /// NVRInfoCol. Removing an item that is not in the list changes nothing, but the total is
        /// still recomputed.
        /// </summary>
        private void ExecuteRemoveNVRsCommand(NVRInfoVm nVRInfoVm)
        {

            if (nVRInfoVm.RedundantType == RedundantType.Redundant)
            {
                if (PrimaryRNVR == nVRInfoVm.Id)
                {
                    ShowPrimaryRNVRError(nVRInfoVm.IP);
                    return;
                }

                RNVRInfoCol?.Remove(nVRInfoVm);
                TotalRNVR = RNVRInfoCol?.Count ?? 0;
                return;
            }
            NVRInfoCol?.Remove(nVRInfoVm);
            TotalNVR = NVRInfoCol?.Count ?? 0;
        }

        /// <summary>
        /// The same dialog instance is reused, so its message is overwritten on each call.
        /// </summary>
        public void ShowPrimaryRNVRError(string nvrIp)
        {
            (_errorDialogVm.Content as AlertVm).Content = $"Failover NVR {nvrIp} is the primary one for this cluster and can not be deleted. Delete the entire cluster and create it again with the appropriate NVRs";
            this.ShowDialog(_errorDialogVm);
        }

        public ICommand _removeNVRSCommand;

        /// <summary>
        /// Removes every NVR marked IsSelected. It is enabled only while the list is non-empty, and
        /// it is re-queried when IsDirty or the collection's Count reports a change.
        /// </summary>
        public ICommand RemoveNVRSCommand => _removeNVRSCommand ?? (_removeNVRSCommand = new DelegateCommand(ExecuteRemoveNVRSCommand,
            () => NVRInfoCol.Count() > 0).ObservesProperty(() => IsDirty).ObservesProperty(() => NVRInfoCol.Count));

        private void ExecuteRemoveNVRSCommand()
        {
            NVRInfoCol.RemoveMany(NVRInfoCol.Where(item => item.IsSelected));
            TotalNVR = NVRInfoCol.Count;
        }

        public ICommand _removeRNVRSCommand;

        public ICommand RemoveRNVRSCommand => _removeRNVRSCommand ?? (_removeRNVRSCommand = new DelegateCommand(ExecuteRemoveRNVRSCommand,
            () => RNVRInfoCol.Count() > 0).ObservesProperty(() => IsDirty).ObservesProperty(() => RNVRInfoCol.Count));

        private void ExecuteRemoveRNVRSCommand()
        {
            // The selection is materialised first, so the primary check and the removal act on the
            // same items.
            var list = RNVRInfoCol.Where(item => item.IsSelected).ToList();

            // If the primary is among the selected items, the whole batch is cancelled, not just
            // the primary.
            if (list.Any(item=>item.Id==PrimaryRNVR))
            {
                ShowPrimaryRNVRError(list.FirstOrDefault(item=>item.Id==PrimaryRNVR)?.IP);
                return;
            }
            RNVRInfoCol.RemoveMany(list);
            TotalRNVR = RNVRInfoCol.Count;
        }

        /// <summary>
        /// The match on redudantType is exact and case-sensitive. "Redundant" goes to the RNVR list
        /// and "None" to the NVR list, and any other value drops the items. Added items get the
        /// bulk remove commands, unlike loaded items. No duplicate-Id check is made.
        /// </summary>
        public void AddNVRS(string redudantType, List<NVRInfoVm> nVRInfoVms)
        {
            foreach (var item in nVRInfoVms)
            {
                if (redudantType == "Redundant")
                {
                    item.RemoveCommand = this.RemoveRNVRSCommand;
                    RNVRInfoCol.Add(item);
                    TotalRNVR = RNVRInfoCol.Count;
                }
                else if(redudantType == "None")
                {
                    item.RemoveCommand = this.RemoveNVRSCommand;
                    NVRInfoCol.Add(item);
                    TotalNVR = NVRInfoCol.Count;
                }
                
            }
        }
    }
}
