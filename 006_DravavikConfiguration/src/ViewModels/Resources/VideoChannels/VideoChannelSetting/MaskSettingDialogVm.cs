/*
 * Backs the per-mask settings dialog with a working copy of one mask's id, type, pixel size and
 * color. The owning settings view model fills these values before it shows the dialog and reads
 * them back when OK is pressed. Nothing here writes to the mask itself. The commands open and
 * close an inline color editor and set SelectedColor.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    public class MaskSettingDialogVm : LocaleVm
    {
        /// <summary>
        /// Id is a plain field that raises no change notification; it is used only to find the
        /// matching mask again when the dialog is confirmed.
        /// </summary>
        public Guid Id;

        private MaskType _type;

        public MaskType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }
        private double _pixelSize = 5;

        public double PixelSize
        {
            get => _pixelSize;
            set => SetProperty(ref _pixelSize, value);
        }

        private bool _showColorEditor;

        public bool ShowColorEditor
        {
            get => _showColorEditor;
            set => SetProperty(ref _showColorEditor, value);
        }
        private ICommand _openColorEditorCommand;

        public ICommand OpenColorEditorCommand
        {
            get
            {
                // The command is created on first access, and that same instance is returned every
                // time after.
                return _openColorEditorCommand ??
                       (_openColorEditorCommand = new Prism.Commands.DelegateCommand(ExecuteOpenColorEditorCommand));
            }
        }

        private void ExecuteOpenColorEditorCommand()
        {
            ShowColorEditor = true;
        }

        private string _selectedColor = "#FFFFFFFF";

        public string SelectedColor
        {
            get => _selectedColor;
            set => SetProperty(ref _selectedColor, value);
        }


        private ICommand _colorSelectionCommand;

        public ICommand ColorSelectionCommand
        {
            get
            {
                return _colorSelectionCommand ??
                       (_colorSelectionCommand = new Prism.Commands.DelegateCommand<string>(ExecuteColorSelectionCommand));
            }
        }

        /// <summary>
        /// Picking a color sets SelectedColor but leaves the color editor open, unlike the save
        /// command.
        /// </summary>
        private void ExecuteColorSelectionCommand(string color)
        {
            SelectedColor = color;
        }

        private ICommand _cancelColorCommand;

        public ICommand CancelColorCommand
        {
            get
            {
                return _cancelColorCommand ?? (_cancelColorCommand = new Prism.Commands.DelegateCommand(ExecuteCancelColorCommand));
            }
        }

        /// <summary>
        /// Cancel only hides the editor; a color already set through ColorSelectionCommand stays in
        /// SelectedColor.
        /// </summary>
        private void ExecuteCancelColorCommand()
        {
            ShowColorEditor = false;
        }

        private ICommand _saveColorCommand;

        public ICommand SaveColorCommand
        {
            get
            {
                return _saveColorCommand ?? (_saveColorCommand = new Prism.Commands.DelegateCommand<object>(ExecuteSaveColorCommand));
            }
        }

        private void ExecuteSaveColorCommand(object color)
        {
            // The parameter is typed as object, and its string form is stored as the color before
            // the editor closes.
            SelectedColor = color.ToString();
            ShowColorEditor = false;
        }

    }
}
