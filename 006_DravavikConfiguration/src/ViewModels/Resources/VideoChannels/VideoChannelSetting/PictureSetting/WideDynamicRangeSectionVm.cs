/*
 * Shows the wide-dynamic-range mode as a list item and the level as a min/max item that is
 * editable, and tracked, only while Mode is ON. LoadModel builds the mode item only when the
 * options list at least one mode, and builds the level item only after that and only when a
 * current level exists. Edits come in through Vm_ValueChanged; a mode change re-evaluates whether
 * the level item is enabled, and every edit outside Reset executes the save command. GetModel
 * writes the edited level only when Mode is ON.
 */
using System.Linq;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting
{
    public class WideDynamicRangeSectionVm : PictureSettingSectionVm
    {
        #region Field

        private string _mode;
        private double? _level;
        private ListValueVm _modeVm;
        private MinMaxVm _levelVm;
        private PictureSettingModel _pictureSettingValue;
        private PictureSettingOptionsModel _pictureSettingOptions;
        private bool _suppressNotification;

        #endregion

        #region Constructor

        public WideDynamicRangeSectionVm()
        {
            TitleKey = "wide_dynamic_range";
        }

        #endregion

        #region Property

        public string Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }

        public double? Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value); }
        }

        #endregion

        #region Method

        public override void Dispose()
        {
            Items.ForEach((v) => v.ValueChanged -= Vm_ValueChanged);
            Items.Clear();

            base.Dispose();
        }

        public override object GetModel(PictureSettingModel pictureSetting)
        {
            // Null when no wide dynamic range was loaded. The level takes the edited value only if
            // its item exists and Mode is ON; for example, with Mode OFF the loaded level is kept.
            var wideDynamicRange = _pictureSettingValue?.WideDynamicRange == null ? null : new WideDynamicRange()
            {
                Mode = _modeVm != null ? Mode : _pictureSettingValue.WideDynamicRange.Mode,
                Level = _levelVm != null && Mode == "ON" ? Level : _pictureSettingValue.WideDynamicRange.Level
            };

            if (pictureSetting != null)
                pictureSetting.WideDynamicRange = wideDynamicRange;

            return wideDynamicRange;
        }

        public override void LoadModel(object pictureSettingOptions, object pictureSetting)
        {
            _pictureSettingOptions = pictureSettingOptions as PictureSettingOptionsModel;
            _pictureSettingValue = pictureSetting as PictureSettingModel;

            bool success = false;
            // Without a non-empty mode list in the options, neither item is built.
            if (_pictureSettingOptions?.WideDynamicRange?.Mode != null && _pictureSettingOptions?.WideDynamicRange?.Mode.Count > 0)
            {
                _modeVm = SettingSectionHelper.GetListValueVm("mode", _pictureSettingOptions?.WideDynamicRange?.Mode, _pictureSettingValue?.WideDynamicRange?.Mode);
                _modeVm.ValueChanged += Vm_ValueChanged;
                Mode = _modeVm.Value;
                Items.Add(_modeVm);

                success = _modeVm != null;
            }

            if (success)
            {
                if (_pictureSettingValue?.WideDynamicRange?.Level != null)
                {
                    _levelVm = SettingSectionHelper.GetMinMaxVm("level",
                        _pictureSettingOptions?.WideDynamicRange?.Level, _pictureSettingValue?.WideDynamicRange?.Level);
                    _levelVm.ValueChanged += Vm_ValueChanged;
                    Level = _levelVm.Value;
                    Items.Add(_levelVm);
                }
            }

            if (Items.Any())
            {
                IsStateValid = true;
                // Skip(1) relies on the mode item being the first entry, as added above; the level
                // item is enabled only when Mode is ON and its CanEnable allows it.
                Items.Skip(1).ToList().ForEach(v => v.IsEnabled = Mode == "ON" && v.CanEnable);
                RegisterProp();
            }
        }

        public override void RegisterProp()
        {
            var mode = _mode;
            RegisterProp(nameof(Mode), () => mode != Mode);

            var level = _level;
            // The level counts as changed only while Mode is ON.
            RegisterProp(nameof(Level), () => Mode == "ON" && level != Level);
        }

        public override void Reset()
        {
            _suppressNotification = true;
            // Restores the loaded mode and level; a null level falls back to default.
            _modeVm?.ResetValue(_pictureSettingValue?.WideDynamicRange?.Mode);
            _levelVm?.ResetValue(_pictureSettingValue?.WideDynamicRange?.Level ?? default);
            _suppressNotification = false;
        }

        public override void ResetChangeStatus()
        {
            // Precondition: LoadModel received a model with WideDynamicRange.
            _pictureSettingValue.WideDynamicRange.Mode = Mode;
            _pictureSettingValue.WideDynamicRange.Level = Level;

            base.ResetChangeStatus();
        }

        void Vm_ValueChanged(object sender, object value)
        {
            var vm = sender as BindableBaseVm;
            if (vm != null)
            {
                switch (vm.TitleKey)
                {
                    case "mode":
                        Mode = value.ToString();
                        // Re-evaluates the level item's enabled state for the new mode.
                        Items.Skip(1).ToList().ForEach(v => v.IsEnabled = Mode == "ON" && v.CanEnable);
                        // The level's changed state depends on Mode, so listeners are told to
                        // re-read it.
                        RaisePropertyChanged(nameof(Level));
                        break;
                    case "level":
                        Level = (double)value;
                        break;
                }

                // Edits are saved at once, except during Reset.
                if (!_suppressNotification)
                    SaveCommand?.Execute();
            }
        }

        #endregion
    }
}
