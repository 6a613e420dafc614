/*
 * Base view model for statistics chart widgets, holding graph items and axis step and minimum
 * values. It exposes export commands that are created on first use and call virtual handlers,
 * which are empty here. It also offers helpers that round integers to multiples of five.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

public class WidgetVm : LocaleVm
{
    private ObservableCollection<GraphInfo> _graphInfoList = new();

    public ObservableCollection<GraphInfo> GraphInfoList
    {
        get => _graphInfoList;
        set { SetProperty(ref _graphInfoList, value); }
    }

    public virtual void CleanUp()
    {
        GraphInfoList.Clear();
    }

    public virtual void Load()
    {
    }

    #region Command

    private ICommand? _exportCommand;

    /// <summary>
    /// Created on the first read and then reused, so each access returns the same command.
    /// </summary>
    public ICommand ExportCommand =>
        _exportCommand ??= new DelegateCommand<string>(ExecuteExportCommand);

    public virtual void ExecuteExportCommand(string exportFormat)
    {
    }

    private ICommand? _exportHTMLCommand;

    public ICommand ExportHTMLCommand =>
        _exportHTMLCommand ??= new DelegateCommand<string>(
            ExecuteHTMLExportCommand);

    public virtual void ExecuteHTMLExportCommand(string base64ImageinString)
    {
    }

    #endregion

    private int _majorStep;
    private int _minimum;

    public int MajorStep
    {
        get => _majorStep;
        set => SetProperty(ref _majorStep, value);
    }

    public int Minimum
    {
        get => _minimum;
        set => SetProperty(ref _minimum, value);
    }

    /// <summary>
    /// Rounds up to the nearest multiple of five. For example, 12 gives 15, 15 stays 15, 0 gives 5,
    /// and -3 gives 0.
    /// </summary>
    protected int NextDecimal(int v)
    {
        if (v == 0)
        {
            return 5;
        }

        while (0 != v % 5)
        {
            v += 1;
        }

        return v;
    }

    /// <summary>
    /// Rounds down to the nearest multiple of five. For example, 12 gives 10 and 7 gives 5, but 0
    /// gives 5.
    /// </summary>
    protected int PrevDecimal(int v)
    {
        if (v == 0)
        {
            return 5;
        }

        while (0 != v % 5)
        {
            v -= 1;
        }

        return v;
    }
}
