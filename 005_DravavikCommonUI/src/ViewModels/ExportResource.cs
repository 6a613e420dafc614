/*
 * Holds one resource queued for export: its model and icon, a start and end time, a flag for a
 * mask that a command toggles, and a selection flag. The show-range and delete commands are
 * assigned from outside and receive this item as their parameter. Locale change subscription
 * starts in the constructor.
 */
using Prism.Commands;

using System;
using System.Windows.Input;

using Dravavik.Common.Models;

namespace Dravavik.Common.UI.ViewModels;

public class ExportResourceVm : LocaleVm
{
    public bool IsDateRangeEditable { get; set; } = true;
    public ExportResourceVm()
    {
        SubscribeLocaleChange();
    }

    public ResourceModel ResourceModel { get; set; }
    public string IconKey { get; set; }

    private bool _showToggleMask;
    public bool ShowToggleMask
    {
        get { return _showToggleMask; }
        set { SetProperty(ref _showToggleMask, value); }
    }

    private bool _maskEnable;
    public bool MaskEnable
    {
        get { return _maskEnable; }
        set { SetProperty(ref _maskEnable, value); }
    }

    public DateTime _startTime;
    public DateTime StartTime
    {
        get { return _startTime; }
        set { SetProperty(ref _startTime, value); }
    }

    public DateTime _endTime;
    public DateTime EndTime
    {
        get { return _endTime; }
        set { SetProperty(ref _endTime, value); }
    }

    public DelegateCommand<ExportResourceVm> ShowRangeDialogCommand { get; set; }
    public DelegateCommand<ExportResourceVm> DeleteCommand { get; set; }
    public bool AllowPlayBackMode { get; set; }
    private bool _isSelected;
    public bool IsSelected
    {
        get { return _isSelected; }
        set { SetProperty(ref _isSelected, value); }
    }

    private ICommand _toggleMaskStateCommand;
    /// <summary>
    /// Created on first access and cached afterwards. Each execution flips MaskEnable, and the
    /// property raises change notification for the view.
    /// </summary>
    public ICommand ToggleMaskStateCommand => _toggleMaskStateCommand ?? (_toggleMaskStateCommand = new DelegateCommand(ExecuteToggleMaskStateCommand));
    private void ExecuteToggleMaskStateCommand()
    {
        MaskEnable = !MaskEnable;
    }
}
