/*
 * Settings page that manages the masks of one video channel. InitSetting subscribes to changes in
 * the mask collection and builds mask view models from the resource model. Load attaches the page
 * to a ConfigVideoResourceVm, shows its mask container, and gives it the add command and this
 * page's collection, so both views share one list. Edits go through a single reused dialog and are
 * applied on OK. Save writes the masks into freshly fetched channel properties and sets a flag, so
 * the next resource-model update reloads the masks. Unload restores the host's aspect ratio and
 * dewarp view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    public class MaskSettingVm : SettingBaseVm
    {
        /// <summary>
        /// This flag is set only after a successful save and is cleared by the next
        /// OnResourceModelUpdate, which then runs Reset.
        /// </summary>
        private bool _resetRequested;
        private readonly DialogVm _dialogVm;
        /// <summary>
        /// One dialog view model is shared by every mask; ExecuteMaskSettingCommand overwrites its
        /// values each time the dialog opens.
        /// </summary>
        private readonly MaskSettingDialogVm _maskTypeSettingVm = new MaskSettingDialogVm();
        private ConfigVideoResourceVm _configVideoResourceVm;
        private ObservableCollection<MaskDataVm> _maskDataVmCollection = new ObservableCollection<MaskDataVm>();
        private readonly DelegateCommand<MaskArea> _addMaskCommand;
        private readonly IVideoChannelService _videoChannelService;
        private bool _isAspectRatioApplied;

        public ObservableCollection<MaskDataVm> MaskDataVmCollection
        {
            get => _maskDataVmCollection;
            set => SetProperty(ref _maskDataVmCollection, value);
        }

        public MaskSettingVm(IVideoChannelService videoChannelService)
        {
            Header = "Masking";
            IconKey = Helper.ConfigIconKeys.Mask;
            ShowFooter = true;
            _videoChannelService = videoChannelService;
            _addMaskCommand = new DelegateCommand<MaskArea>(ExecuteAddMaskCommand);

            // The cancel command only closes the dialog, while OK closes it and applies the
            // dialog's values to the mask. Reading these properties creates the lazily built
            // commands.
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 150, 0, 0),
                Width = 500,
                Height = 350,
                ShowHeader = true,
                CancelCommand = CloseDialogCommand,
                ShowCancelButton = false,
                Header = "Mask Setting",
                ShowActionButtons = true,
                OkCommand = OkDialogCommand,
                OkCaptionKey = "apply_and_close",

                Content = _maskTypeSettingVm
            };
        }

        /// <summary>
        /// The number comes from the host's collection, which after Load is this same collection;
        /// with two masks the new one is named "Mask3". If that collection is still null, the count
        /// is null and the name is just "Mask". After a deletion the number can repeat a name
        /// already in use.
        /// </summary>
        private void ExecuteAddMaskCommand(MaskArea rect)
        {
            MaskDataVm maskDataVm = new MaskDataVm
            {
                Name = $"Mask{ConfigVideoResourceVm.MaskDataVmCollection?.Count + 1}",
                Id = Guid.NewGuid(),
                MaskRect = rect,
                Type = MaskType.Pixels,
                DeleteMaskCommand = DeleteMaskCommand,
                MaskSettingCommand = MaskSettingCommand
            };
            MaskDataVmCollection.Add(maskDataVm);
        }

        private string _filterText;

        public string FilterText
        {
            get => _filterText;
            // Each change to the filter text triggers MarkAndApply, which re-filters the view.
            set => SetProperty(ref _filterText, value, MarkAndApply);
        }
        private ICollectionView _maskDataCollectionView;

        public ICollectionView MaskDataCollectionView
        {
            get => _maskDataCollectionView;
            set => SetProperty(ref _maskDataCollectionView, value);
        }
        private CollectionViewVisitor<MaskDataVm> _collectionViewVisitor;

        /// <summary>
        /// The collection view is rebuilt asynchronously on the UI dispatcher from a copy of the
        /// collection. The first change creates the visitor, using IsValid as its filter, and later
        /// changes only update its items. MaskDataCollectionView stays null until the first
        /// collection change.
        /// </summary>
        private void MaskDataVmCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                if (_collectionViewVisitor == null)
                    _collectionViewVisitor = new CollectionViewVisitor<MaskDataVm>(new List<MaskDataVm>(MaskDataVmCollection), IsValid);
                else
                    _collectionViewVisitor.UpdateCollection(new List<MaskDataVm>(MaskDataVmCollection));
                MaskDataCollectionView = _collectionViewVisitor.CollectionView;
                MarkAndApply();
            });
        }

        /// <summary>
        /// Before the first collection change there is no visitor, so this does nothing. Exceptions
        /// are swallowed here because an async void method cannot report them to a caller. After
        /// filtering, every mask is deselected.
        /// </summary>
        private async void MarkAndApply()
        {
            try
            {
                if (_collectionViewVisitor == null)
                    return;

                await _collectionViewVisitor.MarkAndApply();
                MaskDataVmCollection.ToList().ForEach(item => item.IsSelected = false);
            }
            catch (Exception)
            {
            }
        }

        private bool IsValid(MaskDataVm maskDataVm)
        {
            // A blank filter matches every mask. Otherwise the trimmed text must appear in the
            // name, ignoring case; for example, " mask1 " matches "Mask12".
            return string.IsNullOrWhiteSpace(FilterText) || maskDataVm.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
        }


        private ICommand _clearFilterTextCommand;

        public ICommand ClearFilterTextCommand
        {
            get
            {
                return _clearFilterTextCommand ?? (_clearFilterTextCommand = new DelegateCommand(() =>
                {
                    FilterText = string.Empty;
                }));
            }
        }
        private ICommand _maskSettingCommand;

        public ICommand MaskSettingCommand
        {
            get
            {
                return _maskSettingCommand ?? (_maskSettingCommand = new DelegateCommand<MaskDataVm>(ExecuteMaskSettingCommand));
            }
        }

        /// <summary>
        /// The mask's values are copied into the dialog, so edits made in the dialog do not touch
        /// the mask until OK.
        /// </summary>
        private void ExecuteMaskSettingCommand(MaskDataVm mask)
        {
            _maskTypeSettingVm.Id = mask.Id;
            _maskTypeSettingVm.Type = mask.Type;
            _maskTypeSettingVm.PixelSize = mask.PixelSize;
            _maskTypeSettingVm.SelectedColor = mask.MaskColor;
            ShowDialog(_dialogVm);
        }

        private ICommand _okDialogCommand;

        public ICommand OkDialogCommand
        {
            get
            {
                return _okDialogCommand ?? (_okDialogCommand = new DelegateCommand(ExecuteOkDialogCommand));
            }
        }

        private void ExecuteOkDialogCommand()
        {
            HideDialog(_dialogVm);

            // The mask is looked up again by Id, so if it was deleted while the dialog was open,
            // nothing is applied.
            var targetMask = MaskDataVmCollection.FirstOrDefault(item => item.Id == _maskTypeSettingVm.Id);
            if (targetMask != null)
            {
                targetMask.Type = _maskTypeSettingVm.Type;
                // Choosing Pixels resets the color to white, and choosing SolidColor resets the
                // pixel size to 5. Any other type changes only Type.
                if (_maskTypeSettingVm.Type == MaskType.Pixels)
                {
                    targetMask.PixelSize = _maskTypeSettingVm.PixelSize;
                    targetMask.MaskColor = "#FFFFFFFF";
                }
                else if (_maskTypeSettingVm.Type == MaskType.SolidColor)
                {
                    targetMask.MaskColor = _maskTypeSettingVm.SelectedColor;
                    targetMask.PixelSize = 5;
                }
            }
        }
        private ICommand _closeDialogCommand;

        public ICommand CloseDialogCommand
        {
            get
            {
                return _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand(ExecuteCloseDialogCommand));
            }

        }

        private void ExecuteCloseDialogCommand()
        {
            HideDialog(_dialogVm);
        }

        private ICommand _deleteMaskCommand;

        public ICommand DeleteMaskCommand
        {
            get
            {
                return _deleteMaskCommand ?? (_deleteMaskCommand = new DelegateCommand<MaskDataVm>(ExecuteDeleteMaskCommand));
            }
        }

        private void ExecuteDeleteMaskCommand(MaskDataVm mask)
        {
            // Remove does nothing when the mask is not in the collection.
            MaskDataVmCollection.Remove(mask);
        }

        public ConfigVideoResourceVm ConfigVideoResourceVm
        {
            get => _configVideoResourceVm;
            set => SetProperty(ref _configVideoResourceVm, value);
        }

        public override void Load(ConfigVideoResourceVm configVideoResourceVm)
        {
            // A null host, or the host already attached, skips rebinding. Only the view state is
            // refreshed: the mask container is shown, the aspect ratio is turned off, and the
            // dewarp view is removed for 360 cameras.
            if (configVideoResourceVm == null || ReferenceEquals(configVideoResourceVm, ConfigVideoResourceVm))
            {
                if (ConfigVideoResourceVm != null)
                {
                    ConfigVideoResourceVm.ShowMaskContainer = true;
                    ConfigVideoResourceVm.ApplyAspectRatio(false);
                    if (_resourceModel?.Camera360Enabled == true)
                    {
                        ConfigVideoResourceVm.RemoveDewarpView();
                    }
                }
                return;
            }

            base.Load(configVideoResourceVm);
            _isAspectRatioApplied = configVideoResourceVm.KeepVideoAspectRatio;
            ConfigVideoResourceVm = configVideoResourceVm;
            ConfigVideoResourceVm.ShowMaskContainer = true;

            ConfigVideoResourceVm.ApplyAspectRatio(false);
            if (_resourceModel?.Camera360Enabled == true)
            {
                ConfigVideoResourceVm.RemoveDewarpView();
            }

            // The host raises this command with a drawn area, which adds a new mask through
            // ExecuteAddMaskCommand.
            ConfigVideoResourceVm.AddMaskCommand = _addMaskCommand;

            // The shared collection is handed to the host on the dispatcher at Background
            // priority, so the host receives it after the current work has finished.
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                ConfigVideoResourceVm.MaskDataVmCollection = MaskDataVmCollection;
            }, System.Windows.Threading.DispatcherPriority.Background);

        }

        private void RestoreDewarpView()
        {
            if (_resourceModel?.Camera360Enabled == true)
            {
                var dewarpSettings = _resourceModel.DewarpSettingsModel;
                // If no preset matches the home preset id, the dewarp view is not restored.
                var home = dewarpSettings.Presets.Where(item => item.Id == dewarpSettings.HomePreset).FirstOrDefault();
                if (home != null)
                {
                    _configVideoResourceVm?.DisplayDewarpView(dewarpSettings, home.Display, false);
                }
            }
        }

        private void LoadMasks()
        {
            // Clearing and adding raise CollectionChanged, which also rebuilds the filtered view.
            MaskDataVmCollection.Clear();
            // Every mask gets this page's delete and settings commands, and LoadModel takes its
            // change-tracking snapshot. A null model or null mask list leaves the collection
            // empty.
            var masks = _resourceModel?.Masks?.Select(v => { var vm = new MaskDataVm { DeleteMaskCommand = DeleteMaskCommand, MaskSettingCommand = MaskSettingCommand }; vm.LoadModel(v); return vm; }).ToList();
            if (masks != null && masks.Any())
            {
                MaskDataVmCollection.AddRange(masks);
            }
            RegisterProp();
        }

        private void RegisterProp()
        {
            // The collection and each mask are registered with the base change tracking, so adding
            // or removing masks and editing a mask's tracked properties are both detected.
            RegisterCollection(MaskDataVmCollection);
            foreach (var mask in MaskDataVmCollection)
            {
                RegisterObject(mask);
            }
        }

        /// <summary>
        /// This undoes the view changes made in Load and brings back the home dewarp preset for 360
        /// cameras.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            if (ConfigVideoResourceVm != null)
            {
                ConfigVideoResourceVm.ShowMaskContainer = false;
                ConfigVideoResourceVm.ApplyAspectRatio(true);
                RestoreDewarpView();
            }
        }
        public override void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            base.InitSetting(resourceModel, metaInfo);
            InitApplyAllCommand(false);
            ShowProgressSpinner();
            // The collection subscription and the mask load happen only when a resource model is
            // supplied.
            if (resourceModel != null)
            {
                MaskDataVmCollection.CollectionChanged += MaskDataVmCollection_CollectionChanged;
                LoadMasks();

                AvStrategyVisitor.AcceptHost(this, resourceModel);
            }
        }

        public override async Task<bool> Save(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;
            try
            {
                // The masks are copied to a list first, then written into channel properties that
                // are fetched fresh, so only Masks is replaced on the stored channel.
                var col = MaskDataVmCollection.ToList();

                var vrModel = await _videoChannelService.GetVideoChannelProperties(_resourceModel.Id);
                vrModel.Masks = col.Select(v => v.GetModel()).ToArray();
                ConfigVideoResourceVm.ShowMaskContainer = false;

                var result = await _videoChannelService.UpdateVideoChannelProperties(vrModel);
                // A failed update returns false and leaves change status and masks as they are. On
                // success, tracking is reset and the reload flag is set before the audit entry is
                // written.
                if (result)
                {
                    ResetChangeStatus();
                    _resetRequested = true;
                    await _auditLogger.Log("ConfigVideoChannel", "Modification", "Update", $"Mask settings changed for {_resourceModel?.Name}");
                }

                return result;
            }
            finally
            {
                // The spinner is cleared here even if fetching or updating throws.
                ShowGlobalSpinner = false;
            }
        }

        protected override void OnResourceModelUpdate()
        {
            // This reacts only to the update that follows this page's own save. The mask container
            // is shown again only if the page is selected, and the reload runs on the dispatcher.
            if (_resetRequested)
            {
                _resetRequested = false;
                ShowGlobalSpinner = false;
                if (IsSelected)
                {
                    ConfigVideoResourceVm.ShowMaskContainer = true;
                }

                Application.Current?.Dispatcher?.InvokeAsync(Reset);
            }
        }

        public override void Reset()
        {
            ShowProgressSpinner();
            base.Reset();
            ResetChangeStatus();
            SetDirty(false);
            // Change tracking is torn down before LoadMasks, which registers the rebuilt
            // collection and its masks again.
            ClearRegistries();
            RegisterCollection(MaskDataVmCollection,true);
            LoadMasks();
            HideProgressSpinner();
        }

        public override void Dispose()
        {
            base.Dispose();
            ClearRegistries();
            RegisterCollection(MaskDataVmCollection, true);
            // The handler is unsubscribed before the collection is cleared, so clearing does not
            // schedule another view rebuild. The host view model is disposed and dropped together
            // with this page.
            MaskDataVmCollection.CollectionChanged -= MaskDataVmCollection_CollectionChanged;
            MaskDataVmCollection.Clear();
            if (ConfigVideoResourceVm != null)
            {
                ConfigVideoResourceVm.Dispose();
                ConfigVideoResourceVm = null;
            }
            _maskTypeSettingVm?.Dispose();
        }
    }
}
