/*
 * Backs the map details panel. It copies a ResourceModel into bindable properties, builds a
 * ConfigMapResourceVm through ResourceFactory, and hands it this class's commands. It then
 * forwards panel edits to that resource view model: highlight shape, opacity and colour, sticky
 * note font, icon size, background image and home position. Feature selection arrives through
 * MapItemFeatureCommand, and _isChangeRequested keeps the panel setters from echoing values back
 * while they are synced. The dialogs are built once in the constructor and are shown or hidden by
 * commands. GetMapModel and UpdatedModel turn the edited state back into save models.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Map;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.Views;

namespace Dravavik.Configuration.ViewModels.Resources.Maps
{
    /// <summary>
    /// Holds the editable state of one loaded map, or a visibility summary of several selected
    /// maps, and sits between the panel bindings and the active ConfigMapResourceVm.
    /// </summary>
    public class MapDetailsVm : ChangeNotifier
    {
        #region private

        /// <summary>
        /// Frame hosting _highlightDialogVm; ExecuteAddHighlightCommand shows it, and both the add
        /// and the cancel paths hide it again.
        /// </summary>
        private readonly DialogVm _dialogVm;
        private readonly ReplaceMapDialogVm _replaceMapDialogVm;
        private readonly DialogVm _replaceDialogVm;
        private readonly MapIconDialogVm _mapIconDialogVm;
        /// <summary>
        /// Frame of the change icon dialog; ExecAllResourceIconCommand switches its width between
        /// 400 and 800.
        /// </summary>
        private readonly DialogVm _iconDialogVm;
        /// <summary>
        /// Body of the icon confirmation alert; ShowConfirmChangeDialog rewrites its text with the
        /// number of affected resources.
        /// </summary>
        private readonly AlertVm _alertVm;
        private readonly HighlightDialogVm _highlightDialogVm;
        private ResourceModel _resourceModel;
        private readonly DialogVm _alertDialogVm;
        /// <summary>
        /// Body of the delete confirmation; its text is replaced for each payload type in
        /// ExecuteShowConfirmtionDialogCommand.
        /// </summary>
        private AlertVm _alertConfirmationVm;
        private readonly DialogVm _confirmationDialogVm;
        private readonly IResourceService _resourceService;
        private bool _areMultipleSelected;
        /// <summary>
        /// Passed to _resourceVm.HideConfirmationDialog so the resource view learns whether Yes or
        /// No closed the delete confirmation.
        /// </summary>
        private const string OkAction = "Ok";
        private const string CancelAction = "Cancel";
        private string _remarks;
        private Guid _id;
        private string _name;
        private bool _isVisible;
        private EditTextFloatingVmContent _editTextFloatingVmContent;
        private FloatingVmWrapper _floatingVmWrapper;
        private ResourceTreeGroupVm _resourceTreeGroupVm;
        private string? _numericId;
        private readonly IMapService _mapService;
        private DelegateCommand<MapItemsVm> _removeMapResourceCommand;
        private bool _allowRestrictFeature;
        private ICommand _addHighlightCommand;
        private ICommand _addStickyNoteCommand;
        private ICommand _changeIconCommand;
        private DelegateCommand<MapItemsVm>? _addMapResourceCommand;
        private readonly IAppConfigService _configService;
        /// <summary>
        /// Null until LoadMapResource runs with a non-null model, and replaced on every later load;
        /// most commands below call it without a null check.
        /// </summary>
        private ConfigMapResourceVm _resourceVm;
        /// <summary>
        /// Id of the feature that was selected when the change icon dialog opened;
        /// ExecuteSaveIconCommand uses it as SourceId for single-resource icon updates.
        /// </summary>
        private string _resourceId;

        #endregion

        #region public

        /// <summary>
        /// Load replaces this instance with one built from the model's items. The add and remove
        /// commands edit the current instance, and GetMapModel reads it when building the save
        /// model.
        /// </summary>
        public ObservableCollection<MapItemsVm>? MapItems = new ObservableCollection<MapItemsVm>();

        /// <summary>
        /// Set by Load(MapItemVm[]) from the number of maps passed in.
        /// </summary>
        public bool AreMultipleSelected
        {
            get => _areMultipleSelected;
            set => SetProperty(ref _areMultipleSelected, value);
        }

        public ICommand CancelCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        public MapOperationType MapOperationType { get; set; }


        public ResourceTreeGroupVm ResourceTreeGroupVm
        {
            get => _resourceTreeGroupVm;
            set => SetProperty(ref _resourceTreeGroupVm, value);
        }

        /// <summary>
        /// Starts with a null argument; LoadMapResource resets it and puts the new resource view
        /// model in it.
        /// </summary>
        private ConfigResourceContainerVm _configResourceContainerVm = new ConfigResourceContainerVm(null);
        public ICommand _allResourceIconCommand;

        public ConfigResourceContainerVm ConfigResourceContainerVm
        {
            get => _configResourceContainerVm;
            set => SetProperty(ref _configResourceContainerVm, value);
        }

        /// <summary>
        /// Created on first access and handed to _resourceVm in LoadMapResource, so the resource
        /// view can drop items from MapItems.
        /// </summary>
        public DelegateCommand<MapItemsVm> RemoveMapResourceCommand => _removeMapResourceCommand ??=
            new DelegateCommand<MapItemsVm>(OnRemoveResourceCommand);


        /// <summary>
        /// Assigned from outside; this class only passes it on to _resourceVm when a map is loaded.
        /// </summary>
        public DelegateCommand<MapUpdateModel> MapSaveCommand { get; set; }

        /// <summary>
        /// Asks the current resource view model to produce its save object; nothing happens before
        /// a map has been loaded.
        /// </summary>
        private void OnMapSaveCommand(MapUpdateModel model)
        {
            _resourceVm?.RequestSaveObject();
        }


        /// <summary>
        /// True only when exactly one map is loaded and its MapType is Image.
        /// </summary>
        public bool AllowRestrictFeature
        {
            get => _allowRestrictFeature;
            set => SetProperty(ref _allowRestrictFeature, value);
        }

        /// <summary>
        /// Enabled only while IsDirty is false; ObservesProperty re-queries CanExecute whenever
        /// IsDirty changes.
        /// </summary>
        public ICommand AddHighlightCommand => _addHighlightCommand ??=
            new DelegateCommand(ExecuteAddHighlightCommand, () => !IsDirty)
                .ObservesProperty(() => IsDirty);

        public ICommand SetMapToDirtyCommand { get; set; }

        /// <summary>
        /// Offers every map resource except the one on screen as a link target. The current id
        /// comes from the container's ResourceVm cast to ResourceVm; if that cast yields null, the
        /// comparison is against null and no map is left out.
        /// </summary>
        private void ExecuteAddHighlightCommand()
        {
            _highlightDialogVm.LoadResources(_resourceService.ResourceStreamModels.Where(v =>
                    v.ResourceType == ResourceType.Map &&
                    v.Id != (ConfigResourceContainerVm.ResourceVm as ResourceVm)?.ResourceModel.Id)
                .ToList());
            ShowDialog(_dialogVm);
        }

        public ICommand AddStickyNoteCommand => _addStickyNoteCommand ??=
            new DelegateCommand(ExecuteAddStickyNoteCommand, () => !IsDirty)
                .ObservesProperty(() => IsDirty);

        /// <summary>
        /// Calls _resourceVm directly, so a map must already be loaded.
        /// </summary>
        private void ExecuteAddStickyNoteCommand()
        {
            _resourceVm.AddStickyNote();
        }

        /// <summary>
        /// Enabled only while the selected feature is an icon; ExecuteMapItemFeatureCommand sets
        /// ResourceIconSelected.
        /// </summary>
        public ICommand ChangeIconCommand => _changeIconCommand ??=
            new DelegateCommand(ExecuteChangeIconCommand, () => ResourceIconSelected)
                .ObservesProperty(() => ResourceIconSelected);

        /// <summary>
        /// Captures the selected feature id for ExecuteSaveIconCommand and clears
        /// IsSelectAllChangeIcon so saving takes the single-resource path. The dialog is shown
        /// before the icons are fetched, so they are filled in after the await returns. With no
        /// selection, nothing happens.
        /// </summary>
        private async void ExecuteChangeIconCommand()
        {
            _resourceId = _selectedMapItem?.Id;
            if (_resourceId != null)
            {
                _mapIconDialogVm.IsSelectAllChangeIcon = false;
                ShowDialog(_iconDialogVm);
                var model = await _mapService.GetResourceIcon();
                if (model != null)
                {
                    _mapIconDialogVm.LoadSelectedResourceIcons(model, _resourceId);
                }
            }
        }

        /// <summary>
        /// Handed to _resourceVm so the resource view can report features it places on the map.
        /// </summary>
        public DelegateCommand<MapItemsVm>? AddMapResourceCommand => _addMapResourceCommand ??= new DelegateCommand<MapItemsVm>(OnMapItemAddedCommand);

        /// <summary>
        /// Skips items whose Data.ResourceId is already present. For example, if MapItems holds an
        /// item with ResourceId "r1", a second item with "r1" is ignored. A null item or null Data
        /// throws.
        /// </summary>
        private void OnMapItemAddedCommand(MapItemsVm obj)
        {
            if (!MapItems!.Any(v => v.Data!.ResourceId == obj!.Data!.ResourceId))
            {
                MapItems.Add(obj);
            }
        }

        /// <summary>
        /// Removes by the collection's equality; an item that is not present leaves MapItems
        /// unchanged.
        /// </summary>
        private void OnRemoveResourceCommand(MapItemsVm obj)
        {
            MapItems.Remove(obj);
        }

        #endregion

        /// <summary>
        /// Switches the resource tree to map resources and loads them before the dialogs are built.
        /// The command getters used below create their commands on first access, so the dialogs and
        /// later bindings share the same instances.
        /// </summary>
        public MapDetailsVm(IResourceService resourceService, ResourceTreeGroupVm resourceTreeGroupVm,
            IMapService mapService, IAppConfigService configService) : base()
        {
            _resourceService = resourceService;
            ResourceTreeGroupVm = resourceTreeGroupVm;
            _mapService = mapService;
            _configService = configService;
            ResourceTreeGroupVm.SetResourceTreeType(ResourceTreeType.Map);
            ResourceTreeGroupVm.LoadResources();
            //register tracking error
            TrackErrors = true;
            // The highlight dialog's own buttons route to ExecuteLinkhighlightAddCommand and
            // ExecuteLinkhighlightCancelCommand.
            _highlightDialogVm = new HighlightDialogVm
            {
                DialogCancelCommand = DialogLinkhighlightCancelCommand,
                DialogSaveCommand = DialogLinkhighlightAddCommand
            };
            // The frame hides its built-in action buttons because the hosted content brings its
            // own.
            _dialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400,
                Height = 480, 
                Content = _highlightDialogVm,
                ShowHeader = true,
                Header = "maps_btn_add_highlight",
                CancelCommand = DialogLinkhighlightCancelCommand,
                ShowActionButtons = false
            };
            // Save is gated by SaveReplaceImageCommand's CanExecute, which reads this dialog's
            // ImagePath.
            _replaceMapDialogVm = new ReplaceMapDialogVm()
            {
                SaveCommand = SaveReplaceImageCommand, DialogCancelCommand = ReplaceCancelCommand
            };
            _replaceDialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400, Height = 400,
                Content = _replaceMapDialogVm,
                ShowHeader = true,
                Header = "Replace Image",
                CancelCommand = ReplaceCancelCommand,
                ShowActionButtons = false
            };
            // ShowAllresourceIconCommand lets the icon dialog widen its frame through
            // ExecAllResourceIconCommand.
            _mapIconDialogVm = new MapIconDialogVm(_resourceService)
            {
                SaveCommand = SaveIconCommand, CancelCommand = IconCancelCommand,
                ShowAllresourceIconCommand = AllResourceIconCommand
            };
            _iconDialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400, Height = 600,
                Content = _mapIconDialogVm,
                ShowHeader = true,
                Header = "Change Icon",
                CancelCommand = IconCancelCommand,
                ShowActionButtons = false
            };
            // This initial text is overwritten with a formatted count before each display by
            // ShowConfirmChangeDialog.
            _alertVm = new AlertVm()
            {
                Content = _localeService.GetLocaleString("confirmMapIconAdd"),
                OkContent = "Save"
            };
            // OK uploads the pending _mapIconModel through UpdateResourceIconsCommand. Cancel
            // hides only this alert and leaves the icon dialog open.
            _alertDialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400, Height = 200,
                Content = _alertVm, ShowHeader = true,
                ShowActionButtons = false,
                Header = "Please confirm",
                CancelCommand = new DelegateCommand(() =>
                {
                    HideDialog(_alertDialogVm);
                    return;
                }),
                OkCommand = new DelegateCommand(UpdateResourceIconsCommand),
            };
            _alertConfirmationVm = new AlertVm()
            {
                Content = _localeService.GetLocaleString("delete_linked_map"),
                OkContent = "Yes",
                CancelContent = "No"
            };
            // Header and text are overwritten per payload type by ShowDeleteConfirmationMessage;
            // Yes and No both go through HideConfirmationDialog.
            _confirmationDialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400, Height = 200,
                Content = _alertConfirmationVm, ShowHeader = true,
                ShowActionButtons = false,
                Header = "_linked_map",
                CancelCommand = new DelegateCommand(CancelConfirmationDialog),
                OkCommand = new DelegateCommand(YesConfirmationCommand),
            };
            IsDirtyChanged += MapDetailsVm_IsDirtyChanged;
            // GetAssociatedFloatingVm attaches this command as the cancel command of each floating
            // editor.
            CloseFloatingViewCommand = new DelegateCommand<FloatingVm>(CloseFloatingView);
            // The lists are filled here, before any feature selection, so
            // ExecuteMapItemFeatureCommand can look up matching entries.
            LoadShapeList();
            LoadFontSizeList();
            LoadFontStyleList();
        }

        private void YesConfirmationCommand()
        {
            HideConfirmationDialog(OkAction);
        }

        private void CancelConfirmationDialog()
        {
            HideConfirmationDialog(CancelAction);
        }

        /// <summary>
        /// Reports the chosen action for the stored payload back to the resource view, then closes
        /// the dialog. Without a payload it only closes. The payload is not cleared, so it stays
        /// stored until the next request replaces it.
        /// </summary>
        private void HideConfirmationDialog(string actionType)
        {
            if (_confirmationPayload != null)
            {
                _resourceVm.HideConfirmationDialog(_confirmationPayload, actionType);
            }

            HideDialog(_confirmationDialogVm);
        }

        /// <summary>
        /// Takes a locale key for the text and a literal header string.
        /// </summary>
        private void ShowDeleteConfirmationMessage(string message, string header)
        {
            _alertConfirmationVm.Content = _localeService.GetLocaleString(message);
            _confirmationDialogVm.Header = header;
            ShowDialog(_confirmationDialogVm);
        }

        private ConfirmationPayload _confirmationPayload;

        /// <summary>
        /// Stores the payload for HideConfirmationDialog. Only "linkedMapFeature" and
        /// "stickyNoteFeature" change the text and header; any other type keeps whatever was shown
        /// last.
        /// </summary>
        private void ExecuteShowConfirmtionDialogCommand(ConfirmationPayload payload)
        {
            _confirmationPayload = payload;
            ShowDialog(_confirmationDialogVm);
            switch (payload.Type)
            {
                case "linkedMapFeature":
                    ShowDeleteConfirmationMessage("delete_linked_map", "_linked_map");
                    break;
                case "stickyNoteFeature":
                    ShowDeleteConfirmationMessage("delete_sticky_note", "_sticky_note");
                    break;
            }
        }

        /// <summary>
        /// Pending icon updates built by ExecuteSaveIconCommand in select-all mode;
        /// UpdateResourceIconsCommand uploads them after confirmation.
        /// </summary>
        private MapIconUpdateModel[] _mapIconModel;

        /// <summary>
        /// Runs on the confirmation's OK. It closes both dialogs first, then uploads the pending
        /// updates and applies the icons returned by the service.
        /// </summary>
        private async void UpdateResourceIconsCommand()
        {
            HideDialog(_alertDialogVm);
            HideDialog(_iconDialogVm);
            if (_mapIconModel!=null && _mapIconModel.Any())
            {
                UpdateMapResourceIcon(await _mapService.UploadResourceIcon(_mapIconModel));
            }
        }

        public ICommand AllResourceIconCommand => _allResourceIconCommand??= new DelegateCommand<bool?>(ExecAllResourceIconCommand);

        /// <summary>
        /// True gives an 800-wide frame for the all-resources view, and false gives 400.
        /// </summary>
        private void ExecAllResourceIconCommand(bool? isAllSelected)
        {
            _iconDialogVm.Width = isAllSelected.Value ? 800 : 400;
        }

        private void MapDetailsVm_IsDirtyChanged(bool obj)
        {
            
        }

        private KeyValuePair<string, string> _selectedShape;

        public KeyValuePair<string, string> SelectedShape
        {
            get => _selectedShape;
            // Forwards the shape to the map only when a highlight is selected and the change comes
            // from the user rather than from selection sync.
            set => SetProperty(ref _selectedShape, value, () =>
            {
                if (_selectedMapItem?.Type == "highlight" && !_isChangeRequested)
                {
                    _resourceVm.ChangeHighlightShape(_selectedShape);
                }
            });
        }

        /// <summary>
        /// Keys are the shape ids matched against payload.Shape and sent to the map; values are the
        /// display texts.
        /// </summary>
        private List<KeyValuePair<string, string>> _shapeList;

        public List<KeyValuePair<string, string>> ShapeList
        {
            get => _shapeList;
            set => SetProperty(ref _shapeList, value);
        }

        private List<KeyValuePair<string, string>> _fontStyleList;

        public List<KeyValuePair<string, string>> FontStyleList
        {
            get => _fontStyleList;
            set => SetProperty(ref _fontStyleList, value);
        }

        private KeyValuePair<string, string> _selectedFontStyle;

        public KeyValuePair<string, string> SelectedFontStyle
        {
            get => _selectedFontStyle;
            // Sends the Key, the font name, to the resource view.
            set => SetProperty(ref _selectedFontStyle, value, () =>
            {
                if (_selectedMapItem?.Type == "stickynote" && !_isChangeRequested)
                {
                    _resourceVm.ChangeStickyNoteFontStyle(_selectedFontStyle.Key);
                }
            });
        }

        private List<KeyValuePair<string, string>> _fontSizeList;

        public List<KeyValuePair<string, string>> FontSizeList
        {
            get => _fontSizeList;
            set => SetProperty(ref _fontSizeList, value);
        }

        private KeyValuePair<string, string> _selectedFontSize;

        public KeyValuePair<string, string> SelectedFontSize
        {
            get => _selectedFontSize;
            // Sends the Value, e.g. "12px", not the Key; ExecuteMapItemFeatureCommand likewise
            // matches payload.FontSize against Value.
            set => SetProperty(ref _selectedFontSize, value, () =>
            {
                if (_selectedMapItem?.Type == "stickynote" && !_isChangeRequested)
                {
                    _resourceVm.ChangeStickyNoteFontSize(_selectedFontSize.Value);
                }
            });
        }

        /// <summary>
        /// Lets the resource view dispose the floating editor that was closed.
        /// </summary>
        private void CloseFloatingView(FloatingVm floatingVm)
        {
            _resourceVm.DisposeFloatingWindow(floatingVm);
        }

        /// <summary>
        /// The parameter is the chosen link target, or null for a highlight without a link.
        /// </summary>
        public ICommand DialogLinkhighlightAddCommand => _dialogSaveCommand ??=
                                                        new DelegateCommand<MapOptionVm>(
                                                            ExecuteLinkhighlightAddCommand);

        private bool _linkItemSelected;
        private bool _stickyItemSelected;
        private bool _resourceIconSelected;
        /// <summary>
        /// Highlight opacity as a percentage: an opacity of "0.45" becomes 45 and is sent back as
        /// the string "45".
        /// </summary>
        private int _fillSize = 0;
        private ICommand _dialogSaveCommand;
        /// <summary>
        /// Holds one of two labels; ExecuteActualSizeCommand compares against this exact text to
        /// decide the toggle.
        /// </summary>
        private string? _actualSizeContent = "Actual Size";
        /// <summary>
        /// Opaque white in ARGB hex.
        /// </summary>
        private string? _selectedColor = "#FFFFFFFF";

        public int FillSize
        {
            get => _fillSize;
            set => SetProperty(ref _fillSize, value, () =>
            {
                // Forwarded only for a selected highlight when the user, not selection sync,
                // changed the value.
                if (_selectedMapItem?.Type == "highlight" && !_isChangeRequested)
                {
                    _resourceVm.ChangeHighlightOpacity(_fillSize.ToString());
                }
            });
        }

        private void LoadShapeList()
        {
            // Keys must match the shape names the map reports, because selection sync looks them
            // up by Key.
            ShapeList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Ractangle","Square"),
                new KeyValuePair<string, string>("Triangle","Triangle"),
                new KeyValuePair<string, string>("Circle","Circle"),
                new KeyValuePair<string, string>("LeftArrow","Arrow")
            };
        }

        private void LoadFontStyleList()
        {
            FontStyleList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Arial","Arial"),
                new KeyValuePair<string, string>("Algerian","Algerian"),
                new KeyValuePair<string, string>("Latha","Latha"),
                new KeyValuePair<string, string>("Garamond","Garamond"),
                new KeyValuePair<string, string>("Constantia","Constantia")
            };
        }

        private void LoadFontSizeList()
        {
            // Values carry the "px" suffix the map reports, because selection sync matches
            // FontSizeList by Value.
            FontSizeList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("8","8px"),
                new KeyValuePair<string, string>("9","9px"),
                new KeyValuePair<string, string>("10","10px"),
                new KeyValuePair<string, string>("11","11px"),
                new KeyValuePair<string, string>("12","12px"),
                new KeyValuePair<string, string>("14","14px"),
                new KeyValuePair<string, string>("16","16px"),
                new KeyValuePair<string, string>("18","18px"),
                new KeyValuePair<string, string>("20","20px"),
                new KeyValuePair<string, string>("22","22px"),
                new KeyValuePair<string, string>("24","24px"),
                new KeyValuePair<string, string>("26","26px"),
                new KeyValuePair<string, string>("28","28px"),
                new KeyValuePair<string, string>("36","36px"),
                new KeyValuePair<string, string>("48","48px"),
                new KeyValuePair<string, string>("72","72px")
            };
        }

        /// <summary>
        /// A null target adds an unlinked highlight with an empty argument; otherwise it adds one
        /// linked to the chosen map. Both paths clean up the dialog and hide it.
        /// </summary>
        public void ExecuteLinkhighlightAddCommand(MapOptionVm linkData)
        {
            if (linkData == null)
            {
                _resourceVm?.AddUnlinkedHighLight(string.Empty);
            }
            else
            {
                _resourceVm?.AddlinkedHighLight(linkData);
            }

            _highlightDialogVm.Cleanup();
            HideDialog(_dialogVm);
        }


        /// <summary>
        /// True while a highlight is selected; ExecuteMapItemFeatureCommand sets it, and loading or
        /// saving clears it.
        /// </summary>
        public bool LinkItemSelected
        {
            get => _linkItemSelected;
            set => SetProperty(ref _linkItemSelected, value);
        }

        public bool StickyItemSelected
        {
            get => _stickyItemSelected;
            set => SetProperty(ref _stickyItemSelected, value);
        }

        public bool ResourceIconSelected
        {
            get => _resourceIconSelected;
            set => SetProperty(ref _resourceIconSelected, value);
        }

        public string? ActualSizeContent
        {
            get => _actualSizeContent;
            set => SetProperty(ref _actualSizeContent, value);
        }

        public ICommand ReplaceCancelCommand => _replaceCancelCommand ??=
            new DelegateCommand(ExecuteReplaceCancelCommand);

        private void ExecuteReplaceCancelCommand()
        {
            HideDialog(_replaceDialogVm);
        }

        public ICommand IconCancelCommand => _iconCancelCommand ??=
            new DelegateCommand(ExecuteIconCancelCommand);

        private void ExecuteIconCancelCommand()
        {
            HideDialog(_iconDialogVm);
        }

        /// <summary>
        /// Set to true after a successful image replacement; nothing here resets it.
        /// </summary>
        public bool IsFileReplaced { get; set; }

        private ICommand _replaceCancelCommand;
        private ICommand _iconCancelCommand;
        private ICommand _dialogCancelCommand;
        private ICommand _mapItemFeatureCommand;
        private ICommand _mapItemdbclickCommand;
        private ICommand _replaceImageCommand;
        private DelegateCommand _saveReplaceImageCommand;
        private DelegateCommand _saveIconCommand;
        private ICommand _showConfirmtionDialogCommand;

        public ICommand DialogLinkhighlightCancelCommand => _dialogCancelCommand ??=
            new DelegateCommand(ExecuteLinkhighlightCancelCommand);

        /// <summary>
        /// Raised by the resource view when a feature is selected; it drives the sync of the
        /// panel's editors.
        /// </summary>
        public ICommand MapItemFeatureCommand => _mapItemFeatureCommand ??= new DelegateCommand<MapFeaturePayload>(
            ExecuteMapItemFeatureCommand);

        /// <summary>
        /// Raised on a feature double click; it opens the text editor for sticky notes and
        /// highlights.
        /// </summary>
        public ICommand MapItemdbclickCommand => _mapItemdbclickCommand ??= new DelegateCommand<FeaturePostionPayload>(
            ExecuteMapItemdbClickCommand);

        /// <summary>
        /// Disabled while the panel has unsaved changes.
        /// </summary>
        public ICommand ReplaceImageCommand => _replaceImageCommand ??=
            new DelegateCommand(ExecuteReplaceImageCommand, () => !IsDirty).ObservesProperty(() => IsDirty);

        public DelegateCommand SaveReplaceImageCommand => _saveReplaceImageCommand ??= new DelegateCommand
            (ExecuteSaveReplaceImageCommand, () => !string.IsNullOrWhiteSpace(_replaceMapDialogVm.ImagePath));

        public DelegateCommand SaveIconCommand => _saveIconCommand ??= new DelegateCommand(ExecuteSaveIconCommand);

        public ICommand ShowConfirmtionDialogCommand => _showConfirmtionDialogCommand ??=
            new DelegateCommand<ConfirmationPayload>(ExecuteShowConfirmtionDialogCommand);

        /// <summary>
        /// Each run starts from an empty _mapIconModel. In single mode, each selected icon becomes
        /// one update for _resourceId. In select-all mode, every icon is paired with every selected
        /// resource, so 2 icons and 3 resources give 6 updates; the upload then waits for the
        /// confirmation alert. With no icons selected, the dialog simply closes.
        /// </summary>
        private async void ExecuteSaveIconCommand()
        {
            var icons = _mapIconDialogVm.GetSelectedIcon();
            _mapIconModel = [];
            if (icons.Any())
            {
                if (!_mapIconDialogVm.IsSelectAllChangeIcon)
                {
                    // SavedFilePath is the configured server URL plus a fixed icon folder plus the
                    // icon's name.
                    _mapIconModel = icons.Select(v => new MapIconUpdateModel()
                    {
                        OriginalFileName = v.Name,
                        SavedFilePath = _configService.ServerUrl + "/app/_main/components/configuration/network/maps/utils/mapsIcons/" + v.Name,
                        SourceId = _resourceId,
                        Type = v.Type
                    }).ToArray();
                }
                else
                {
                    var resourceIds = _mapIconDialogVm.GetSelectedResource();
                    if (resourceIds.Any())
                    {
                        _mapIconModel = icons.SelectMany(v=> resourceIds.Select(s=> new MapIconUpdateModel
                        {
                            OriginalFileName =  v.Name,
                            SavedFilePath = _configService.ServerUrl + "/app/_main/components/configuration/network/maps/utils/mapsIcons/" + v.Name,
                            SourceId = s,
                            Type = v.Type
                        })).ToArray();
                        // Returns without uploading; UpdateResourceIconsCommand finishes the work
                        // if the user confirms.
                        ShowConfirmChangeDialog(resourceIds.Count);
                        return;
                    }
                    else
                    {
                        HideDialog(_iconDialogVm);
                    }
                }
                // Reached in single mode, or in select-all mode with no resources selected, where
                // the array stays empty and nothing is uploaded.
                if (_mapIconModel!=null && _mapIconModel!.Any())
                {
                    UpdateMapResourceIcon(await _mapService.UploadResourceIcon(_mapIconModel));
                }
            }
            HideDialog(_iconDialogVm);
        }

        /// <summary>
        /// Turns the upload result into icon payloads with a Src of "images/" plus the name and
        /// sends them to the map. It then sets ChangeIcon on each listed resource whose Id string
        /// matches a returned ResourceId. A null or empty result is ignored.
        /// </summary>
        private void UpdateMapResourceIcon(ChangeIcon[] mapIconModel)
        {
            if (mapIconModel != null && mapIconModel.Any())
            {
                ResourceIconPayload[] model = mapIconModel.Select(v => new ResourceIconPayload()
                {
                    Name = v.Name,
                    Src = "images/" + v.Name,
                    Type = v.Type,
                    Id = v.ResourceId
                }).ToArray();
                _resourceVm.ChangeResourceIcon1(model);
                _resourceVm?.GetResourceList()?.Where(v => mapIconModel.Any(d => d.ResourceId == v.Id.ToString()))?.ToList().ForEach(r => r.ChangeIcon=mapIconModel.Where(d => d.ResourceId == r.Id.ToString()).ToArray());
            }
        }

        private void ShowConfirmChangeDialog(int count)
        {
            // The count fills the localized template, e.g. 3 for three selected resources.
            _alertVm.Content = string.Format(_localeService.GetLocaleString("confirmMapIconAdd"), count);
            ShowDialog(_alertDialogVm);
        }

        public string? ReplacedFilePath { get; set; }

        /// <summary>
        /// Hides the dialog first. Only when the chosen file exists on disk does it record the
        /// replacement, push the image to the map and mark the panel dirty; otherwise the dialog
        /// closes with no change.
        /// </summary>
        private void ExecuteSaveReplaceImageCommand()
        {
            HideDialog(_replaceDialogVm);
            var imageData = _replaceMapDialogVm.GetUploadData();
            if (File.Exists(imageData.file))
            {
                IsFileReplaced = true;
                ReplacedFilePath = imageData.file;
                _resourceVm.ChangeBackgroudImage(imageData);
                SetDirty(true);
            }
        }

        private void ExecuteReplaceImageCommand()
        {
            ShowDialog(_replaceDialogVm);
        }

        public ICommand ActualSizeCommand => _actualSizeCommand ??=
            new DelegateCommand(ExecuteActualSizeCommand, () => !IsDirty).ObservesProperty(() => IsDirty);

        private ICommand _actualSizeCommand;

        /// <summary>
        /// Toggles the label and sends the new mode as a lowercase string: from "Actual Size" the
        /// label becomes "Fit to Page" and "true" is sent; the next run sends "false".
        /// </summary>
        private void ExecuteActualSizeCommand()
        {
            if (ActualSizeContent == "Actual Size")
                ActualSizeContent = "Fit to Page";
            else
                ActualSizeContent = "Actual Size";
            var isfit = (ActualSizeContent == "Fit to Page");
            _resourceVm.ChangeBackgroudSize(isfit.ToString().ToLowerInvariant());
        }

        private DelegateCommand _setHomePositionCommand;

        public DelegateCommand SetHomePositionCommand => _setHomePositionCommand ??=
            new DelegateCommand(ExecuteHomePostionCommand, () => !IsDirty).ObservesProperty(() => IsDirty);

        /// <summary>
        /// Records the operation type before asking the map for its home position, so code reading
        /// MapOperationType sees SetHomePos.
        /// </summary>
        private void ExecuteHomePostionCommand()
        {
            MapOperationType = MapOperationType.SetHomePos;
            _resourceVm.SetHomePosition(string.Empty);
        }

        public DelegateCommand<EditTextFloatingVmContent> StickyNoteSaveCommand =>
            _tickyNoteSaveCommand ??= new DelegateCommand<EditTextFloatingVmContent>(
                ExecuteStickyNoteSaveCommand, CanExecuteNoteSaveCommand);

        /// <summary>
        /// A null parameter is allowed so the command stays enabled when queried without content.
        /// Otherwise the note may hold up to 100 characters: 100 passes and 101 fails.
        /// </summary>
        private bool CanExecuteNoteSaveCommand(EditTextFloatingVmContent content)
        {
            if (content == null)
            {
                return true;
            }

            return content.NoteText.Length < 101;
        }

        /// <summary>
        /// Closes the floating editor before saving its text under the feature's id and type.
        /// </summary>
        private void ExecuteStickyNoteSaveCommand(EditTextFloatingVmContent vm)
        {
            _resourceVm.DisposeFloatingWindow(vm.GetFloatingVm());
            _resourceVm.SaveStickyOrlinkNoteText(vm.Id, vm.NoteText, vm.Type);
        }

        /// <summary>
        /// Only sticky notes and highlights open the editor. One content view model is created
        /// lazily and reused, with its text, type and id overwritten on each double click.
        /// </summary>
        private void ExecuteMapItemdbClickCommand(FeaturePostionPayload payload)
        {
            if (payload.Type == "stickynote" || payload.Type == "highlight")
            {
                if (_editTextFloatingVmContent == null)
                {
                    _editTextFloatingVmContent = GetFloatingContentVm();
                }

                _editTextFloatingVmContent.NoteText = payload.Text;
                _editTextFloatingVmContent.Type = payload.Type;
                _editTextFloatingVmContent.Id = payload.Id;
                _editTextFloatingVmContent.SaveCommand = StickyNoteSaveCommand;
                _floatingVmWrapper = _resourceVm.ShowFloatingWindow(GetAssociatedFloatingVm(), false);
            }
        }


        /// <summary>
        /// Last selected map feature; loading and RequestSaveObject set it back to null, which
        /// stops the setters from forwarding edits.
        /// </summary>
        private MapFeaturePayload _selectedMapItem;
        /// <summary>
        /// True while ExecuteMapItemFeatureCommand copies a selected feature into the panel, so the
        /// setters do not send those same values back to the map.
        /// </summary>
        private bool _isChangeRequested = false;

        /// <summary>
        /// Clears all selection flags, then mirrors the selected feature into the editors with the
        /// guard raised. A null payload or an unknown type leaves every flag false. The guard is
        /// lowered at the end, so later user edits are forwarded again.
        /// </summary>
        private void ExecuteMapItemFeatureCommand(MapFeaturePayload payload)
        {
            _selectedMapItem = payload;
            LinkItemSelected = false;
            StickyItemSelected = false;
            ResourceIconSelected = false;
            _isChangeRequested = true;
            if (payload != null)
            {
                switch (payload.Type)
                {
                    case "highlight":
                        // With no matching shape, FirstOrDefault yields a default pair whose key
                        // and value are null.
                        SelectedShape = ShapeList.FirstOrDefault(k => k.Key == payload.Shape);
                        // Opacity is parsed with the invariant culture and truncated by the cast:
                        // "0.5" gives 50 and "0.456" gives 45.
                        FillSize = (int)(double.Parse(payload.Opacity, CultureInfo.InvariantCulture) * 100);
                        SelectedColor = payload.Color;
                        LinkItemSelected = true;
                        break;
                    case "icon":
                        ResourceIconSelected = true;
                        break;
                    case "stickynote":
                        SelectedFontStyle = FontStyleList.FirstOrDefault(k => k.Key == payload.FontName);
                        SelectedFontSize = FontSizeList.FirstOrDefault(k => k.Value == payload.FontSize);
                        SelectedColor = payload.Color;
                        StickyItemSelected = true;
                        break;
                    default:
                        break;
                }
            }

            _isChangeRequested = false;
        }

        /// <summary>
        /// Cleans up the highlight dialog so the next opening starts fresh, then hides it.
        /// </summary>
        private void ExecuteLinkhighlightCancelCommand()
        {
            _highlightDialogVm.Cleanup();
            HideDialog(_dialogVm);
        }


        /// <summary>
        /// Expects at least one item, since mapItemVms[0] is read. A single map loads fully and
        /// expands the panel. Several maps only summarize visibility: IsVisible is true when all
        /// are visible, and a change is tracked against that value.
        /// </summary>
        internal void Load(MapItemVm[] mapItemVms)
        {
            AreMultipleSelected = mapItemVms.Length > 1;
            if (mapItemVms.Length == 1)
            {
                Load(mapItemVms[0].ResourceModel);
                IsPanelExpanded = true;
            }
            else
            {
                IsVisible = mapItemVms.ToList().All(s => s.ResourceModel.Visible);
                var visible = IsVisible;
                RegisterProp(nameof(IsVisible), () => !(IsVisible == visible));
            }

            AllowRestrictFeature = !AreMultipleSelected && mapItemVms[0].ResourceModel.MapType == MapTypeEnum.Image;
        }

        public ICommand CloseFloatingViewCommand { get; set; }

        /// <summary>
        /// Returns null when no editor content exists yet; otherwise it sets the floating window's
        /// cancel command so closing goes through CloseFloatingView.
        /// </summary>
        private FloatingVm GetAssociatedFloatingVm()
        {
            var vm = _editTextFloatingVmContent?.GetFloatingVm();
            if (vm != null)
                vm.CancelCommand = CloseFloatingViewCommand;
            return vm;
        }

        private EditTextFloatingVmContent GetFloatingContentVm()
        {
            return new EditTextFloatingVmContent();
        }

        /// <summary>
        /// Clears the feature selection, resets the container and builds a new resource view model
        /// for the model. This class's commands are attached to it before it is placed in the
        /// container, so callbacks from it reach this panel.
        /// </summary>
        private void LoadMapResource(ResourceModel? resourceModel)
        {
            _selectedMapItem = null;
            LinkItemSelected = false;
            StickyItemSelected = false;
            ResourceIconSelected = false;
            if (resourceModel != null)
            {
                ConfigResourceContainerVm.Reset();
                _resourceVm = ResourceFactory.GetResourceVm(resourceModel, null, false) as ConfigMapResourceVm;
                _resourceVm.AddMapResourceCommand = AddMapResourceCommand;
                _resourceVm.RemoveMapResourceCommand = RemoveMapResourceCommand;
                _resourceVm.SaveCommand = MapSaveCommand;
                _resourceVm.MapItemFeatureCommand = MapItemFeatureCommand;
                _resourceVm.MapItemdbclickCommand = MapItemdbclickCommand;
                _resourceVm.SetMapDirtyCommand = SetMapToDirtyCommand;
                _resourceVm.ShowConfirmtionDialogCommand = ShowConfirmtionDialogCommand;
                ConfigResourceContainerVm.ResourceVm = _resourceVm;
            }
        }

        #region bind property

        public string Remarks
        {
            get => _remarks;
            set => SetProperty(ref _remarks, value);
        }

        public Guid Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>
        /// Blank or whitespace names register an error through SetError.
        /// </summary>
        public string? Name
        {
            get => _name;
            set => SetProperty(ref _name, value, () => { SetError(string.IsNullOrWhiteSpace(_name)); });
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public string? NumericId
        {
            get => _numericId;
            set => SetProperty(ref _numericId, value);
        }

        #endregion

        #region load

        /// <summary>
        /// A null model is stored and the method returns, leaving the previous values in place.
        /// Otherwise the fields are copied, MapItems is rebuilt, the resource view is created, and
        /// change tracking is registered after the values are set, so the loaded values become the
        /// baseline.
        /// </summary>
        public void Load(ResourceModel? resourceModel)
        {
            _resourceModel = resourceModel;
            if (_resourceModel == null)
            {
                return;
            }

            Id = resourceModel.Id;
            Name = resourceModel.Name;
            NumericId = resourceModel.ShortcutNumber?.ToString();
            Remarks = resourceModel.Description;
            IsVisible = resourceModel.Visible;
            IconSize = resourceModel.MapIconSize;
            // A MapImage that is null or not fitted gives "Actual Size".
            ActualSizeContent = resourceModel.MapImage?.Fit == true ? "Fit to Page" : "Actual Size";
            MapItems = new ObservableCollection<MapItemsVm>(resourceModel.MapItems.Select(s => new MapItemsVm()
            {
                Data = s.Data,
                Type = s.Type
            }).ToList());
            LoadMapResource(_resourceModel);
            RegisterNotifications();
            AllowRestrictFeature = !AreMultipleSelected && _resourceModel.MapType == MapTypeEnum.Image;
        }

        #endregion

        private bool _isSliderVisible;

        public bool IsSliderVisible
        {
            get => _isSliderVisible;
            set => SetProperty(ref _isSliderVisible, value);
        }

        private bool _isPanelExpanded;

        public bool IsPanelExpanded
        {
            get => _isPanelExpanded;
            set => SetProperty(ref _isPanelExpanded, value);
        }

        /// <summary>
        /// Snapshots each loaded value; a property counts as changed while it differs from its
        /// snapshot. Editing a loaded name "Lobby" to "Lobby 2" marks it changed, and setting it
        /// back to "Lobby" clears the change.
        /// </summary>
        private void RegisterNotifications()
        {
            var name = Name;
            RegisterProp(nameof(Name), () => Name != name);
            var remark = Remarks;
            RegisterProp(nameof(Remarks), () => remark != Remarks);
            var visible = IsVisible;
            RegisterProp(nameof(IsVisible), () => !(IsVisible == visible));
            var id = NumericId;
            RegisterProp(nameof(NumericId), () => NumericId != id);
        }

        /// <summary>
        /// Reloads from the stored model, replacing the panel's values with the model's.
        /// </summary>
        internal void Reload()
        {
            Load(_resourceModel);
        }

        #region Save and cancel

        /// <summary>
        /// Clears the feature selection first, so pending editor changes stop being forwarded, then
        /// asks the resource view for its save object.
        /// </summary>
        public void RequestSaveObject()
        {
            _selectedMapItem = null;
            LinkItemSelected = false;
            StickyItemSelected = false;
            _resourceVm?.RequestSaveObject();
        }

        public void GetSaveObject()
        {
        }

        /// <summary>
        /// Requires a loaded model. A non-empty Id gives a MapUpdateModel whose items get newly
        /// built MapDataModel copies; an empty Id gives a MapModel that reuses each item's Data.
        /// Missing coordinates default to 1, missing permissions to OPERATE, and Zoom is 1 for
        /// image maps and 0 otherwise.
        /// </summary>
        internal MapCommonModel GetMapModel()
        {
            if (_resourceModel.Id != Guid.Empty)
            {
                return new MapUpdateModel()
                {
                    Description = Remarks,
                    Enabled = true,
                    Fixed = false,
                    Id = _resourceModel.Id,
                    Latitude = _resourceModel.Latitude ?? 1,
                    Longitude = _resourceModel.Longitude ?? 1,
                    MapIconSize = IconSize,
                    MapImage = _resourceModel.MapImage,
                    MapItems = MapItems!.Select(v => new MapItemsUpdateDetail()
                    {
                        Type = v.Type,
                        Data = new MapDataModel()
                        {
                            Latitude = v.Data.Latitude,
                            Longitude = v.Data.Longitude,
                            MapItemType = v.Data.MapItemType,
                            PropertyBag = v.Data.PropertyBag,
                            PropertyBagDetails = v.Data.PropertyBagDetails,
                            ResourceId = v.Data.ResourceId,
                            Rotation = v.Data.Rotation,
                            Scale = v.Data.Scale
                        },
                    }).ToList(),
                    MapType = _resourceModel.MapType,
                    Name = Name,
                    ResourceType = _resourceModel.ResourceType,
                    ShortcutNumber = NumericId,
                    Permissions = _resourceModel.Permissions ??
                                  new ResourcePermission[] { ResourcePermission.OPERATE },
                    Visible = IsVisible,
                    Zoom = _resourceModel.MapType == MapTypeEnum.Image ? 1 : 0
                };
            }
            else
            {
                return new MapModel()
                {
                    Description = Remarks,
                    Enabled = true,
                    Fixed = false,
                    Id = _resourceModel.Id,
                    Latitude = _resourceModel.Latitude ?? 1,
                    Longitude = _resourceModel.Longitude ?? 1,
                    MapIconSize = IconSize,
                    MapImage = _resourceModel.MapImage,
                    MapItems = MapItems!.Select(v => new MapItemsDetail()
                    {
                        Type = v.Type,
                        Data = v.Data
                    }).ToList(),
                    MapType = _resourceModel.MapType,
                    Name = Name,
                    ResourceType = _resourceModel.ResourceType,
                    ShortcutNumber = NumericId,
                    Permissions = _resourceModel.Permissions ??
                                  new ResourcePermission[] { ResourcePermission.OPERATE },
                    Visible = IsVisible,
                    Zoom = _resourceModel.MapType == MapTypeEnum.Image ? 1 : 0
                };
            }
        }

        #endregion

        private int _iconSize;

        /// <summary>
        /// Every change goes straight to the current resource view model, if one exists.
        /// </summary>
        public int IconSize
        {
            get => _iconSize;
            set => SetProperty(ref _iconSize, value, () =>
            {
                _resourceVm?.ChangeIconSize(_iconSize);
            });
        }

        private bool _showColorEditor;

        public bool ShowColorEditor
        {
            get => _showColorEditor;
            set => SetProperty(ref _showColorEditor, value);
        }

        public ICommand OpenColorEditorCommand => _openColorEditorCommand ??= new DelegateCommand(ExecuteOpenColorEditorCommand);

        private void ExecuteOpenColorEditorCommand()
        {
            ShowColorEditor = true;
        }

        /// <summary>
        /// The colour goes to a selected highlight or sticky note, outside selection sync; with no
        /// selection it is only stored.
        /// </summary>
        public string SelectedColor
        {
            get => _selectedColor;
            set => SetProperty(ref _selectedColor, value, () =>
            {
                if (_selectedMapItem?.Type == "highlight" && !_isChangeRequested)
                {
                    _resourceVm.ChangeHighlightColor(_selectedColor);
                }
                else if (_selectedMapItem?.Type == "stickynote" && !_isChangeRequested)
                {
                    _resourceVm.ChangeStickyNoteColor(_selectedColor);
                }
            });
        }


        public ICommand ColorSelectionCommand => _colorSelectionCommand ??=
            new DelegateCommand<string>(ExecuteColorSelectionCommand);

        private void ExecuteColorSelectionCommand(string color)
        {
            SelectedColor = color;
        }

        public ICommand CancelColorCommand => _cancelColorCommand ??=
            new DelegateCommand(ExecuteCancelColorCommand);

        private void ExecuteCancelColorCommand()
        {
            ShowColorEditor = false;
        }

        public ICommand SaveColorCommand => _saveColorCommand ?? (_saveColorCommand = new DelegateCommand<object>(ExecuteSaveColorCommand));

        private ICommand? _openColorEditorCommand;
        private ICommand _colorSelectionCommand;
        private ICommand? _cancelColorCommand;
        private DelegateCommand<EditTextFloatingVmContent> _tickyNoteSaveCommand;
        private ICommand _saveColorCommand;

        /// <summary>
        /// Stores the parameter's string form as the colour and closes the editor.
        /// </summary>
        private void ExecuteSaveColorCommand(object color)
        {
            SelectedColor = color.ToString();
            ShowColorEditor = false;
        }

        /// <summary>
        /// Clears the change registrations made at load and resets the change status.
        /// </summary>
        public void Unload()
        {
            base.ClearRegistries();
            ResetChangeStatus();
        }

        internal void SetDirtyStatus()
        {
            SetDirty(true);
        }

        /// <summary>
        /// Copies only the name, visibility, shortcut number and remarks onto the given model; its
        /// other fields are left as they are.
        /// </summary>
        internal void UpdatedModel(MapUpdateModel model)
        {
            model.Name = Name;
            model.Visible = IsVisible;
            model.ShortcutNumber = NumericId;
            model.Description = Remarks;
        }
    }
}
