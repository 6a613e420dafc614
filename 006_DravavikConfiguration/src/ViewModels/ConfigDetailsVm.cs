/*
 * Drives the configuration screen's detail pane. The option tree's selection command calls
 * ExecuteSelection. When the current section has unsaved changes, ExecuteSelection shows
 * SaveDialogVm and awaits _tcs before switching. The dialog's Save and Do-not-save commands
 * complete that _tcs with true (save), false (discard) or null (stay), so they must run only while
 * a wait is pending. ConfirmNavigationRequest applies the same guard when the module is being left
 * and reports the outcome through a stored callback. ValidateCanSave sets HasError before the
 * dialog opens, and the Save command observes that flag.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Prism.Commands;
using Prism.Events;
using Dravavik.Common.Services;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Services;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.Models.Configuration;
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels
{
    public class ConfigDetailsVm : ChangeNotifier
    {
        /// <summary>
        /// Created just before the save dialog opens and cleared once the outcome is handled, so it
        /// is null whenever no dialog is waiting.
        /// </summary>
        TaskCompletionSource<bool?> _tcs;
        private readonly ISystemLogger _logger;
        private string _displayName = "Home";
        private string _iconKey = ConfigIconKeys.Home;
        private ICommand _dialogDoNotSaveCommand;
        private ICommand _dialogSaveCommand;

        protected DialogVm SaveDialogVm;
        public ConfigDetailsVm(ConfigOptionTreeVm configSectionTreeVm, ILoggerFactory loggerFactory)
        {
            ConfigOptionTreeVm = configSectionTreeVm;
            // The tree's selection always passes null metaInfo, so a section reached from the tree
            // gets Handle(null).
            ConfigOptionTreeVm.SelectConfigCommand = new DelegateCommand<ConfigSectionBaseVm>(o =>
            {
                this.ExecuteSelection(o,null);
            });
            _logger = loggerFactory.GetSystemLogger(Modules.ConfigModule);
            // Reading DialogSaveCommand and DialogDoNotSaveCommand here creates their lazy
            // instances, so the dialog's buttons and the public properties share one command
            // object each.
            SaveDialogVm = new DialogVm()
            {
                Margin = new System.Windows.Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 200,
            

                Content = new AlertVm()
                { 
                    Content =  _localeService.GetLocaleString("confirmBody"),
                    OkContent = "Save",
                    CancelContent =  _localeService.GetLocaleString("not_save"),
                    IsAddonButtonVisible = true
                },
                ShowHeader = true,
                Header =  _localeService.GetLocaleString("confirmHeader"),
                OkCommand = DialogSaveCommand,
                CancelCommand = DialogDoNotSaveCommand
                
            };
            IsExpanded = true;
        }


        public ICommand DialogDoNotSaveCommand => _dialogDoNotSaveCommand ??= new DelegateCommand<string>(this.ExecuteDialogDoNotSaveCommand);

        /// <summary>
        /// Disabled while HasError is true. ValidateCanSave sets that flag from the section's own
        /// SaveCommand, so a section that cannot save leaves only the do-not-save choices.
        /// </summary>
        public ICommand DialogSaveCommand => _dialogSaveCommand ??= new DelegateCommand(this.ExecuteDialogSaveCommand, () => !HasError).ObservesProperty(() => HasError);

        private ICommand _toggleSliderCommand;

        public ICommand ToggleSliderCommand => _toggleSliderCommand ??= new DelegateCommand(() =>
        {
            IsExpanded = !IsExpanded;
        });

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        /// <summary>
        /// Maps the button parameter to the dialog outcome: "false" gives false (discard and
        /// continue), "true" gives null (stay), and any text bool.TryParse rejects, including null,
        /// also gives null.
        /// </summary>
        protected virtual void ExecuteDialogDoNotSaveCommand(string cancelled)
        {
            if (bool.TryParse(cancelled, out bool cancelResult))
            {
                _tcs.SetResult(!cancelResult ? false : null);
            }
            else
            {
                _tcs.SetResult(null);
            }
        }
        protected virtual void ExecuteDialogSaveCommand()
        {
            _tcs.SetResult(true);
        }

        private ConfigOptionTreeVm _configOptionTreeVm;
        private ConfigSectionBaseVm _selectedConfigSectionBaseVm;
        private Action<bool> _continuationAction;

        public ICommand NavigateBack { get; set; }

        public ConfigOptionTreeVm ConfigOptionTreeVm
        {
            get => _configOptionTreeVm;
            set => SetProperty(ref _configOptionTreeVm, value);
        }

        public ConfigSectionBaseVm SelectedConfigVm
        {
            get => _selectedConfigSectionBaseVm;
            set => SetProperty(ref _selectedConfigSectionBaseVm, value);
        }
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }


        public string IconKey
        {
            get { return _iconKey; }
            set { SetProperty(ref _iconKey, value); }
        }

        public void Load(List<ConfigSectionBaseVm> configSectionVmList)
        {
            ConfigOptionTreeVm.LoadSection(configSectionVmList);
        }

        /// <summary>
        /// async void, so callers cannot await it, and failures are logged here instead of reaching
        /// the caller. Re-selecting the current section skips the dialog and only calls Handle
        /// again with the new metaInfo.
        /// </summary>
        public async void ExecuteSelection(ConfigSectionBaseVm o, object metaInfo = null)
        {
            try
            {
                if (SelectedConfigVm != o)
                {
                    // A null current section counts as clean, so the first selection never
                    // prompts.
                    if (SelectedConfigVm?.IsDirty ?? false)
                    {
                        ValidateCanSave();
                        _tcs = new TaskCompletionSource<bool?>();
                        ShowDialog(SaveDialogVm);
                        var state = await _tcs.Task;
                        HideDialog(SaveDialogVm);
                        if (state != null)
                        {
                            // Marks the following Save or Reset as part of a switch so the section
                            // can tell it from a user-triggered one; passing true to either
                            // suppresses its spinner.
                            SelectedConfigVm.IsSwitchingTab = true;
                            if ((bool)state)
                            {
                                await SelectedConfigVm.Save(true);
                            }
                            else
                            {
                                SelectedConfigVm.Reset(true);
                            }
                            SelectedConfigVm.IsSwitchingTab = false;
                        }

                        ShowGlobalSpinner = false;
                        // Null means the user chose to stay: the current section remains selected
                        // and o is never loaded.
                        if (state == null)
                        {
                            _tcs = null;
                            return;
                        }
                    }

                    if (SelectedConfigVm != null)
                    {
                        // The old section is deselected and unloaded before the new one is
                        // assigned, so this path leaves at most one section with IsSelected set.
                        SelectedConfigVm.IsSelected = false;
                        SelectedConfigVm.Unload();
                        ShowGlobalSpinner = false;
                    }

                    SelectedConfigVm = o;
                    if (SelectedConfigVm != null)
                    {
                        SelectedConfigVm.IsSelected = true;
                        await SelectedConfigVm.Handle(metaInfo);
                    }
                    
                    // Only set when the dialog ran; clearing it records that no wait is pending
                    // any more.
                    if(_tcs != null)
                    {
                        _tcs = null;
                        HideDialog(SaveDialogVm);
                    }
                }
                else
                {
                    await SelectedConfigVm.Handle(metaInfo);
                }
                // Clears the flag ValidateCanSave may have set, ready for the next dialog.
                HasError = false;
            }
            catch (Exception exception)
            {
                _logger.Error($"Error occurred in {nameof(ExecuteSelection)} method...",exception);
            }
            
            
        }

        /// <summary>
        /// Stores the callback first because ExecuteModuleSelection may reach HandleContinuation
        /// only after an awaited dialog, when this method has already returned.
        /// </summary>
        public void ConfirmNavigationRequest(Action<bool> actionChain)
        {
            //On module dismissal
            _continuationAction = actionChain;
            ExecuteModuleSelection();
        }

        /// <summary>
        /// Runs the same dirty check and dialog as ExecuteSelection, but instead of switching
        /// sections it answers the stored callback. It passes false when the user stays, and true
        /// after a save, after a discard, or when nothing was dirty.
        /// </summary>
        private async void ExecuteModuleSelection()
        {
            try
            {
                if (SelectedConfigVm?.IsDirty ?? false)
                {
                    ValidateCanSave();
                    _tcs = new TaskCompletionSource<bool?>();
                    ShowDialog(SaveDialogVm);
                    var state = await _tcs.Task;
                    HideDialog(SaveDialogVm);
                    if (state != null)
                    {
                        SelectedConfigVm.IsSwitchingTab = true;
                        if ((bool)state)
                        {
                            await SelectedConfigVm.Save(true);
                        }
                        else
                        {
                            SelectedConfigVm.Reset(true);
                        }

                        SelectedConfigVm.IsSwitchingTab = false;
                    }

                    ShowGlobalSpinner = false;
                    if (state == null)
                    {
                        _tcs = null;
                        HandleContinuation(false);
                        return;
                    }
                }

                HandleContinuation(true);
            }
            catch (Exception exception)
            {
                _logger.Error($"Error occurred in {nameof(ExecuteModuleSelection)} method...",exception);
            }

        }

        /// <summary>
        /// Invokes the callback at most once and then clears it, so a later call without a new
        /// ConfirmNavigationRequest does nothing.
        /// </summary>
        private void HandleContinuation(bool allowNavigation)
        {
            if (_continuationAction != null)
            {
                _continuationAction(allowNavigation);
                _continuationAction = null;
            }
        }

        /// <summary>
        /// Needs a non-null SelectedConfigVm; both callers reach it only after reading IsDirty from
        /// one.
        /// </summary>
        public void ValidateCanSave()
        {
            HasError = !SelectedConfigVm.SaveCommand.CanExecute(null);
        }

        private bool _showGlobalSpinner;
        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set
            {
                SetProperty(ref _showGlobalSpinner, value);
            }
        }
        
        public void CallbackCommand(string command, string payload)
        {
         
        }

        /// <summary>
        /// Clears the section's change tracking and this object's own, then drops the selection
        /// without calling Unload or showing a dialog.
        /// </summary>
        public void Reset()
        {
            SelectedConfigVm?.ResetChangeStatus();
            SelectedConfigVm = null;
            ResetChangeStatus();
        }
    }
}
