/*
 * Provides the groups-hierarchy configuration section: it builds a details view model and a
 * resource tree that share one freshly generated Guid tag, tracks license state from a stream, and
 * owns an error dialog. Handle loads the section when it is selected and has no unsaved edits.
 * Load resets tracking, loads the details, then the tree, and registers the details for change
 * tracking. Save prunes redundant entries from the details model, sends the rest to the service,
 * then reloads on success or shows the error.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy;
using Unity;


namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy
{
    internal class GroupsHierarchyConfigVm : ConfigSectionBaseVm
    {
        private readonly ISystemLogger _logger;
        private readonly IGroupsHierarchyConfigService _groupHierarchyConfigService;
        private readonly IDisposable _subscription;
        private object _tag;
        protected DialogVm _confirmationDialog;
        private ResourceTreeVm _resourceTreeVm;
        private GroupsHierarchyDetailsVm _groupsHierarchyVm;
        private bool _showGlobalSpinner;

        public object Tag
        {
            get => _tag;
            set => SetProperty(ref _tag, value);
        }

        public GroupsHierarchyConfigVm(ResourceTreeVm resourceTreeVm, ILoggerFactory loggerFactory, IResourceService resourceService, IGroupsHierarchyConfigService groupHierarchyConfigService, [Dependency("ConfigResourceVmFactory")] IResourceVmFactory resourceVmFactory, ILicenseService licenseService)
        {
            DisplayName = "Groups Hierarchy";
            IconKey = ConfigIconKeys.GroupsHierarchy;
            SectionCategory = SectionCategory.Advanced;
            Order = 3;
            Init();
            // Null emissions are skipped, so IsLicensed is only set when the stream carries a
            // value, and it is set to the negation of that value.
            _subscription = licenseService.LicenseStream
                .Where(v => v != null)
                .Subscribe(v => IsLicensed = !v.Value);

            // The same Guid goes to the resource tree and the details view model, so all three
            // carry one identity per section instance.
            _tag = Guid.NewGuid();

            resourceTreeVm.Tag = _tag;
            _logger = loggerFactory.GetSystemLogger("configuration");
            _groupHierarchyConfigService = groupHierarchyConfigService;
            _resourceTreeVm = resourceTreeVm;
            // The details view model reuses this section's SaveCommand and CancelCommand.
            GroupsHierarchyVm = new GroupsHierarchyDetailsVm(_logger, resourceService, _groupHierarchyConfigService, resourceVmFactory)
            {
                Tag = _tag,
                SaveCommand = SaveCommand,
                CancelCommand = CancelCommand
            };

            // Save only shows this dialog when the service returns an error; both OK and Cancel
            // just hide it.
            _confirmationDialog = new DialogVm()
            {
                Margin = new Thickness(0, 150, 0, 0),
                Width = 400,
                Height = 200,
                ShowHeader = true,
                ShowActionButtons = false,
                Header = "Error",
                OkCaptionKey = "OK",
                Content = new AlertVm()
                {
                    IsCancelVisible = false,
                    ShowWarningIcon = true,
                },
                ShowCancelButton = false,
                CancelCommand = new DelegateCommand(() => { HideDialog(_confirmationDialog); }),
                OkCommand = new DelegateCommand(() => { HideDialog(_confirmationDialog); })
            };
        }

        /// <summary>
        /// Turns off the spinner, cleans up both child view models, clears registries and resets
        /// change status before the base logout runs.
        /// </summary>
        protected override void OnLogout()
        {
            ShowGlobalSpinner = false;
            GroupsHierarchyVm.Cleanup();
            ResourceTreeVm.Cleanup();
            ClearRegistries();
            ResetChangeStatus();
            base.OnLogout();
        }

        public override void Dispose()
        {
            base.Dispose();
            ResourceTreeVm.Dispose();
            GroupsHierarchyVm.Dispose();
            _subscription.Dispose();
        }

        /// <summary>
        /// Only a ResourceType.ResourceGroup context is handled; any other value, including null,
        /// yields false.
        /// </summary>
        public override bool CanHandle(object context) => context is ResourceType type && type == ResourceType.ResourceGroup;

        public override async Task Handle(object metaInfo)
        {
            if (IsSelected)
            {
                // A dirty section returns here, before both the reload and the audit log, so
                // pending edits are not replaced by freshly loaded data.
                if (IsDirty) return;
                GroupsHierarchyVm.IsLoaded = true;
                _ = Load(false);
            }
            await _auditLogger.Log("ConfigGroupsHierarchy", "Navigation", "Click", "Clicked to: GroupHierarchy");
        }

        public override void Unload()
        {
            base.Unload();
            ShowGlobalSpinner = false;
            GroupsHierarchyVm.IsLoaded = false;
        }

        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            GroupsHierarchyVm.ResetChangeStatus();
        }

        /// <summary>
        /// Registries and change status are cleared first, and GroupsHierarchyVm is registered
        /// again only after the details and the tree have both loaded.
        /// </summary>
        public async Task Load(bool suppressSpinner)
        {
            ClearRegistries();
            ResetChangeStatus();
            ShowGlobalSpinner = !suppressSpinner;

            await GroupsHierarchyVm.Load(suppressSpinner);

            ResourceTreeVm.Load();

            ShowGlobalSpinner = false;

            RegisterObject(GroupsHierarchyVm);
        }

        public override async Task<bool> Save(bool suppressSpinner)
        {
            try
            {
                // GetModel returns a mutable list that is pruned in place below and then sent as
                // the request.
                var model = GroupsHierarchyVm.Root.GetModel();

                var updatedItems = model.Where(l => l.OperationType == GroupOperationType.Update).ToList();
                var removedItems = model.Where(l => l.OperationType == GroupOperationType.Remove).ToList();
                var noOpItems = model.Where(l => l.OperationType == GroupOperationType.None).ToList();


                // Drops update entries made redundant by another entry with the same Id. For
                // example, if Id 7 appears as both Update and Remove, the update is removed, and
                // if node 7 is newly added its Remove becomes None. An update is also removed when
                // an unchanged entry has the same Id.
                foreach (var item in updatedItems)
                {
                    var records = removedItems.FirstOrDefault(pc => pc.Id == item.Id);

                    if (records != null)
                    {
                        model.Remove(item);

                        if (GroupsHierarchyVm.IsNewlyAdded(records))
                        {
                            if (records.OperationType == GroupOperationType.Remove)
                            {
                                records.OperationType = GroupOperationType.None;
                            }
                        }
                    }

                    var repeated = noOpItems.FirstOrDefault(ai => ai.Id == item.Id);
                    if (repeated != null)
                    {
                        model.Remove(item);
                    }
                }

                // An empty model skips the service call entirely and falls through to return
                // false.
                if (model.Count > 0)
                {

                    model.RemoveAll(k => k.Type == ResourceType.ResourceConnection);
                    model.RemoveAll(k => k.Name == ResourceKeys.DigitalInput);
                    ShowGlobalSpinner = !suppressSpinner;
                    // If filtering leaves nothing to send, response stays null, and null counts as
                    // success in the checks below.
                    var response = model.Count > 0 ? await _groupHierarchyConfigService.AddResourceGroupsNodeUrl(model) : null;
                    ShowGlobalSpinner = false;

                    // Reloads only while this section is still selected and no tab switch is in
                    // progress.
                    if (IsSelected && !IsSwitchingTab && (response?.Result?.Success ?? true) && (response?.Error == null))
                    {
                        _ = Load(suppressSpinner);
                    }
                    else if (response?.Error != null)
                    {
                        if (_confirmationDialog.Content is AlertVm alert)
                        {
                            // The message is looked up by the error code, falling back to the
                            // service's raw message when no locale string exists.
                            alert.Content = _localeService.GetLocaleString(response.Error.Code.ToString()) ?? response.Error.Message;
                        }
                        ShowDialog(_confirmationDialog);
                    }

                    // Success means no error and a Success flag that is not false. For example, a
                    // null response or a null Result both give true.
                    var status = (response?.Error == null) && (response?.Result?.Success ?? true);

                    if (status)
                    {
                        await AuditOnSave();
                    }

                    return status;
                }
            }
            catch (Exception exp)
            {
                ShowGlobalSpinner = false;
                _logger.Error($"Error saving Group Hierarchy...", exp);
            }
            return false;
        }
        private async Task AuditOnSave()
        {
            await _auditLogger.Log("ConfigGroupsHierarchy", "Modification", "Update", "GroupHierarchy modified");
        }

        /// <summary>
        /// Discards edits by reloading, but only when the section is selected and no tab switch is
        /// in progress.
        /// </summary>
        public override void Reset(bool suppressSpinner)
        {
            if (IsSelected && !IsSwitchingTab)
            {
                _ = Load(suppressSpinner);
            }
        }

        public ResourceTreeVm ResourceTreeVm
        {
            get => _resourceTreeVm;
            set => SetProperty(ref _resourceTreeVm, value);
        }

        public GroupsHierarchyDetailsVm GroupsHierarchyVm
        {
            get => _groupsHierarchyVm;
            set => SetProperty(ref _groupsHierarchyVm, value);
        }

        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }
    }
}
