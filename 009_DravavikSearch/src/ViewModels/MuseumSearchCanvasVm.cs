using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;


namespace Dravavik.Search.ViewModels;

/// <summary>
/// Represents the view model for the museum search canvas.
/// </summary>
public sealed class MuseumSearchCanvasVm: ModuleVmBase
{
    private static BrushColor _defaultBrushColor;
    private static BrushSize _defaultBrushSize;
    private bool _makeDefault;
    private DelegateCommand _saveSettingCommand;
    private ICommand _searchEpisodesCommand;
    private MuseumSearchSettingsVm _museumSearchSettingsVm;
    private MuseumSearchAIQueryVm _museumSearchAIQueryVm;
    private string _imageUrl;

    /// <summary>
    /// Initializes a new instance of the <see cref="MuseumSearchCanvasVm"/> class.
    /// </summary>
    /// <param name="serverFeatures">The server features to use for the search.</param>
    public MuseumSearchCanvasVm(ServerFeatures serverFeatures)
    {
        // The settings start from the default brush last saved by any canvas, or from the type
        // defaults before one is saved.
        _museumSearchSettingsVm = new MuseumSearchSettingsVm(_defaultBrushColor, _defaultBrushSize);

        // Without server support, the AI query view model stays null and EnableAIFilter stays
        // false. Callers must use null-conditional access, as ResetAIFilter does.
        if (serverFeatures?.MuseumSearchAIFiltersSupported == true)
        {
            _museumSearchAIQueryVm = new MuseumSearchAIQueryVm();
            _museumSearchSettingsVm.EnableAIFilter = true;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the make default checkbox is checked.
    /// </summary>
    public bool MakeDefault
    {
        get => _makeDefault;
        // Re-queries Save, which is enabled only while MakeDefault is checked.
        set => SetProperty(ref _makeDefault, value, () =>
        {
            SaveSettingCommand.RaiseCanExecuteChanged();
        });
    }

    /// <summary>
    /// Gets the command to save the bounding box settings.
    /// </summary>
    public DelegateCommand SaveSettingCommand => _saveSettingCommand ?? (_saveSettingCommand = new DelegateCommand(ExecuteSaveSettingCommand, CanExecuteSaveSettingCommand));

    /// <summary>
    /// Determines whether the save setting command can be executed.
    /// </summary>
    /// <returns>True if the make default checkbox is checked, false otherwise.</returns>
    private bool CanExecuteSaveSettingCommand()
    {
        return MakeDefault;
    }

    /// <summary>
    /// Executes the save setting command.
    /// </summary>
    private void ExecuteSaveSettingCommand()
    {
        // Keeps the current brush as default for the canvases created from now on. The existing
        // settings view model is not rebuilt from it.
        _defaultBrushColor = MuseumSearchSettingsVm.SelectedBrushColor;
        _defaultBrushSize = MuseumSearchSettingsVm.SelectedBrushSize;
    }

    /// <summary>
    /// Gets or sets the command to search episodes.
    /// </summary>
    public ICommand SearchEpisodesCommand
    {
        get => _searchEpisodesCommand;
        set => SetProperty(ref _searchEpisodesCommand, value);
    }

    /// <summary>
    /// Gets or sets the view model for the Museum search settings.
    /// </summary>
    public MuseumSearchSettingsVm MuseumSearchSettingsVm
    {
        get => _museumSearchSettingsVm;
        set => SetProperty(ref _museumSearchSettingsVm, value);
    }

    /// <summary>
    /// Gets or sets the view model for the Museum search artificial intelligence query.
    /// </summary>
    public MuseumSearchAIQueryVm MuseumSearchAIQueryVm
    {
        get => _museumSearchAIQueryVm;
        set => SetProperty(ref _museumSearchAIQueryVm, value);
    }

    /// <summary>
    /// Gets or sets the URL of the image.
    /// </summary>
    public string ImageUrl
    {
        get => _imageUrl;
        set => SetProperty(ref _imageUrl, value);
    }

    /// <summary>
    /// Gets the resource model.
    /// </summary>
    public ResourceModel ResourceModel { get; internal set; }

    /// <summary>
    /// Gets the start date.
    /// </summary>
    public DateTime From { get; internal set; }

    /// <summary>
    /// Gets the end date.
    /// </summary>
    public DateTime To { get; internal set; }

    /// <summary>
    /// Resets the AI filter.
    /// </summary>
    public void ResetAIFilter()
    {
        // Does nothing when the server has no AI filter support.
        MuseumSearchAIQueryVm?.ResetAlFilter();
    }
}
