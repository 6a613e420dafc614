/*
 * Drives the PTZ settings page of a video channel. It loads the channel's presets and preset tours
 * from IVideoChannelService into observable collections of item view models, and wraps each
 * collection in a filtered collection view. Camera moves, zoom, going to a preset and starting or
 * stopping a tour are passed straight to the service. Presets are added, edited, saved and deleted
 * one at a time with immediate service calls, and most of these end in a full reload through
 * InitSetting. Tour changes are tracked through RegisterObject, and Save sends them together, but
 * only for tours marked dirty. InitSetting has to run first: it fills the cached preset list and
 * the preset limit, and it hooks the collection-change handlers that build the views.
 */
namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    using Models;
    using Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Threading;
    using Dravavik.Common.Contracts;
    using Dravavik.Common.Models;
    using Dravavik.Common.Models.Resources;
    using Dravavik.Common.UI.ViewModels;
    using Dravavik.Common.UI.Helpers;
    using Dravavik.Common.UI.Services;
    using Dravavik.Configuration.Contracts;
    using Dravavik.Configuration.ViewModels.Resources;
using Dravavik.Common.Extensions;

    /// <summary>
    /// Item view models created here get this class's shared command instances, so every preset or
    /// tour action lands in one of the Execute methods below.
    /// </summary>
    public class PtzSettingVm : SettingBaseVm
    {
        /// <summary>
        /// Content of _dialogVm: the picker that lists device presets which can be added to a tour.
        /// Its apply and close commands are wired in the constructor.
        /// </summary>
        public PresetDialogVm PresetDialogVm;

        /// <summary>
        /// Entry in the resource model's SourceProperties that PTZEnabled is derived from and that
        /// ExecutePTZToggleCommand adds or removes.
        /// </summary>
        private readonly string _ptzSource = "MotorizedFocusZoom";
        private readonly IVideoChannelService _videoChannelService;

        /// <summary>
        /// Built lazily by PTZPreset_CollectionChanged on the first change to Presets. Until then
        /// MarkAndApply does nothing.
        /// </summary>
        private CollectionViewVisitor<PtzPresetSettingVm>? _collectionViewVisitor;
        private readonly DialogVm _dialogVm;
        private readonly DialogVm _errorDialogVm;
        /// <summary>
        /// Rebuilt from _presetList by LoadPresetSetting. Each Clear or add raises
        /// CollectionChanged, and that refreshes PresetCollectionView.
        /// </summary>
        private ObservableCollection<PtzPresetSettingVm> _presets = new ObservableCollection<PtzPresetSettingVm>();
        /// <summary>
        /// Last preset list read from the service. It feeds LoadPresetSetting, the add-to-tour
        /// picker and LoadPresetModel, and it is refreshed by InitSetting and
        /// ExecuteAddPTZPresetCommand.
        /// </summary>
        private List<PresetDetails>? _presetList;
        /// <summary>
        /// Set by ExecuteAddPresetToTourCommand when the picker opens, and read by
        /// ExecuteApplyCommand to find the tour that receives the chosen presets.
        /// </summary>
        private PtzTourSettingVm? _selectedPtzTour;
        private ObservableCollection<PtzTourSettingVm> _tours = new ObservableCollection<PtzTourSettingVm>();
        private CollectionViewVisitor<PtzTourSettingVm>? _tourCollectionViewVisitor;
        private readonly AlertVm _alertVm;
        /// <summary>
        /// Maximum preset count reported by the service. It falls back to 0 when the service
        /// returns nothing.
        /// </summary>
        private int _maxAllowedPreset;

        private DelegateCommand? clearFilterTextCommand;
        private DelegateCommand<PtzTourSettingVm>? addPresetToTourCommand;
        private DelegateCommand? addPTZPresetCommand;
        private DelegateCommand? addPTZTourCommand;
        private DelegateCommand<List<SelectableVm<PresetDetails>>>? applySelectedPresetCommand;
        private DelegateCommand? cancelPresetCommand;
        private DelegateCommand<PtzPresetSettingVm>? deletePTZPresetCommand;
        private DelegateCommand<PtzTourSettingVm>? deletePTZTourPresetCommand;
        private DelegateCommand<PtzPresetSettingVm>? editPTZPresetCommand;
        private DelegateCommand<PtzTourSettingVm>? editPTZTourPresetCommand;
        private string? filterText;
        private DelegateCommand? okDialogCommand;
        private DelegateCommand<PanTilt>? panTilCommand;
        private PtzPresetSettingVm? selectedPtzPreset;
        private ICollectionView? presetCollectionView;
        private bool ptzEnabled;
        private bool _presetAdditionInProgress;
        private DelegateCommand<PtzPresetSettingVm>? pTZGoToPresetCommand;
        private DelegateCommand<PtzTourSettingVm>? pTZPresetTourPlayCommand;
        private DelegateCommand? ptzStopMoveCommand;
        private DelegateCommand? pTZToggleCommand;
        private ICollectionView? presetTourCollectionView;
        private DelegateCommand<float?>? ptzZoomInOutCommand;
        private DelegateCommand<PtzPresetSettingVm>? removeTourPresetCommand;
        private DelegateCommand<PtzPresetSettingVm>? savePTZPresetCommand;
        private string? selectedPreset;

        public PtzSettingVm(IVideoChannelService videoChannelService)
        {
            // The commands referenced below are created on first access through their lazy
            // getters, so the dialogs and the item view models share the same instances.
            Header = "PTZ Setting";
            IconKey = IconKeys.PTZCamera;
            ShowFooter = false;
            _videoChannelService = videoChannelService;

            PresetDialogVm = new PresetDialogVm
            {
                ApplyCommand = ApplySelectedPresetCommand,
                CloseCommand = CancelPresetCommand
            };

            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400,
                Height = 500,
                ShowHeader = true,
                CancelCommand = CancelPresetCommand,
                Content = PresetDialogVm
            };

            // The content of this alert is overwritten by ShowMaxErrorDialog, ShowErrorDialog and
            // ShowDupNumericIdErrorDialog before each display. This initial value only matters if
            // the error dialog is shown some other way.
            _alertVm = new AlertVm
            {
                Content = _localeService.GetLocaleString("1"),
                IsCancelVisible = false,
            };

            // Shared by every error message. Both OK and cancel run OkDialogCommand, which only
            // hides it.
            _errorDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 300,
                Height = 200,
                ShowHeader = true,
                Header = "errorTxt",
                Content = _alertVm,
                CancelCommand = OkDialogCommand,
                OkCommand = OkDialogCommand
            };
        }

        /// <summary>
        /// Setting an empty string makes both IsValid overloads accept every item, so the lists
        /// show everything again.
        /// </summary>
        public DelegateCommand ClearFilterTextCommand => clearFilterTextCommand ?? (clearFilterTextCommand = new DelegateCommand(() => FilterText = string.Empty));

        public DelegateCommand<PtzTourSettingVm> AddPresetToTourCommand => addPresetToTourCommand ?? (addPresetToTourCommand = new DelegateCommand<PtzTourSettingVm>(ExecuteAddPresetToTourCommand));

        /// <summary>
        /// CanExecute turns false while PresetAdditionInProgress is set, and ObservesProperty
        /// requeries it. This blocks a second add while the first is still awaiting the service.
        /// </summary>
        public DelegateCommand AddPTZPresetCommand => addPTZPresetCommand ?? (addPTZPresetCommand = new DelegateCommand(ExecuteAddPTZPresetCommand, () => !PresetAdditionInProgress)
            .ObservesProperty(() => PresetAdditionInProgress));

        public DelegateCommand AddPTZTourCommand => addPTZTourCommand ?? (addPTZTourCommand = new DelegateCommand(ExecuteAddPtzTourCommand));

        /// <summary>
        /// Apply is enabled only when the picker passes a non-null list with at least one selected
        /// entry (see CanExecuteApplyCommand).
        /// </summary>
        public DelegateCommand<List<SelectableVm<PresetDetails>>> ApplySelectedPresetCommand => applySelectedPresetCommand ?? (applySelectedPresetCommand = new DelegateCommand<List<SelectableVm<PresetDetails>>>(ExecuteApplyCommand, CanExecuteApplyCommand));

        public DelegateCommand CancelPresetCommand => cancelPresetCommand ?? (cancelPresetCommand = new DelegateCommand(ExecuteCancelPresetCommand));

        public DelegateCommand<PtzPresetSettingVm> DeletePTZPresetCommand => deletePTZPresetCommand ?? (deletePTZPresetCommand = new DelegateCommand<PtzPresetSettingVm>(ExecuteDeletePTZPresetCommand));

        public DelegateCommand<PtzTourSettingVm> DeletePTZTourPresetCommand => deletePTZTourPresetCommand ?? (deletePTZTourPresetCommand = new DelegateCommand<PtzTourSettingVm>(ExecuteDeletePTZTourCommand));

        public DelegateCommand<PtzPresetSettingVm> EditPTZPresetCommand => editPTZPresetCommand ?? (editPTZPresetCommand = new DelegateCommand<PtzPresetSettingVm>(ExecuteEditPTZPresetCommand));

        public DelegateCommand<PtzTourSettingVm> EditPTZTourPresetCommand => editPTZTourPresetCommand ?? (editPTZTourPresetCommand = new DelegateCommand<PtzTourSettingVm>(ExecuteEditPTZTourPresetCommand));

        public string FilterText
        {
            get => filterText;
            // A filter change re-applies both the preset view and the tour view, because one text
            // box filters both lists.
            set => SetProperty(ref filterText, value, () =>
            {
                MarkAndApply();
                TourMarkAndApply();
            }, nameof(FilterText));
        }

        public DelegateCommand OkDialogCommand => okDialogCommand ?? (okDialogCommand = new DelegateCommand(ExecuteOkDialogCommand));

        public DelegateCommand<PanTilt> PanTiltCommand => panTilCommand ?? (panTilCommand = new DelegateCommand<PanTilt>(ExecutePanTiltCommand));

        public PtzPresetSettingVm SelectedPtzPreset
        {
            get => selectedPtzPreset;
            // Selecting a preset in the list moves the camera right away, through the same path as
            // PTZGoToPresetCommand.
            set => SetProperty(ref selectedPtzPreset, value, () =>
            {
                ExecutePTZGoToPresetCommand(selectedPtzPreset);
            }, nameof(SelectedPtzPreset));
        }

        public ICollectionView PresetCollectionView
        {
            get => presetCollectionView;
            set => SetProperty(ref presetCollectionView, value, nameof(PresetCollectionView));
        }

        public ObservableCollection<PtzPresetSettingVm> Presets
        {
            get => _presets;
            set => SetProperty(ref _presets, value, nameof(Presets));
        }

        public bool PTZEnabled
        {
            get => ptzEnabled;
            set => SetProperty(ref ptzEnabled, value, nameof(PTZEnabled));
        }

        public bool PresetAdditionInProgress
        {
            get => _presetAdditionInProgress;
            set => SetProperty(ref _presetAdditionInProgress, value, nameof(PresetAdditionInProgress));
        }

        public DelegateCommand<PtzPresetSettingVm> PTZGoToPresetCommand => pTZGoToPresetCommand ?? (pTZGoToPresetCommand = new DelegateCommand<PtzPresetSettingVm>(ExecutePTZGoToPresetCommand));

        public DelegateCommand<PtzTourSettingVm> PTZPresetTourPlayCommand => pTZPresetTourPlayCommand ?? (pTZPresetTourPlayCommand = new DelegateCommand<PtzTourSettingVm>(ExecutePTZPresetTourPlayCommand));

        public DelegateCommand PtzStopMoveCommand => ptzStopMoveCommand ?? (ptzStopMoveCommand = new DelegateCommand(ExecutePtzStopMoveCommand));

        public DelegateCommand PTZToggleCommand => pTZToggleCommand ?? (pTZToggleCommand = new DelegateCommand(ExecutePTZToggleCommand));

        public ICollectionView PtzTourCollectionView
        {
            get => presetTourCollectionView;
            set => SetProperty(ref presetTourCollectionView, value, nameof(PtzTourCollectionView));
        }

        public ObservableCollection<PtzTourSettingVm> PTZTours
        {
            get => _tours;
            set => SetProperty(ref _tours, value, nameof(PTZTours));
        }

        public DelegateCommand<float?> PtzZoomInOutCommand => ptzZoomInOutCommand ?? (ptzZoomInOutCommand = new DelegateCommand<float?>(ExecutePtzZoomInOutCommand));

        public DelegateCommand<PtzPresetSettingVm> RemoveTourPresetCommand => removeTourPresetCommand ?? (removeTourPresetCommand = new DelegateCommand<PtzPresetSettingVm>(ExecuteRemovePTZPresetCommand));

        public DelegateCommand<PtzPresetSettingVm> SavePTZPresetCommand => savePTZPresetCommand ?? (savePTZPresetCommand = new DelegateCommand<PtzPresetSettingVm>(ExecuteSavePTZPresetCommand));

        public DelegateCommand SearchCommand { get; set; }

        public string SelectedPreset
        {
            // While nothing has been selected, the getter returns the localized
            // "no_preset_selected" text, so bindings never show null.
            get => selectedPreset ?? _localeService.GetLocaleString("no_preset_selected");
            set => SetProperty(ref selectedPreset, value, nameof(SelectedPreset));
        }

        /// <summary>
        /// Handlers are detached before the collections are cleared, so Clear does not queue
        /// dispatcher work that would rebuild the views during teardown.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            base.ClearRegistries();

            Presets.CollectionChanged -= PTZPreset_CollectionChanged;
            PTZTours.CollectionChanged -= PTZTours_CollectionChanged;

            // Dispose ViewModels
            foreach (var preset in Presets)
            {
                preset.Dispose();
            }

            // Clearing after disposal leaves no disposed item view models reachable through the
            // bound collections.
            Presets.Clear();

            foreach (var tour in PTZTours)
            {
                tour.Dispose();
            }

            PTZTours?.Clear();

            // Detach collection views
            (PtzTourCollectionView as CollectionView)?.DetachFromSourceCollection();
            (PresetCollectionView as CollectionView)?.DetachFromSourceCollection();
        }

        /// <summary>
        /// This method is async void, so nothing can await it and any failure is caught here. It is
        /// also called again after a preset is saved or deleted, to reload everything from the
        /// service.
        /// </summary>
        public override async void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            try
            {
                base.InitSetting(resourceModel, metaInfo);

                // Runs before the null check, so the apply-all command is set up even when there
                // is no resource.
                InitApplyAllCommand(false);

                if (resourceModel == null)
                {
                    return;
                }

                AvStrategyVisitor.AcceptHost(this, resourceModel);
                ShowProgressSpinner();

                // PTZEnabled is true exactly when SourceProperties does not contain _ptzSource. A
                // null SourceProperties gives null, and null != true is true.
                PTZEnabled = _resourceModel.SourceProperties?.Contains(_ptzSource) != true;

                var max = _videoChannelService.GetMaxPreset(resourceModel.Id);
                var presetList = _videoChannelService.GetPresets(resourceModel.Id);

                // Both service calls run concurrently. ConfigureAwait(true) resumes on the UI
                // context, which the bound collections touched below need.
                await Task.WhenAll(max, presetList).ConfigureAwait(true);

                var maxPreset = max.Result;
                _maxAllowedPreset = maxPreset?.MaxPresets ?? 0;

                _presetList = presetList.Result;

                // Unsubscribing before subscribing keeps one handler per collection, even though
                // InitSetting runs many times on the same instance.
                Presets.CollectionChanged -= PTZPreset_CollectionChanged;
                PTZTours.CollectionChanged -= PTZTours_CollectionChanged;

                Presets.CollectionChanged += PTZPreset_CollectionChanged;
                PTZTours.CollectionChanged += PTZTours_CollectionChanged;

                // Presets is rebuilt synchronously from the cached list, while tours need their
                // own service call.
                LoadPresetSetting();
                await LoadTourSetting();
                HideProgressSpinner();
            }
            catch (Exception)
            {
                HideProgressSpinner();
            }
        }

        /// <summary>
        /// Rebuilds both lists for the newly loaded resource. Presets come from the cached
        /// _presetList rather than a fresh service read, and errors are ignored.
        /// </summary>
        public override async void Load(ConfigVideoResourceVm configVideoResourceVm)
        {
            try
            {
                base.Load(configVideoResourceVm);

                LoadPresetSetting();
                await LoadTourSetting();
            }
            catch (Exception)
            {
            }
        }

        private void ShowMaxErrorDialog()
        {
            _alertVm.Content = _localeService.GetLocaleString("ptz_limit_error_message");
            ShowDialog(_errorDialogVm);
        }

        private void ShowErrorDialog()
        {
            _alertVm.Content = _localeService.GetLocaleString("1");
            ShowDialog(_errorDialogVm);
        }

        private void ShowDupNumericIdErrorDialog()
        {
            _alertVm.Content = _localeService.GetLocaleString("ptz_numeric_duplication_error_message");
            ShowDialog(_errorDialogVm);
        }

        /// <summary>
        /// Tours are disposed and cleared, the change registries are emptied, and the dirty flag is
        /// cleared before reloading. Any tour edits that were not saved are therefore dropped, and
        /// the reloaded tours are registered afresh by LoadTourSetting.
        /// </summary>
        public override async void Reset()
        {
            try
            {
                ShowProgressSpinner();

                base.Reset();

                foreach (var item in PTZTours)
                {
                    item.Dispose();
                }

                PTZTours.Clear();

                base.ClearRegistries();
                SetDirty(false);

                LoadPresetSetting();
                await LoadTourSetting();
                HideProgressSpinner();
            }
            catch (Exception)
            {
                HideProgressSpinner();
                ShowErrorDialog();
            }
        }

        /// <summary>
        /// Tours keep their own change status, so each one is reset here along with the base state.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();

            foreach (var item in PTZTours)
            {
                item.ResetChangeStatus();
            }

            SetDirty(false);
        }

        /// <summary>
        /// Shortcut numbers are checked for duplicates across presets and tours before anything is
        /// sent. If a duplicate exists, the error dialog opens and nothing is saved.
        /// </summary>
        public override async Task<bool> Save(bool suppressSpinner)
        {
            if (!ValidateDupNumericId())
            {
                ShowDupNumericIdErrorDialog();
                return false;
            }

            ShowGlobalSpinner = !suppressSpinner;

            // Only tours with IsDirty set are sent. When none are dirty, the spinner is turned off
            // and the method returns false.
            var tourDetailsVm = PTZTours.Where(p => p.IsDirty).ToList();
            var ptzPresetToursModels = tourDetailsVm.Select(v => v.GetModel()).ToList();
            if (ptzPresetToursModels.Any())
            {
                // One UpdatePtzTour call per dirty tour, all running in parallel. The result array
                // holds one bool per tour.
                var result = await Task.WhenAll(ptzPresetToursModels.Select(s => _videoChannelService.UpdatePtzTour(s, _resourceModel.Id)));
                ShowGlobalSpinner = false;

                // Success needs every call to return true. After that, edit mode is closed on the
                // saved tours, change tracking is reset and the change is audited. If any call
                // fails, only the error dialog is shown, and the tours stay dirty and in edit
                // mode.
                if (result.ToList().TrueForAll(s => s))
                {
                    tourDetailsVm.ForEach(t => t.IsInEditMode = false);
                    ResetChangeStatus();
                    await _auditLogger.Log("ConfigVideoChannel", "Modification", "Update",
                        $"{"Ptz settings"} changed for {_resourceModel?.Name}");
                    return true;
                }
                else
                {
                    ShowErrorDialog();
                }
            }
            else
            {
                ShowGlobalSpinner = false;
            }

            return false;
        }

        private bool CanExecuteApplyCommand(List<SelectableVm<PresetDetails>> presets)
        {
            if (presets == null)
            {
                return false;
            }

            return presets.Any(v => v.IsSelected);
        }

        private void ExecuteAddPresetToTourCommand(PtzTourSettingVm PtzTour)
        {
            if (PtzTour != null)
            {
                _selectedPtzTour = PtzTour;

                // Only presets not already in the tour, compared by PresetToken, are offered. For
                // example, with device presets A, B and C and a tour holding B, the picker lists A
                // and C. If _presetList is null, the picker gets null.
                var presetList = _presetList?.Where(v => PtzTour.Presets?.Any(p => p.PresetToken == v.PresetToken) != true).ToList();
                PresetDialogVm.LoadPresets(presetList, PtzTour.Token);

                _dialogVm.Header = _localeService.GetLocaleString("ptz_add_preset");
                ShowDialog(_dialogVm);
            }
        }

        private async void ExecuteAddPTZPresetCommand()
        {
            try
            {
                // The limit test is an equality check on the current count. With a limit of 3 and
                // 3 presets, the error dialog opens. If the service reported no limit,
                // _maxAllowedPreset is 0, so adding is refused even when the list is empty.
                if (_maxAllowedPreset == Presets.Count)
                {
                    ShowMaxErrorDialog();
                    return;
                }

                PresetAdditionInProgress = true;
                // The device list is read again and the view rebuilt before a name is chosen, so
                // the unique name is checked against current names.
                _presetList = await _videoChannelService.GetPresets(_resourceModel.Id);
                LoadPresetSetting();

                string presetName = GetUniqueName("Preset", Presets.Select(p => p.PresetName).ToList());
                var result = await _videoChannelService.AddPtzPreset(presetName, _resourceModel.Id);

                // The service must return a preset with a non-blank token. Otherwise nothing is
                // added and the generic error dialog opens.
                if (!string.IsNullOrWhiteSpace(result?.PresetToken?.Trim()))
                {
                    // The chosen name is copied onto the returned model before it is loaded into
                    // the new item.
                    result.PresetName = presetName;

                    PtzPresetSettingVm ptzPresetSettingVm = new PtzPresetSettingVm
                    {
                        SavePTZPresetCommand = SavePTZPresetCommand,
                        EditPTZPresetCommand = EditPTZPresetCommand,
                        PTZGoToPresetCommand = PTZGoToPresetCommand,
                        DeletePTZPresetCommand = DeletePTZPresetCommand
                    };
                    ptzPresetSettingVm.LoadModel(result);
                    Presets.Add(ptzPresetSettingVm);
                }
                else
                {
                    ShowErrorDialog();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                PresetAdditionInProgress = false;
            }
        }

        /// <summary>
        /// Counts up from 1 until neither "name N" nor "nameN" is taken, and always returns the
        /// spaced form. For example, with existing names "Preset 1" and "Preset2", counts 1 and 2
        /// both collide, so the result is "Preset 3".
        /// </summary>
        string GetUniqueName(string name, List<string> existingNames)
        {
            int count = 1;
            while (existingNames.Any(v => v == $"{name} {count}" || v == $"{name}{count}")) count++;
            return $"{name} {count}";
        }

        /// <summary>
        /// Same search as GetUniqueName, with the two spellings checked in the other order. For
        /// example, with "Tour1" taken, the result is "Tour 2".
        /// </summary>
        string GetUniqueTourName(string name, List<string> existingNames)
        {
            int count = 1;
            while (existingNames.Any(v => v == $"{name}{count}" || v == $"{name} {count}")) count++;
            return $"{name} {count}";
        }

        private async void ExecuteAddPtzTourCommand()
        {
            try
            {
                string tourName = GetUniqueTourName("Tour", PTZTours.Select(p => p.TourName).ToList());
                // The service returns the new tour's token as a string. A blank or null result
                // counts as failure.
                string result = await _videoChannelService.AddPtzTour(tourName, _resourceModel.Id);

                if (!string.IsNullOrWhiteSpace(result?.Trim()))
                {
                    var tourDetails = new PTZPresetTourDetails { Name = tourName, Token = result.Trim() };

                    PtzTourSettingVm ptzTourVm = new PtzTourSettingVm
                    {
                        DeletePTZTourPresetCommand = DeletePTZTourPresetCommand,
                        PTZPresetTourPlayCommand = PTZPresetTourPlayCommand,
                        EditPTZTourPresetCommand = EditPTZTourPresetCommand,
                        AddPresetToTourCommand = AddPresetToTourCommand
                    };


                    // The new tour is registered for change tracking before it is loaded and
                    // shown, as LoadTourSetting does through RegisterProp for loaded tours.
                    RegisterObject(ptzTourVm, false);
                    // A new tour starts with no presets, so null is passed for the preset list.
                    ptzTourVm.LoadModel(tourDetails, null);
                    PTZTours.Add(ptzTourVm);
                }
                else
                {
                    ShowErrorDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ExecuteApplyCommand(List<SelectableVm<PresetDetails>> presets)
        {
            if (_selectedPtzTour != null && presets != null)
            {
                if (presets.Any(v => v.IsSelected))
                {
                    // The tour is looked up again by token in PTZTours, so the presets go into the
                    // instance that is currently in the list.
                    var ptVm = PTZTours.FirstOrDefault(v => v.Token == _selectedPtzTour.Token);
                    ptVm.Presets ??= new ObservableCollection<PtzPresetSettingVm>();

                    // Each selected device preset becomes a new tour entry with default values.
                    // Speed is 0.5 for pan, tilt and zoom, stay duration is 5, and IsHome is
                    // false.
                    List<PtzPresetSettingVm>? ptzTourPreset = presets.Where(v => v.IsSelected).Select(p =>
                    {
                        // The fresh Guid lets ExecuteRemovePTZPresetCommand tell apart entries
                        // that share a PresetToken, since it matches on both token and Id.
                        PtzPresetSettingVm ptzPresetSettingVm = new PtzPresetSettingVm
                        {
                            Id = Guid.NewGuid(),
                            PresetToken = p.Item.PresetToken,
                            PresetName = p.Item.PresetName,
                            ShortcutNumber = p.Item.ShortcutNumber?.ToString(),
                            Speed = new Speed() { PanTilt = new PanTilt() { X = 0.5f, Y = 0.5f }, Zoom = new Zoom() { X = 0.5f } },
                            IsHome = false,
                            StayDuration = 5,
                            RemoveTourPresetCommand = RemoveTourPresetCommand,
                            PTZGoToPresetCommand = PTZGoToPresetCommand
                        };

                        // The entry's change state is recorded and the entry is registered for
                        // tracking, so the tour's changes can be seen and sent by Save.
                        ptzPresetSettingVm.RegisterChanges();
                        RegisterObject(ptzPresetSettingVm, false);

                        return ptzPresetSettingVm;
                    }).ToList();

                    if (ptzTourPreset != null && ptzTourPreset.Any())
                    {
                        ptVm.Presets.AddRange(ptzTourPreset);
                    }

                    // Hide dialog
                    HideDialog(_dialogVm);
                }
            }
        }

        private void ExecuteCancelPresetCommand()
        {
            HideDialog(_dialogVm);
        }

        /// <summary>
        /// Runs the service delete, removes the preset from the list only on success, and then
        /// reloads the whole page through InitSetting whether or not the delete succeeded.
        /// </summary>
        private async void ExecuteDeletePTZPresetCommand(PtzPresetSettingVm preset)
        {
            try
            {
                ShowProgressSpinner();

                if (await _videoChannelService.DeletePtzPreset(preset.PresetToken, _resourceModel.Id))
                {
                    Presets.Remove(preset);
                }

                // The spinner is hidden before InitSetting, which shows and hides its own.
                HideProgressSpinner();
                InitSetting(_resourceModel, null);
            }
            catch (Exception)
            {
                HideProgressSpinner();
            }
        }

        private async void ExecuteDeletePTZTourCommand(PtzTourSettingVm tour)
        {
            try
            {
                ShowProgressSpinner();

                // The token is trimmed before it is sent. On success the tour is taken out of the
                // list, passed to RegisterObject with true, and disposed.
                if (await _videoChannelService.DeletePtzTourPreset(tour.Token?.Trim(), _resourceModel.Id))
                {
                    PTZTours.Remove(tour);

                    RegisterObject(tour, true);
                    tour.Dispose();
                }

                HideProgressSpinner();
            }
            catch (Exception)
            {
                HideProgressSpinner();
                ShowErrorDialog();
            }
        }

        /// <summary>
        /// Edit mode opens only after the service accepts the edit request. A failed call or an
        /// exception leaves the item unchanged.
        /// </summary>
        private async void ExecuteEditPTZPresetCommand(PtzPresetSettingVm preset)
        {
            try
            {
                PtzPresetSettingVm? presetToEdit = preset;

                if (presetToEdit != null)
                {
                    if (await _videoChannelService.EditPtzPreset(preset.PresetToken, _resourceModel.Id))
                    {
                        presetToEdit.IsInEditMode = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only toggles the tour's local edit mode. No service call is made, and changes are sent
        /// later by Save.
        /// </summary>
        private void ExecuteEditPTZTourPresetCommand(PtzTourSettingVm tourVm)
        {
            tourVm.IsInEditMode = !tourVm.IsInEditMode;
        }

        private void ExecuteOkDialogCommand()
        {
            HideDialog(_errorDialogVm);
        }

        private async void ExecutePanTiltCommand(PanTilt panTilt)
        {
            try
            {
                if (_resourceModel != null)
                {
                    // Pan and tilt move with zoom fixed at 0. ExecutePtzZoomInOutCommand uses the
                    // same service call with pan and tilt at 0.
                    await _videoChannelService.SetVideoStreamMove(_resourceModel.Id, panTilt.X, panTilt.Y, 0);
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ExecutePTZGoToPresetCommand(PtzPresetSettingVm preset)
        {
            try
            {
                if (preset != null)
                {
                    // The label is updated before the camera move is awaited, so it changes even
                    // if GoToPtzPreset then fails.
                    SelectedPreset = preset.PresetName;
                    await _videoChannelService.GoToPtzPreset(preset.PresetToken, _resourceModel.Id);
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ExecutePTZPresetTourPlayCommand(PtzTourSettingVm tour)
        {
            try
            {
                // AutoPlay picks the operation. A playing tour is sent Stop and an idle one Start,
                // and the flag flips only when the service confirms.
                PresetOperationType type = tour.AutoPlay ? PresetOperationType.Stop : PresetOperationType.Start;
                if (await _videoChannelService.PTZTourPlayPausePreset(tour.Token, type.ToString(), _resourceModel.Id))
                {
                    tour.AutoPlay = !tour.AutoPlay;
                }

                // The tour name is shown as the current selection whether or not the play or stop
                // call succeeded.
                SelectedPreset = tour.TourName;
            }
            catch (Exception)
            {
            }
        }

        private async void ExecutePtzStopMoveCommand()
        {
            try
            {
                if (_resourceModel != null)
                {
                    await _videoChannelService.StopVideoStreamMove(_resourceModel.Id);
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ExecutePTZToggleCommand()
        {
            try
            {
                if (_resourceModel != null)
                {
                    // Works on a copy of the source properties, so _resourceModel changes only
                    // after the service accepts the update.
                    var sourceProp = _resourceModel.SourceProperties?.ToList() ?? new List<string>();

                    // Check and remove PTZ source property
                    if (sourceProp.Any(v => v.Contains(_ptzSource)) && !PTZEnabled)
                    {
                        sourceProp.Remove(_ptzSource);
                    }
                    // Check and add PTZ source property
                    else if (!sourceProp.Any(v => v.Contains(_ptzSource)) && PTZEnabled)
                    {
                        sourceProp.Add(_ptzSource);
                    }

                    // Get all properties of Video Channel
                    VideoResourceModel? video = await _videoChannelService.GetVideoChannelProperties(_resourceModel.Id);
                    // Update changed source proerty value
                    video.SourceProperties = sourceProp;

                    // On success the local resource model takes the new list and PTZEnabled flips.
                    // On failure both stay as they were.
                    if (await _videoChannelService.UpdateVideoChannelProperties(video))
                    {
                        _resourceModel.SourceProperties = video.SourceProperties.ToArray();
                        PTZEnabled = !PTZEnabled;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ExecutePtzZoomInOutCommand(float? v)
        {
            try
            {
                // A null zoom argument is ignored. Otherwise the value is sent as the zoom
                // component with pan and tilt at 0.
                if (_resourceModel != null && v.HasValue)
                {
                    await _videoChannelService.SetVideoStreamMove(_resourceModel.Id, 0, 0, v.Value);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ExecuteRemovePTZPresetCommand(PtzPresetSettingVm preset)
        {
            // Finds the tour holding this exact entry, matching both token and the per-entry Guid,
            // and removes the entry only from that tour's list. The device preset is not touched.
            var obj = PTZTours.FirstOrDefault(v => v.Presets?.Any(p => p.PresetToken == preset.PresetToken && preset.Id == p.Id) == true);
            obj?.Presets?.Remove(preset);
        }

        /// <summary>
        /// Shortcut numbers are compared as trimmed-free strings across presets and tours together,
        /// and blank ones are skipped. A preset and a tour both using "4" fail validation, while
        /// "04" and "4" do not clash.
        /// </summary>
        private bool ValidateDupNumericId()
        {
            var presetId = Presets.Where(v => !string.IsNullOrWhiteSpace(v.ShortcutNumber)).Select(s => s.ShortcutNumber);
            var tourId = PTZTours.Where(v => !string.IsNullOrWhiteSpace(v.ShortcutNumber)).Select(s => s.ShortcutNumber);
            var result = presetId.Concat(tourId).ToList().GroupBy(g => g).Where(c => c.Count() > 1).ToList();
            if (result.Any())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The duplicate check runs first, and the save is abandoned with an error dialog if two
        /// items share a shortcut number.
        /// </summary>
        private async void ExecuteSavePTZPresetCommand(PtzPresetSettingVm preset)
        {
            try
            {
                if (!ValidateDupNumericId())
                {
                    ShowDupNumericIdErrorDialog();
                    return;
                }

                PtzPresetSettingVm? presetToSave = preset;

                if (presetToSave != null)
                {
                    ShowProgressSpinner();

                    int? shortCutNumber = null;

                    // A shortcut number that is not an integer is saved as null. For example, "12"
                    // is saved as 12, while "abc" or an empty string is saved as null.
                    if (int.TryParse(presetToSave.ShortcutNumber, out int result))
                    {
                        shortCutNumber = result;
                    }

                    var model = new PresetDetails
                    {
                        PresetName = presetToSave.PresetName,
                        PresetToken = presetToSave.PresetToken,
                        ShortcutNumber = shortCutNumber
                    };

                    if (await _videoChannelService.SavePtzPreset(model, _resourceModel.Id).ConfigureAwait(true))
                    {
                        presetToSave.IsInEditMode = false;
                    }

                    HideProgressSpinner();
                    // The page is reloaded from the service after the save, whatever its result,
                    // so the list shows the stored state.
                    InitSetting(_resourceModel, null);
                }

                // The tour view is reassigned and re-filtered here because the reload started by
                // InitSetting does not wait for its tour step.
                PtzTourCollectionView = _tourCollectionViewVisitor?.CollectionView;
                TourMarkAndApply();
            }
            catch (Exception)
            {
                HideProgressSpinner();
                ShowErrorDialog();
            }
        }

        /// <summary>
        /// Filtering runs on the UI dispatcher, and it waits until the first change to Presets has
        /// created the visitor.
        /// </summary>
        private void MarkAndApply()
        {
            Application.Current?.Dispatcher?.InvokeAsync(async () =>
            {
                if (_collectionViewVisitor != null)
                {
                    await _collectionViewVisitor.MarkAndApply();
                }
            });
        }

        /// <summary>
        /// Filter predicate for presets. An item passes when the filter is blank, when its name
        /// contains the trimmed filter (ignoring case), or otherwise when its shortcut number
        /// contains it. For example, filter "2" matches "Preset 2" and also a preset with shortcut
        /// "12".
        /// </summary>
        private bool IsValid(PtzPresetSettingVm ptzPresetVm)
        {
            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                if (!ptzPresetVm.PresetName.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return ptzPresetVm.ShortcutNumber?.ToString().Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase) == true;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as the preset overload, applied to tour name and tour shortcut number.
        /// </summary>
        private bool IsValid(PtzTourSettingVm ptzTourVm)
        {
            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                if (!ptzTourVm.TourName.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return ptzTourVm.ShortcutNumber?.ToString().Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase) == true;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a tour's stored preset entries into list items with only the remove and go-to
        /// commands, and returns an empty list when the tour has no entries.
        /// </summary>
        private List<PtzPresetSettingVm> LoadPresetModel(List<Dravavik.Common.Models.Presets>? ptzTourPreset)
        {
            var result = ptzTourPreset?.Select(p =>
            {
                PtzPresetSettingVm ptzPresetSettingVm = new PtzPresetSettingVm
                {
                    RemoveTourPresetCommand = RemoveTourPresetCommand,
                    PTZGoToPresetCommand = PTZGoToPresetCommand
                };

                // Each entry is loaded together with the cached device preset list.
                ptzPresetSettingVm.LoadModel(p, _presetList);

                return ptzPresetSettingVm;
            }).ToList();

            return result ?? new List<PtzPresetSettingVm>();
        }

        /// <summary>
        /// Rebuilds Presets from _presetList with the full set of preset commands. A null or empty
        /// cache leaves the list empty.
        /// </summary>
        private void LoadPresetSetting()
        {
            Presets.Clear();
            var result = _presetList?.Select(v =>
            {
                var ptzPresetSettingVm = new PtzPresetSettingVm
                {
                    SavePTZPresetCommand = SavePTZPresetCommand,
                    EditPTZPresetCommand = EditPTZPresetCommand,
                    PTZGoToPresetCommand = PTZGoToPresetCommand,
                    DeletePTZPresetCommand = DeletePTZPresetCommand
                };
                ptzPresetSettingVm.LoadModel(v);

                return ptzPresetSettingVm;
            }).ToList();

            if (result != null && result.Any())
            {
                Presets.AddRange(result);
            }
        }

        /// <summary>
        /// Reloads tours from the service for the current resource and registers each one for
        /// change tracking. Without a resource, the list is only cleared.
        /// </summary>
        private async Task LoadTourSetting()
        {
            PTZTours.Clear();
            if (_resourceModel != null)
            {
                // Resumes on the UI context, because the bound PTZTours collection is modified
                // next.
                var ptzTours = await _videoChannelService.GetPresetTourDetails(_resourceModel.Id).ConfigureAwait(true);
                var result = ptzTours?.Select(v =>
                {
                    PtzTourSettingVm ptzTourVm = new PtzTourSettingVm
                    {
                        DeletePTZTourPresetCommand = DeletePTZTourPresetCommand,
                        PTZPresetTourPlayCommand = PTZPresetTourPlayCommand,
                        EditPTZTourPresetCommand = EditPTZTourPresetCommand,
                        AddPresetToTourCommand = AddPresetToTourCommand
                    };
                    ptzTourVm.LoadModel(v, LoadPresetModel(v.Presets));
                    return ptzTourVm;
                }).ToList();
                if (result != null && result.Any())
                {
                    PTZTours.AddRange(result);
                }

                RegisterProp();
            }
        }

        /// <summary>
        /// Fires on every change to Presets. The visitor is created once with a snapshot of the
        /// list and the preset IsValid predicate, and later changes pass it a new snapshot. The
        /// view is then reassigned and re-filtered on the UI dispatcher.
        /// </summary>
        private void PTZPreset_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                if (_collectionViewVisitor == null)
                {
                    // Create a view instance based on current collection.
                    _collectionViewVisitor = new CollectionViewVisitor<PtzPresetSettingVm>(Presets.ToList(), IsValid);
                }
                else
                {
                    _collectionViewVisitor.UpdateCollection(Presets.ToList());
                }

                PresetCollectionView = _collectionViewVisitor.CollectionView;

                MarkAndApply();
            });
        }

        /// <summary>
        /// The same scheme as PTZPreset_CollectionChanged, applied to tours with the tour IsValid
        /// predicate.
        /// </summary>
        private void PTZTours_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                if (_tourCollectionViewVisitor == null)
                {
                    // Create a view instance based on current collection.
                    _tourCollectionViewVisitor = new CollectionViewVisitor<PtzTourSettingVm>(PTZTours.ToList(), IsValid);
                }
                else
                {
                    _tourCollectionViewVisitor.UpdateCollection(PTZTours.ToList());
                }

                PtzTourCollectionView = _tourCollectionViewVisitor.CollectionView;

                TourMarkAndApply();
            });
        }

        /// <summary>
        /// Registers every loaded tour for change tracking, which lets Save find dirty tours.
        /// </summary>
        private void RegisterProp()
        {
            foreach (var tour in PTZTours)
            {
                RegisterObject(tour, false);
            }
        }

        /// <summary>
        /// The tour counterpart of MarkAndApply. It is not dispatched, does nothing before the
        /// visitor exists, and ignores any error.
        /// </summary>
        private async void TourMarkAndApply()
        {
            try
            {
                if (_tourCollectionViewVisitor == null)
                {
                    return;
                }

                await _tourCollectionViewVisitor.MarkAndApply();
            }
            catch (Exception)
            {
            }
        }
    }
}
