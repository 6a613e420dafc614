/*
 * Holds one dewarp preset for editing, raising change notifications through SetProperty. LoadModel
 * copies a DewarpPresets model in, leaves edit mode to normalize the numeric id text, then calls
 * RegisterProps so change tracking snapshots the loaded values. NumericId holds the editable text
 * and NumericIdDisplay the shown text, and toggling IsInEditMode copies between them. Assigning
 * Display also forwards the value to SetDisplayViewCommand when one is set.
 */
using Prism.Commands;
using System;
using System.Windows;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    public class DewarpPresetVm : ChangeNotifier
    {
        #region Bindings

        public Guid Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string NumericId
        {
            get => _numericId;
            set => SetProperty(ref _numericId, value);
        }
        public string NumericIdDisplay
        {
            get => _numericIdDisplay;
            set => SetProperty(ref _numericIdDisplay, value);
        }

        public ViewType Display
        {
            get => _display;
            set
            {
                // The SetProperty result is ignored, so the command runs on every assignment, even
                // when the value is unchanged.
                SetProperty(ref _display, value);
                SetDisplayViewCommand?.Execute(value);
            }
        }
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                SetProperty(ref _isInEditMode, value);

                // Only a positive integer is carried across; for example "0" or "abc" becomes ""
                // on entering edit mode and "-" on leaving it, while "7" is copied as is.
                if (value)
                {
                    if (int.TryParse(NumericIdDisplay, out var num) && num > 0)
                        NumericId = NumericIdDisplay;
                    else
                        NumericId = "";
                }
                else
                {
                    if (int.TryParse(NumericId, out var num) && num > 0)
                        NumericIdDisplay = NumericId;
                    else
                        NumericIdDisplay = "-";

                }
            }
        }

        public bool IsHomePreset
        {
            get => _isHomePreset;
            set => SetProperty(ref _isHomePreset, value);
        }

        public string Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }
        public bool PositionSaved
        {
            get => _positionSaved;
            set => SetProperty(ref _positionSaved, value);
        }

        #endregion

        #region PrivateFields

        private Guid _id;
        private string _name;
        private string _numericId;
        private string _numericIdDisplay;
        private ViewType _display;
        private bool _isInEditMode;
        private bool _isHomePreset;
        private string _position;
        private bool _positionSaved;

        #endregion

        #region Constructor

        #endregion

        #region Commands

        public DelegateCommand<ViewType?> SetDisplayViewCommand { get; set; }

        #endregion

        #region Methods

        public void LoadModel(DewarpPresets dewarpPresets)
        {
            // Id is read through .Value, so the model's Id must have a value here.
            Id = dewarpPresets.Id.Value;
            Name = dewarpPresets.Name;
            NumericIdDisplay = dewarpPresets.NumericId;
            NumericId = dewarpPresets.NumericId;
            Display = dewarpPresets.Display;
            Position = dewarpPresets.Position;
            // Run after both numeric id fields are set, so NumericIdDisplay is rebuilt from
            // NumericId (a missing or non-positive id shows "-").
            IsInEditMode = false;
            // Called last so the snapshots taken in RegisterProps hold the loaded values rather
            // than earlier ones.
            RegisterProps();
        }
        public void SetPresetError(bool value)
        {
            SetError(value, false);
        }


        /// <summary>
        /// Each lambda compares the live property with a local captured at call time, so calling
        /// this again resets the baseline to the current values. NumericId, Id and PositionSaved
        /// are not registered.
        /// </summary>
        public void RegisterProps()
        {
            TrackErrors = true;

            var oldIsHomePreset = IsHomePreset;
            RegisterProp(nameof(IsHomePreset), () => oldIsHomePreset != IsHomePreset);

            var oldName = Name;
            RegisterProp(nameof(Name), () => oldName != Name);

            var oldNumericIdDisplay = NumericIdDisplay;
            RegisterProp(nameof(NumericIdDisplay), () => oldNumericIdDisplay != NumericIdDisplay);

            var oldDisplay = Display;
            RegisterProp(nameof(Display), () => oldDisplay != Display);

            var oldPosition = Position;
            RegisterProp(nameof(Position), () => oldPosition != Position);
        }

        #endregion
    }
}
