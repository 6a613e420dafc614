/*
 * Runs the internet gateway settings section: a list of GatewayItemVm items fetched from the
 * gateway service and a detail view model kept in step with the selected item. Load is the central
 * path. It clears tracking and the list, fetches and sorts the gateways, restores the earlier
 * selection by id, loads and registers the detail, and installs the text filter. Save sends the
 * detail's model for the selected id and then reloads. Adding goes through a dialog that reports
 * the new id, and deleting goes through a confirmation dialog. A notification stream patches item
 * versions in place without a reload.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.SystemSettings.InternetGateway
{
    public class InternetGatewayConfigVm : NavigationBaseVm<GatewayItemVm>
    {
        // DI Services
        private readonly IInternetGatewayService _gatewayService;

        // View models
        public InternetGatewayConfigDetailVm InternetGatewayConfigDetailVm { get; set; }

        /// <summary>
        /// Dialog for creating a gateway. It reports the new id, or null, through its CloseCommand.
        /// </summary>
        public InternetGatewayAddDialogVm InternetGatewayDialogVm { get; set; }

        private string? _navigationUrl;

        public string? NavigationUrl
        {
            get => _navigationUrl;
            set => SetProperty(ref _navigationUrl, value, nameof(NavigationUrl));
        }

        // Dialog
        private readonly DialogVm _dialogVm;

        // disposables
        CompositeDisposable _disposables = new CompositeDisposable();

        public InternetGatewayConfigVm(IConfigNotificationService configNotificationService, IResourceNotificationService resourceNotificationService, IInternetGatewayService gatewayService, IAppConfigService configService) : base()
        {
            _gatewayService = gatewayService;

            DisplayName = "Internet Gateway";
            IconKey = ConfigIconKeys.InternetGateway;
            SectionCategory = SectionCategory.System;
            Order = 1;
            TrackErrors = true;

            Init();

            // The subscription is kept in _disposables, so Dispose ends it.
            _disposables.Add(configNotificationService.InternateGatewayUpdateStream.Subscribe(ProcessIGUpdateNotification));

            InternetGatewayDialogVm = new InternetGatewayAddDialogVm(_gatewayService);
            // The detail receives this section's SaveCommand and CancelCommand, so its buttons run
            // this section's commands.
            InternetGatewayConfigDetailVm = new InternetGatewayConfigDetailVm(resourceNotificationService, _gatewayService, SaveCommand, CancelCommand);
            // The download page address is the configured server URL with a fixed path appended.
            NavigationUrl = configService.ServerUrl + @"/DownloadInstall.html";

            // One confirmation dialog is reused for every delete request. ExecuteRemoveItemCommand
            // fills in its content each time.
            _confirmationDialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 200,
                ShowHeader = true,
                Header = "Delete",
                OkCommand = DialogYesCommand,
                CancelCommand = DialogNoCommand,
            };

            _dialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 100, 0, 0),
                Width = 400,
                Height = 350,
                Content = InternetGatewayDialogVm,
                ShowHeader = true,
                Header = _localeService.GetLocaleString("create_proxy"),
                ShowActionButtons = false,
                CancelCommand = new DelegateCommand(() => { HideDialog(_dialogVm); })
            };

            // CloseAddInternetGatewayDialog receives the created gateway id, or null when nothing
            // was created.
            InternetGatewayDialogVm.CloseCommand = _closeAddInternetGatewayDialogComamnd;
        }

        /// <summary>
        /// Updates the Version of the matching listed item in place. A notification with no Data,
        /// or with an id not in the list, changes nothing.
        /// </summary>
        private void ProcessIGUpdateNotification(GatewayNotificationModel m)
        {
            var ig = ItemsCollection.FirstOrDefault(v => v.Id == m.Data?.Id);
            if (ig != null)
            {
                ig.Version = m.Data!.Version!;
            }
        }

        protected override void OnLogout()
        {
            Unload();
            base.OnLogout();
        }

        public override void Dispose()
        {
            base.Dispose();
            _disposables.Dispose();
            InternetGatewayConfigDetailVm.Dispose();
        }

        /// <summary>
        /// The spinner is cleared, the detail cleaned up, and this section's tracking reset before
        /// the base unload runs.
        /// </summary>
        public override void Unload()
        {
            ShowGlobalSpinner = false;
            InternetGatewayConfigDetailVm.Cleanup();
            ClearRegistries();
            ResetChangeStatus();
            base.Unload();
        }

        /// <summary>
        /// The navigation is audited first. Data is reloaded only when this section is the selected
        /// one.
        /// </summary>
        public override async Task Handle(object metaInfo)
        {
            await _auditLogger.Log("ConfigInternetGateway", "Navigation", "Click", "Clicked to: Internet-Gateway");
            if (IsSelected)
            {
                Load(false);
            }
        }

        /// <summary>
        /// Resets the detail as well, so one reset clears pending edits in both view models.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            InternetGatewayConfigDetailVm.ResetChangeStatus();
        }

        /// <summary>
        /// Reloads the whole list from the server and rebuilds selection, detail and filter. The
        /// selected id is read before ItemsCollection.Clear, because the selection can be lost when
        /// the collection empties.
        /// </summary>
        public async void Load(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;
            ClearRegistries();
            ResetChangeStatus();

            // Keep selected logical device
            var selectedGwId = SelectedItem?.GatewayModel?.Id;

            ItemsCollection.Clear();

            var igCollection = await _gatewayService.GetInternetGateways();

            // A null or empty result loads the detail with null and skips building the filtered
            // view.
            if (igCollection != null && igCollection.Any())
            {
                var itemVms = igCollection.Select(v =>
                {
                    var item = new GatewayItemVm()
                    {
                        RemoveItemCommand = RemoveItemCommand   
                    };
                    item.Load(v);

                    return item;
                }).ToList();

                if (itemVms.Any())
                {
                    ItemsCollection.AddRange(itemVms.OrderBy(v => v.IpAddress));

                    if (selectedGwId.HasValue)
                    {
                        SelectedItem = ItemsCollection.FirstOrDefault(it => it.Id == selectedGwId);
                    }
                    // If the earlier gateway no longer exists, or nothing was selected, the first
                    // item becomes the selection.
                    if (SelectedItem == null)
                    {
                        SelectedItem = ItemsCollection.FirstOrDefault();
                    }
                    SelectedItem.IsSelected = true;

                    InternetGatewayConfigDetailVm.LoadModel(SelectedItem);
                }

                ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
                // An item is shown when its Name, IpAddress or Version contains FilterText, using
                // case-sensitive Contains. A null FilterText matches every item, and objects that
                // are not GatewayItemVm are hidden.
                ItemCollectionView.Filter = o =>
                {
                    if (o is GatewayItemVm item)
                    {
                        return (item.Name?.Contains(FilterText ?? string.Empty) ?? false) ||
                            (item.IpAddress?.Contains(FilterText ?? string.Empty) ?? false) ||
                            (item.Version?.Contains(FilterText ?? string.Empty) ?? false);
                    }

                    return false;
                };
            }
            else
            {
                InternetGatewayConfigDetailVm.LoadModel(null);
            }

            // The detail is registered only after LoadModel has set its fresh baselines.
            RegisterObject(InternetGatewayConfigDetailVm);

            ShowGlobalSpinner = false;
        }

        /// <summary>
        /// A null selection falls back to the first item flagged IsSelected. The detail is
        /// registered with the true argument before reloading and registered again afterwards, so
        /// it is loaded with the new item's values in between.
        /// </summary>
        protected override void OnSelectedItemChanged()
        {
            if (SelectedItem == null)
            {
                SelectedItem = ItemsCollection.FirstOrDefault(v => v.IsSelected);
            }

            RegisterObject(InternetGatewayConfigDetailVm, true);

            InternetGatewayConfigDetailVm.LoadModel(SelectedItem);

            RegisterObject(InternetGatewayConfigDetailVm);
        }

        /// <summary>
        /// Requires a selected item, since its Id is the save target. ConfigureAwait(true) returns
        /// to the UI context before the spinner, Load and the audit touch bound state.
        /// </summary>
        public override async Task Save(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;

            var updatedIg = InternetGatewayConfigDetailVm.GetModel();
            await _gatewayService.SaveGatewayData(SelectedItem!.Id, updatedIg).ConfigureAwait(true);

            ShowGlobalSpinner = false;

            // Reload and audit happen only while this section is selected.
            if (IsSelected)
            {
                Load(suppressSpinner);
                await AuditOnSave();
            }
        }

        private async Task AuditOnSave()
        {
            var module = "InternetGateway";
            await _auditLogger.Log("ConfigInternetGateway", "Modification", "Update", $"{module} modified");
        }

        /// <summary>
        /// Pending edits are dropped by reloading from the server, and only while the section is
        /// selected.
        /// </summary>
        public override void Reset(bool suppressSpinner)
        {
            if (IsSelected)
            {
                Load(suppressSpinner);
            }
        }

        #region Item Collection Operations
        /// <summary>
        /// A given item is the only candidate. With null, every item flagged IsSelected is a
        /// candidate. The confirmation appears only when at least one candidate exists.
        /// </summary>
        protected override void ExecuteRemoveItemCommand(INavigationalItem? selected)
        {
            _itemsToDelete = selected != null ? new List<GatewayItemVm> { selected as GatewayItemVm } : ItemsCollection.Where(v => v.IsSelected).ToList();

            if (_itemsToDelete.Count > 0)
            {
                _confirmationDialogVm.Header = "Delete";
                _confirmationDialogVm.Content = new AlertVm() { Content = _localeService.GetLocaleString("_confirmDelete_"), OkContent = "Yes", CancelContent = "No" };
                ShowDialog(_confirmationDialogVm);
            }
        }

        private List<GatewayItemVm> _itemsToDelete;

        /// <summary>
        /// Saved items, those with a non-empty Id, are deleted on the server at the same time, and
        /// only those the service confirms are removed from the list. Items with an empty Guid were
        /// never saved and are removed locally. When no unsaved item remains, change status is
        /// reset before the list is reloaded.
        /// </summary>
        protected async override void ExecuteDialogYesCommand()
        {
            HideDialog(_confirmationDialogVm);

            ShowGlobalSpinner = true;

            (await Task.WhenAll(_itemsToDelete
                .Where(v => v.Id != Guid.Empty).ToList()
                .Select(async v => await _gatewayService.DeleteGateway(v.Id) ? v : null))).Where(v => v != null).ToList().ForEach(v => ItemsCollection.Remove(v!));

            // If hasn't been saved to server yet, remove from collection AND have its info flushed from the observable change status dictionary
            _itemsToDelete.Where(v => v.Id == Guid.Empty).ToList().ForEach(v => ItemsCollection.Remove(v));

            ShowGlobalSpinner = false;
            _itemsToDelete.Clear();

            if (!ItemsCollection.Where(v => v.Id == Guid.Empty).ToList().Any())
            {
                // It discards all remaining pending changes not related to server items
                ResetChangeStatus();
            }

            Load(false);
        }

        /// <summary>
        /// Collects the IP address of every listed item for the add dialog.
        /// </summary>
        private List<string> ExtractExistingIPAddresses()
        {
            List<string> ips = new List<string>();
            foreach (var igateway in ItemsCollection)
            {
                ips.Add(igateway.IpAddress);
            }

            return ips;
        }
        protected override void ExecuteAddItemCommand()
        {
            InternetGatewayDialogVm.LoadModel(ExtractExistingIPAddresses());
            ShowDialog(_dialogVm);
        }

        /// <summary>
        /// The property builds a new DelegateCommand on each read, and the constructor stores the
        /// one it gets.
        /// </summary>
        private ICommand _closeAddInternetGatewayDialogComamnd => new DelegateCommand<Guid?>(CloseAddInternetGatewayDialog);
        /// <summary>
        /// A null id hides the dialog and does nothing else. Otherwise the id is written to the
        /// current selection, if there is one, and the list is reloaded.
        /// </summary>
        private void CloseAddInternetGatewayDialog(Guid? id)
        {
            HideDialog(_dialogVm);
            if (id != null)
            {
                if (SelectedItem != null)
                {
                    SelectedItem.Id = id.Value;
                }

                Load(false);
            }
        }

        #endregion
    }
}
