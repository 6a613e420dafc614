using System.IO;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// Picks a new background image for an image map; Save is enabled once a file is chosen.
/// </summary>
public class ReplaceMapDialogVm : ChangeNotifier
{
    private string _imagePath;
    private DelegateCommand _saveCommand;
    private ICommand _browseImageCommand;

    public DelegateCommand SaveCommand
    {
        get => _saveCommand;
        set => SetProperty(ref _saveCommand, value);
    }

    public ICommand DialogCancelCommand { get; set; }

    public string ImagePath
    {
        get => _imagePath;
        set => SetProperty(ref _imagePath, value, () => SaveCommand?.RaiseCanExecuteChanged());
    }

    public ICommand BrowseImageCommand => _browseImageCommand ??= new DelegateCommand(() => ImagePath = PickImageFile() ?? ImagePath);

    /// <summary>
    /// The image file the user picks, or null.
    /// </summary>
    internal static string PickImageFile()
    {
        using var openFileDialog = new System.Windows.Forms.OpenFileDialog
        {
            Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
            CheckFileExists = true,
            Multiselect = false
        };
        return openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? openFileDialog.FileName : null;
    }

    /// <summary>
    /// The chosen file and its name; the choice is cleared for the next replacement.
    /// </summary>
    public (string file, string name) GetUploadData()
    {
        var file = ImagePath;
        ImagePath = null;
        return (file, Path.GetFileName(file));
    }
}
