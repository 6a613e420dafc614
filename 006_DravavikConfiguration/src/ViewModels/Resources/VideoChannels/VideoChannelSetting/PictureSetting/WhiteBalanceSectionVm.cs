/*
 * Shows the white-balance mode as a list item and the Cb and Cr gains as min/max items; the gains
 * can be edited, and count as changed, only in MANUAL mode. LoadModel builds the mode item only
 * when the options list at least one mode. It builds each gain item only after that and only when
 * a current value exists, and enables the gain items only if Mode is MANUAL and the item allows
 * it. Edits flow through Vm_ValueChanged into the properties, a mode change re-evaluates gain
 * enablement, and every edit except those during Reset executes the save command. GetModel returns
 * edited gains only in MANUAL mode and otherwise keeps the loaded gains.
 */
using System.Linq;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting
{
    public class WhiteBalanceSectionVm : PictureSettingSectionVm
    {
        #region Field

        private string _mode;
        private double? _cbGain;
        private double? _crGain;
        private ListValueVm _modeVm;
        private MinMaxVm _cbGainVm;
        private MinMaxVm _crGainVm;
        private PictureSettingModel _pictureSettingValue;
        private PictureSettingOptionsModel _pictureSettingOptions;
        private bool _suppressNotification;

        #endregion

        #region Constructor

        public WhiteBalanceSectionVm()
        {
            TitleKey = "white_balance";
        }

        #endregion

        #region Property

        public string Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }

        public double? CbGain
        {
            get { return _cbGain; }
            set { SetProperty(ref _cbGain, value); }
        }

        public double? CrGain
        {
            get { return _crGain; }
            set { SetProperty(ref _crGain, value); }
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
            // Null when no white balance was loaded. A gain takes its edited value only when its
            // item exists and Mode is MANUAL. For example, with Mode AUTO and CbGain edited to 10,
            // the loaded CbGain is returned.
            var whiteBalance = _pictureSettingValue?.WhiteBalance == null ? null : new WhiteBalance()
            {
                Mode = _modeVm != null ? Mode : _pictureSettingValue.WhiteBalance.Mode,
                CbGain = _cbGainVm != null && Mode == "MANUAL" ? CbGain : _pictureSettingValue.WhiteBalance.CbGain,
                CrGain = _crGainVm != null && Mode == "MANUAL" ? CrGain : _pictureSettingValue.WhiteBalance.CrGain
            };

            if (pictureSetting != null)
                pictureSetting.WhiteBalance = whiteBalance;

            return whiteBalance;
        }

        public override void LoadModel(object pictureSettingOptions, object pictureSetting)
        {
            _pictureSettingOptions = pictureSettingOptions as PictureSettingOptionsModel;
            _pictureSettingValue = pictureSetting as PictureSettingModel;

            bool success = false;
            // The mode item needs a non-empty options list; without one, no white-balance item is
            // built at all.
            if (_pictureSettingOptions?.WhiteBalance?.Mode != null && _pictureSettingOptions?.WhiteBalance?.Mode.Count > 0)
            {
                _modeVm = SettingSectionHelper.GetListValueVm("mode", _pictureSettingOptions?.WhiteBalance?.Mode, _pictureSettingValue?.WhiteBalance?.Mode);
                _modeVm.ValueChanged += Vm_ValueChanged;
                Mode = _modeVm.Value;
                Items.Add(_modeVm);

                success = _modeVm != null;
            }

            // Gain items are only offered together with a mode item.
            if (success)
            {
                if (_pictureSettingValue?.WhiteBalance?.CbGain != null)
                {
                    _cbGainVm = SettingSectionHelper.GetMinMaxVm("cb_gain",
                        _pictureSettingOptions?.WhiteBalance?.CbGain, _pictureSettingValue?.WhiteBalance?.CbGain);
                    _cbGainVm.ValueChanged += Vm_ValueChanged;
                    CbGain = _cbGainVm.Value;
                    Items.Add(_cbGainVm);
                }
            }

            if (success)
            {
                if (_pictureSettingValue?.WhiteBalance?.CrGain != null)
                {
                    _crGainVm = SettingSectionHelper.GetMinMaxVm("cr_gain",
                        _pictureSettingOptions?.WhiteBalance?.CrGain, _pictureSettingValue?.WhiteBalance?.CrGain);
                    _crGainVm.ValueChanged += Vm_ValueChanged;
                    CrGain = _crGainVm.Value;
                    Items.Add(_crGainVm);
                }
            }

            if (Items.Any())
            {
                IsStateValid = true;
                // Every item except the mode item is enabled only when Mode is MANUAL and its own
                // CanEnable allows it.
                Items.Where(v => v != _modeVm).ToList().ForEach(v => v.IsEnabled = Mode == "MANUAL" && v.CanEnable);
                RegisterProp();
            }
        }

        public override void RegisterProp()
        {
            var mode = _mode;
            RegisterProp(nameof(Mode), () => mode != Mode);

            var cbGain = _cbGain;
            // A gain counts as changed only in MANUAL mode, so a gain that differs from its
            // snapshot is ignored while Mode is, for example, AUTO.
            RegisterProp(nameof(CbGain), () => Mode == "MANUAL" && cbGain != CbGain);

            var crGain = _crGain;
            RegisterProp(nameof(CrGain), () => Mode == "MANUAL" && crGain != CrGain);
        }

        public override void Reset()
        {
            _suppressNotification = true;
            // Restores the loaded mode string and gains; a null gain falls back to default.
            _modeVm?.ResetValue(_pictureSettingValue?.WhiteBalance?.Mode);
            _cbGainVm?.ResetValue(_pictureSettingValue?.WhiteBalance?.CbGain ?? default);
            _crGainVm?.ResetValue(_pictureSettingValue?.WhiteBalance?.CrGain ?? default);
            _suppressNotification = false;
        }

        public override void ResetChangeStatus()
        {
            // Precondition: LoadModel received a model with WhiteBalance, because these
            // assignments are not null-guarded.
            _pictureSettingValue.WhiteBalance.Mode = Mode;
            _pictureSettingValue.WhiteBalance.CbGain = CbGain;
            _pictureSettingValue.WhiteBalance.CrGain = CrGain;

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
                        // Mode items report their value as an object, and it is stored as text.
                        Mode = value.ToString();
                        Items.Where(v => v != _modeVm).ToList().ForEach(v => v.IsEnabled = Mode == "MANUAL" && v.CanEnable);

                        // The gains' changed state depends on Mode, so listeners are told to
                        // re-read both gains even though their values did not change.
                        RaisePropertyChanged(nameof(CbGain));
                        RaisePropertyChanged(nameof(CrGain));
                        break;
                    case "cb_gain":
                        CbGain = (double)value;
                        break;
                    case "cr_gain":
                        CrGain = (double)value;
                        break;
                }

                // Reset sets this flag so that its own changes do not save.
                if (!_suppressNotification)
                    SaveCommand?.Execute();
            }
        }

        #endregion
    }
}
