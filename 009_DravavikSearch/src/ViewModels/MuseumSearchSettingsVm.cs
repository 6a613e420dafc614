/*
 * Holds one canvas's search settings: object size in blocks, episode length in seconds, brush size
 * and colour, the allowed size and time ranges, and whether the AI filter is enabled. Every
 * property raises change notification through SetProperty.
 */
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels;

public class MuseumSearchSettingsVm: LocaleVm
{
    private int _selectedObjectSizeInBlocks;
    private float _selectedEpisodeTimeInSec;
    private BrushSize _selectedBrushSize;
    private BrushColor _selectedBrushColor;
    /// <summary>
    /// Default ranges are 1 to 16 blocks for object size and 0.5 to 5 seconds for episode time. The
    /// range properties are settable, and the setters here do not clamp a selection to them.
    /// </summary>
    private int _minObjectSize = 1;
    private int _maxObjectSize = 16;
    private float _minEpisodeTime = 0.5f;
    private float _maxEpisodeTime = 5f;
    /// <summary>
    /// False unless the owner sets EnableAIFilter after construction.
    /// </summary>
    private bool _enableAIFilter;

    public MuseumSearchSettingsVm(BrushColor brushColor, BrushSize brushSize)
    {
        // A new instance starts at the smallest object size, 1 block, with a 1-second episode. The
        // brush colour and size come from the caller.
        _selectedObjectSizeInBlocks = _minObjectSize;
        _selectedEpisodeTimeInSec = 1f;
        _selectedBrushColor = brushColor;
        _selectedBrushSize = brushSize;
    }

    public int SelectedObjectSizeInBlocks
    {
        get => _selectedObjectSizeInBlocks;
        set => SetProperty(ref _selectedObjectSizeInBlocks, value);
    }

    public float SelectedEpisodeTimeInSec
    {
        get => _selectedEpisodeTimeInSec;
        set => SetProperty(ref _selectedEpisodeTimeInSec, value);
    }

    public BrushSize SelectedBrushSize
    {
        get => _selectedBrushSize;
        set => SetProperty(ref _selectedBrushSize, value);
    }

    public BrushColor SelectedBrushColor
    {
        get => _selectedBrushColor;
        set => SetProperty(ref _selectedBrushColor, value);
    }

    public int MinObjectSize
    {
        get => _minObjectSize;
        set => SetProperty(ref _minObjectSize, value);
    }

    public int MaxObjectSize
    {
        get => _maxObjectSize;
        set => SetProperty(ref _maxObjectSize, value);
    }

    public float MinEpisodeTime
    {
        get => _minEpisodeTime;
        set => SetProperty(ref _minEpisodeTime, value);
    }

    public float MaxEpisodeTime
    {
        get => _maxEpisodeTime;
        set => SetProperty(ref _maxEpisodeTime, value);
    }

    public bool EnableAIFilter
    {
        get => _enableAIFilter;
        set => SetProperty(ref _enableAIFilter, value);
    }
}
