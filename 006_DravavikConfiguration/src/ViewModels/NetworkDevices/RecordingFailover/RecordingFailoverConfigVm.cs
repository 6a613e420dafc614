/*
 * Lists the recording-failover clusters and edits the selected one. LoadClusters fetches the
 * clusters from IClusterService, rebuilds every ClusterVm on the dispatcher, wires its buttons
 * through NewClusterVm, and subscribes to the failover events of each NVR in each cluster. NVRs
 * are added through one shared ClusterDetailsVm shown in a dialog: AddResourcesCommand fills it
 * with the NVRs no listed cluster holds, and its OK button hands the checked ones to the selected
 * cluster. A successful save, a remove and a cancel each end by reloading the list from the
 * server. The NVRs offered come from IResourceService.NvrStream, kept in _nvr.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Common.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.RecordingFailover
{
    /// <summary>
    /// The Recording Failover section: the clusters of NVRs and the failover NVRs that back them
    /// up. The selected cluster is edited: NVRs no cluster holds are added through ClusterDetailsVm,
    /// and the cluster is created or updated through the cluster service.
    /// </summary>
    public class RecordingFailoverConfigVm : ConfigSectionBaseVm
    {
        /// <summary>
        /// The server's NVRs, from which ClusterVm builds its rows.
        /// </summary>
        internal static List<Nvr> _nvr = new();

        private readonly IClusterService _clusterService;
        private readonly IResourceService _resourceService;
        private readonly IResourceNotificationService _resourceNotificationService;
        private readonly DialogVm _dialogVm;
        private readonly CompositeDisposable _disposables = new();
        /// <summary>
        /// Kept apart from _disposables because LoadClusters clears it on every reload, ending the
        /// event subscriptions of the ClusterVm instances it discards, while the section's own
        /// subscriptions live until Dispose.
        /// </summary>
        private readonly CompositeDisposable _rnvrSubscriptions = new();
        private ClusterVm _selectedCluster;
        private ICommand _addClusterCommand;
        private ICommand _removeClusterCommand;
        private ICommand _addResourcesCommand;
        private ICommand _cancelClusterCommand;
        private ICommand _saveClusterCommand;

        public RecordingFailoverConfigVm(IClusterService clusterService, IResourceService resourceService,
            IResourceNotificationService resourceNotificationService, ClusterDetailsVm clusterDetailsVm)
        {
            _clusterService = clusterService;
            _resourceService = resourceService;
            _resourceNotificationService = resourceNotificationService;

            DisplayName = "Recording Failover";
            IconKey = ConfigIconKeys.RecordingFailover;
            SectionCategory = SectionCategory.NetworkDevices;
            Order = 2;

            ClusterDetailsVm = clusterDetailsVm;
            ClusterDetailsVm.CancelCommand = new DelegateCommand(() => HideDialog(_dialogVm));
            // OK passes the type the dialog was loaded with and its checked NVRs to the selected
            // cluster; with no cluster selected it only closes the dialog.
            ClusterDetailsVm.OkCommand = new DelegateCommand(() =>
            {
                HideDialog(_dialogVm);
                SelectedCluster?.AddNVRS(ClusterDetailsVm.RedundantType, ClusterDetailsVm.GetSelected());
            });
            // One dialog is built here and reused for every add, since ClusterDetailsVm.Load
            // clears and refills its list each time.
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 100, 0, 0),
                Width = 450,
                Height = 500,
                ShowHeader = true,
                Header = "Add NVRs",
                Content = ClusterDetailsVm,
                OkCommand = ClusterDetailsVm.OkCommand,
                CancelCommand = ClusterDetailsVm.CancelCommand
            };

            // IsLicensed is re-read from the failover-NVR license each time the authorization
            // stream emits.
            _disposables.Add(GetAuthZStream().Subscribe(_ => IsLicensed = _authZService.LicAllowFailoverNVRs));
            // Null entries are dropped and the list is replaced on each emission; because the
            // field is static, the last list received is what every instance of this section
            // offers in AddResourcesCommand.
            _disposables.Add(_resourceService.NvrStream.Subscribe(v => _nvr = v.Where(n => n != null).ToList()));
        }

        public ClusterDetailsVm ClusterDetailsVm { get; }

        public ObservableCollection<ClusterVm> Clusters { get; } = new();

        public ClusterVm SelectedCluster
        {
            get => _selectedCluster;
            set
            {
                RegisterObject(_selectedCluster, true);
                SetProperty(ref _selectedCluster, value);
                RegisterObject(value);
                // The section's dirty flag follows the newly selected cluster, so a null selection
                // or a cluster with no edits leaves the section clean.
                SetDirty(value?.IsDirty == true);
            }
        }

        public ICommand AddClusterCommand => _addClusterCommand ??= new DelegateCommand(() =>
        {
            // A cluster added here exists only in the list until Save; selecting it makes it the
            // one Save sends.
            var clusterVm = NewClusterVm();
            Clusters.Add(clusterVm);
            SelectedCluster = clusterVm;
        });

        /// <summary>
        /// A cluster's remove button: a saved one is deleted on the server, a new one only dropped.
        /// </summary>
        public ICommand RemoveClusterCommand => _removeClusterCommand ??= new DelegateCommand<ClusterVm>(async clusterVm =>
        {
            // With no parameter the command acts on the selected cluster. A cluster without an id
            // was never saved, so only the reload runs, which drops it because the list is rebuilt
            // from the server's clusters; the reload also discards unsaved edits in any other
            // cluster.
            clusterVm ??= SelectedCluster;
            if (clusterVm == null)
                return;

            if (clusterVm.Id != Guid.Empty)
                await _clusterService.DeleteCluster(clusterVm.Id);

            await LoadClusters();
        });

        /// <summary>
        /// The parameter names the list: "None" for NVRs, "Redundant" for failover NVRs.
        /// </summary>
        public ICommand AddResourcesCommand => _addResourcesCommand ??= new DelegateCommand<string>(redundantType =>
        {
            // Ids of every NVR and failover NVR in any listed cluster, unsaved ones included, so
            // an NVR placed in one cluster is not offered for another. Example: if cluster A holds
            // N1 and failover R1, the "None" list leaves out N1 and the "Redundant" list leaves
            // out R1, through ClusterDetailsVm.GetAvailableNvrs.
            var usedIds = Clusters.SelectMany(c => c.NVRInfoCol.Concat(c.RNVRInfoCol)).Select(v => v.Id).ToHashSet();
            ClusterDetailsVm.Load(redundantType, _nvr, usedIds);
            ShowDialog(_dialogVm);
        });

        public ICommand CancelClusterCommand => _cancelClusterCommand ??= new DelegateCommand(() => Reset(false));

        public ICommand SaveClusterCommand => _saveClusterCommand ??= new DelegateCommand(() => Save(false));

        public override async Task Handle(object metaInfo)
        {
            await _auditLogger.Log("ConfigRecordingFailover", "Navigation", "Click", "Clicked to: RecordingFailover");

            // The clusters are fetched only when this section is the selected one; otherwise only
            // the navigation is logged.
            if (IsSelected)
                await LoadClusters();
        }

        /// <summary>
        /// A new cluster (no id yet) is created, a loaded one updated; the list is then reloaded with
        /// the saved cluster selected.
        /// </summary>
        public override async Task Save(bool suppressSpinner)
        {
            if (SelectedCluster == null)
                return;

            // With suppressSpinner true the global spinner stays off; the finally clears it in
            // both cases.
            ShowGlobalSpinner = !suppressSpinner;
            try
            {
                // A cluster with no id is created and takes the id the server returns. If the
                // create returns null, the id stays Guid.Empty, no loaded cluster matches it in
                // LoadClusters, and the first cluster is selected instead.
                if (SelectedCluster.Id == Guid.Empty)
                    SelectedCluster.Id = (await _clusterService.CreateCluster(SelectedCluster.GetClutser()))?.Id ?? Guid.Empty;
                else
                    await _clusterService.UpdateCluster(SelectedCluster.Id, SelectedCluster.GetClutser());

                await _auditLogger.Log("ConfigRecordingFailover", "Modification", "Update", "RecordingFailover modified");
                // The reload runs only when the create or update did not throw, so a failed save
                // keeps the edits on screen.
                await LoadClusters();
            }
            catch (Exception)
            {
            }
            finally
            {
                ShowGlobalSpinner = false;
            }
        }

        /// <summary>
        /// Cancel discards the edits by reloading every cluster from the server.
        /// </summary>
        public override async void Reset(bool suppressSpinner) => await LoadClusters();

        public override void Dispose()
        {
            _disposables.Dispose();
            _rnvrSubscriptions.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Keeps the selected cluster selected (the first one when it is gone). Each cluster follows
        /// the failover events of its NVRs: a failover NVR that is on shows the NVR it backs up.
        /// </summary>
        private async Task LoadClusters()
        {
            // The id is read before the await so the same cluster can be selected again after the
            // rebuild; with no selection the id is null, which matches no cluster.
            var selectedId = SelectedCluster?.Id;
            // A null reply counts as no clusters, so the list is emptied.
            var models = await _clusterService.GetClusters() ?? [];

            // All changes to the bound collection and the subscriptions run on the UI dispatcher.
            await this.RunOnDispatcher(() =>
            {
                _rnvrSubscriptions.Clear();
                Clusters.Clear();
                foreach (var model in models)
                {
                    var clusterVm = NewClusterVm();
                    clusterVm.LoadModel(model);
                    foreach (var nvrId in model.NVRs ?? [])
                    {
                        // For each NVR of the cluster, each non-null failover event is handled on
                        // the WPF dispatcher: the event's source is given this NVR's id while the
                        // state is On and Guid.Empty otherwise. Example: failover R1 reports On
                        // for N1, giving UpdateRNVRStatus(R1, N1); a later Off gives
                        // UpdateRNVRStatus(R1, Guid.Empty).
                        _rnvrSubscriptions.Add(_resourceNotificationService.SubscribeRnvrEvents(nvrId)
                            .Where(e => e != null)
                            .ObserveOn(Application.Current?.Dispatcher)
                            .Subscribe(e => clusterVm.UpdateRNVRStatus(e.SourceId, e.EventState == EventState.On ? nvrId : Guid.Empty)));
                    }

                    Clusters.Add(clusterVm);
                }

                // Falls back to the first cluster, or to null when the server returned none;
                // ResetChangeStatus then makes the loaded state the clean one.
                SelectedCluster = Clusters.FirstOrDefault(v => v.Id == selectedId) ?? Clusters.FirstOrDefault();
                ResetChangeStatus();
            });
        }

        /// <summary>
        /// Every cluster, new or loaded, gets the same four section commands, so its remove, add,
        /// cancel and save buttons act on this section.
        /// </summary>
        private ClusterVm NewClusterVm()
        {
            var clusterVm = new ClusterVm();
            clusterVm.LoadCommand(RemoveClusterCommand, AddResourcesCommand, CancelClusterCommand, SaveClusterCommand);
            return clusterVm;
        }
    }
}
