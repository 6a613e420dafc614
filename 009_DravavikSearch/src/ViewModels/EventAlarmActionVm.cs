using Prism.Commands;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels;

public class EventAlarmActionVm : LocaleVm
{
    #region Properties and indexers

    public string ActionName { get; set; }

    /// <summary>
    /// The command's parameter is typed as this view model.
    /// </summary>
    public DelegateCommand<EventAlarmActionVm> DownloadProcedureCommand { get; set; }

    public string FileComment { get; set; }

    /// <summary>
    /// Built fresh on each read by joining FileName and FileSize with a space, so "plan.pdf" and "2
    /// MB" give "plan.pdf 2 MB".
    /// </summary>
    public string FileDisplayName => FileName + " " + FileSize;

    public string FileId { get; set; }

    public string FileName { get; set; }

    public string FileSize { get; set; }

    public bool IsDone { get; set; }

    #endregion

    #region Constructors

    #endregion
}
