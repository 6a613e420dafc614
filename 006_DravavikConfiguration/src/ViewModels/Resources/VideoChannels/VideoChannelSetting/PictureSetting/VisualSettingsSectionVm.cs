/*
 * Shows the four visual picture settings (brightness, contrast, color saturation, sharpness) as
 * editable min/max items and writes edits back into a picture-setting model. LoadModel must run
 * first: it keeps the options and the current values, builds an item only for each setting that
 * has a current value, copies each item's value into the matching property, and snapshots those
 * values through RegisterProp for change tracking. Item edits come in through Vm_ValueChanged,
 * update the properties and, unless Reset is running, execute the save command. GetModel then
 * builds a VisualSettings object from the properties for settings that have an item and from the
 * loaded values for the rest.
 */
using System.Linq;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting
{
    public class VisualSettingsSectionVm : PictureSettingSectionVm
    {
        #region Field

        private double? _brightness;
        private double? _contrast;
        private double? _colorSaturation;
        private double? _sharpness;
        private MinMaxVm _brightnessVm;
        private MinMaxVm _contrastVm;
        private MinMaxVm _colorSaturationVm;
        private MinMaxVm _sharpnessVm;
        private PictureSettingModel _pictureSettingValue;
        private PictureSettingOptionsModel _pictureSettingOptions;
        /// <summary>
        /// True only while Reset runs, so ValueChanged events raised during the reset still update
        /// the properties but do not execute SaveCommand.
        /// </summary>
        private bool _suppressNotification;

        #endregion

        #region Constructor

        public VisualSettingsSectionVm()
        {
            TitleKey = "visual_settings";
        }

        #endregion

        #region Property

        public double? Brightness
        {
            get { return _brightness; }
            set { SetProperty(ref _brightness, value); }
        }

        public double? Contrast
        {
            get { return _contrast; }
            set { SetProperty(ref _contrast, value); }
        }

        public double? ColorSaturation
        {
            get { return _colorSaturation; }
            set { SetProperty(ref _colorSaturation, value); }
        }

        public double? Sharpness
        {
            get { return _sharpness; }
            set { SetProperty(ref _sharpness, value); }
        }

        #endregion

        #region Method

        public override void Dispose()
        {
            // Unhooks the handler from every item before clearing, because each subscription keeps
            // a reference from the item back to this section.
            Items.ForEach((v) => v.ValueChanged -= Vm_ValueChanged);
            Items.Clear();

            base.Dispose();
        }

        public override object GetModel(PictureSettingModel pictureSetting)
        {
            // Null when no visual settings were loaded, so a missing block stays missing. A
            // setting takes its property value only if an item was built for it; otherwise the
            // loaded value is copied unchanged. For example, with no sharpness item, Sharpness
            // comes straight from _pictureSettingValue.
            var visualSettings = _pictureSettingValue?.VisualSettings == null ? null : new VisualSettings()
            {
                Brightness = _brightnessVm != null ? Brightness : _pictureSettingValue.VisualSettings.Brightness,
                Contrast = _contrastVm != null ? Contrast : _pictureSettingValue.VisualSettings.Contrast,
                ColorSaturation = _colorSaturationVm != null ? ColorSaturation : _pictureSettingValue.VisualSettings.ColorSaturation,
                Sharpness = _sharpnessVm != null ? Sharpness : _pictureSettingValue.VisualSettings.Sharpness
            };

            // When a target is given, the same object is also assigned into it; the return value
            // is identical either way.
            if (pictureSetting != null)
                pictureSetting.VisualSettings = visualSettings;

            return visualSettings;
        }

        public override void LoadModel(object pictureSettingOptions, object pictureSetting)
        {
            // Arguments of any other type become null here, and a null setting model leaves every
            // setting without an item.
            _pictureSettingOptions = pictureSettingOptions as PictureSettingOptionsModel;
            _pictureSettingValue = pictureSetting as PictureSettingModel;

            // An item is built only when the current value exists; the matching options entry is
            // passed to the helper alongside it.
            if (_pictureSettingValue?.VisualSettings?.Brightness != null)
            {
                _brightnessVm = SettingSectionHelper.GetMinMaxVm("brightness",
                    _pictureSettingOptions?.VisualSettings?.Brightness, _pictureSettingValue?.VisualSettings?.Brightness);
                _brightnessVm.ValueChanged += Vm_ValueChanged;
                // The property starts from the item's value, and RegisterProp later treats that
                // value as the unchanged baseline.
                Brightness = _brightnessVm.Value;
                Items.Add(_brightnessVm);
            }

            if (_pictureSettingValue?.VisualSettings?.Contrast != null)
            {
                _contrastVm = SettingSectionHelper.GetMinMaxVm("contrast",
                    _pictureSettingOptions?.VisualSettings?.Contrast, _pictureSettingValue?.VisualSettings?.Contrast);
                _contrastVm.ValueChanged += Vm_ValueChanged;
                Contrast = _contrastVm.Value;
                Items.Add(_contrastVm);
            }

            if (_pictureSettingValue?.VisualSettings?.ColorSaturation != null)
            {
                _colorSaturationVm = SettingSectionHelper.GetMinMaxVm("color_saturation",
                    _pictureSettingOptions?.VisualSettings?.ColorSaturation, _pictureSettingValue?.VisualSettings?.ColorSaturation);
                _colorSaturationVm.ValueChanged += Vm_ValueChanged;
                ColorSaturation = _colorSaturationVm.Value;
                Items.Add(_colorSaturationVm);
            }

            if (_pictureSettingValue?.VisualSettings?.Sharpness != null)
            {
                _sharpnessVm = SettingSectionHelper.GetMinMaxVm("sharpness",
                    _pictureSettingOptions?.VisualSettings?.Sharpness, _pictureSettingValue?.VisualSettings?.Sharpness);
                _sharpnessVm.ValueChanged += Vm_ValueChanged;
                Sharpness = _sharpnessVm.Value;
                Items.Add(_sharpnessVm);
            }

            // With no items the section is not marked valid here and no change tracking is
            // registered.
            if (Items.Any())
            {
                IsStateValid = true;
                RegisterProp();
            }
        }

        /// <summary>
        /// Each current value is copied into a local so that its predicate compares the live
        /// property with the value at registration time. For example, Brightness is 50 at load;
        /// after an edit to 60 the predicate returns true, and after setting it back to 50 it
        /// returns false. Because the comparison is on nullable values, null against 50 also counts
        /// as a change.
        /// </summary>
        public override void RegisterProp()
        {
            var brightness = _brightness;
            RegisterProp(nameof(Brightness), () => brightness != Brightness);

            var contrast = _contrast;
            RegisterProp(nameof(Contrast), () => contrast != Contrast);

            var colorSaturation = _colorSaturation;
            RegisterProp(nameof(ColorSaturation), () => colorSaturation != ColorSaturation);

            var sharpness = _sharpness;
            RegisterProp(nameof(Sharpness), () => sharpness != Sharpness);
        }

        public override void Reset()
        {
            _suppressNotification = true;
            // Pushes the loaded values back into each item that exists; a null loaded value falls
            // back to default.
            _brightnessVm?.ResetValue(_pictureSettingValue?.VisualSettings?.Brightness ?? default);
            _contrastVm?.ResetValue(_pictureSettingValue?.VisualSettings?.Contrast ?? default);
            _colorSaturationVm?.ResetValue(_pictureSettingValue?.VisualSettings?.ColorSaturation ?? default);
            _sharpnessVm?.ResetValue(_pictureSettingValue?.VisualSettings?.Sharpness ?? default);
            _suppressNotification = false;
        }

        public override void ResetChangeStatus()
        {
            // Copies the current properties into the loaded model so later GetModel and Reset
            // calls start from them, then defers to the base. Precondition: LoadModel received a
            // model with VisualSettings.
            _pictureSettingValue.VisualSettings.Brightness = Brightness;
            _pictureSettingValue.VisualSettings.Contrast = Contrast;
            _pictureSettingValue.VisualSettings.ColorSaturation = ColorSaturation;
            _pictureSettingValue.VisualSettings.Sharpness = Sharpness;

            base.ResetChangeStatus();
        }

        void Vm_ValueChanged(object sender, object value)
        {
            // Routes by the sender's TitleKey, which matches the keys LoadModel passed to the
            // helper. A key not listed changes no property but still reaches the save step.
            var vm = sender as BindableBaseVm;
            if (vm != null)
            {
                switch (vm.TitleKey)
                {
                    case "brightness":
                        // The value must be a boxed double, because the cast unboxes it.
                        Brightness = (double)value;
                        break;
                    case "contrast":
                        Contrast = (double)value;
                        break;
                    case "color_saturation":
                        ColorSaturation = (double)value;
                        break;
                    case "sharpness":
                        Sharpness = (double)value;
                        break;
                }

                // Each user edit is saved at once; changes caused by Reset are not.
                if (!_suppressNotification)
                    SaveCommand?.Execute();
            }
        }

        #endregion
    }
}
