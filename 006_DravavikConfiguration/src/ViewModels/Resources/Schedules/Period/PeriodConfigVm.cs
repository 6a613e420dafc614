/*
 * Keeps a schedule period's start, end and duration in step with a date-range editor shown in a
 * dialog, as the base for the repeat-mode variants. Writing From or To pushes the value into
 * DateRangeQueryVm first. Edits made in that editor come back through its PropertyChanged handler
 * into AdjustTime, which accepts them only while To stays after From. Duration is held as whole
 * hours plus minutes, and setting either part recomputes To from From unless _skipToUpdate marks
 * To as the source. Derived types set _suppressChanges around their own writes so the handler does
 * not feed them back into AdjustTime.
 */
namespace Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Newtonsoft.Json;
using Prism.Commands;

[JsonObject(MemberSerialization.OptIn)]
public abstract class PeriodConfigVm : ChangeNotifier
{
    #region Constructor & Init
    protected DialogVm _dialogVm;
    protected ScheduleRepeatMode ScheduleRepeatMode;
    /// <summary>
    /// Period given to the constructor; derived types compare against it when tracking edits.
    /// </summary>
    protected SchedulePeriod _schedulePeriod;
    public DateRangeQueryVm DateRangeQueryVm { get; set; }
    /// <summary>
    /// Checked by DateRangeQueryVm_PropertyChanged; this class never sets it itself.
    /// </summary>
    protected bool _suppressChanges;

    #endregion
    public abstract void LoadModel(SchedulePeriod period);

    #region Properties

    private int _id;
    [JsonProperty]
    public int Id
    {
        get => _id;
        set => SetProperty(ref _id, value);
    }

    private string _name;
    [JsonProperty]
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    private int _hashCode;
    [JsonProperty]
    public int HashCode
    {
        get => _hashCode;
        set => SetProperty(ref _hashCode, value);
    }

    private bool _isOpenFromTime;

    public bool IsOpenFromTime
    {
        get => _isOpenFromTime;
        set => SetProperty(ref _isOpenFromTime, value);
    }

    private bool _isOpenToTime;

    public bool IsOpenToTime
    {
        get => _isOpenToTime;
        set => SetProperty(ref _isOpenToTime, value);
    }

    private bool _isOpenCalToTime;

    public bool IsOpenCalToTime
    {
        get => _isOpenCalToTime;
        set => SetProperty(ref _isOpenCalToTime, value);
    }

    private bool _isOpenCalFromTime;

    public bool IsOpenCalFromTime
    {
        get => _isOpenCalFromTime;
        set => SetProperty(ref _isOpenCalFromTime, value);
    }

    protected PeriodConfigVm(int id, SchedulePeriod period)
    {
        // The range editor must exist before the dialog setup below, because the dialog uses it as
        // content and the From and To setters write into it.
        this.DateRangeQueryVm = new DateRangeQueryVm();
        this.DateRangeQueryVm.IsBlackoutRangeRequired = false;
        this.InitPeriodDialog();
        this.ConfigurePeriodDialog();
        this.Id = id;
        this._schedulePeriod = period;
        this.Name = $"Period_{id}";
        this.HashCode = this.GetHashCode();
        this.TrackErrors = true;
        // Subscribed last, so the initial From, To and duration written during dialog setup do not
        // reach AdjustTime through this handler.
        this.DateRangeQueryVm.PropertyChanged += this.DateRangeQueryVm_PropertyChanged;
    }
    private void DateRangeQueryVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if(this._suppressChanges) return;
        AdjustTime(e.PropertyName);
    }

    /// <summary>
    /// Accepts the editor's new value only when To is still later than From; otherwise the editor
    /// is reset to this model's stored value. Example: with From 10:00 and To 10:30, moving the
    /// editor's From to 11:00 fails the check, and the editor's From returns to 10:00.
    /// </summary>
    protected virtual void AdjustTime(string propertyName)
    {
        if(propertyName == "From")
        {
           if(this.DateRangeQueryVm.To > this.DateRangeQueryVm.From)
            {
                this.From = this.DateRangeQueryVm.From;
            }
            else
            {
                this.DateRangeQueryVm.SetFrom(this.From);
            }
            this.CalculateDuration();
        }
        if(propertyName == "To")
        {
            if(this.DateRangeQueryVm.To > this.DateRangeQueryVm.From)
            {
                this.To = this.DateRangeQueryVm.To;
            }
            else
            {
                this.DateRangeQueryVm.SetTo(this.To);
            }
            // Duration is recomputed from a To the user chose, so the hour and minute setters must
            // not rebuild To from From here.
            this._skipToUpdate = true;
            this.CalculateDuration();
            this._skipToUpdate = false;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Carries only the name and the duration; derived types add their schedule data on top of
    /// this.
    /// </summary>
    public virtual SchedulePeriod GetModel()
    {
        return new()
        {
            Name = Name,
            Duration = Duration.ToXmlString(),
        };
    }

    public virtual string GetScheduleCreatedData()
    {
        return string.Empty;
    }
    #endregion

    #region DateTime Dialog

    public virtual void InitPeriodDialog()
    {
        this.DateRangeQueryVm.ShowCalendar = false;
        this._dialogVm = new DialogVm()
        {
            Margin = new System.Windows.Thickness(0, 250, 0, 0),
            Width = 747,
            Height = 250,
            Content = this.DateRangeQueryVm,
            ShowHeader = false
        };
    }
    public void ConfigurePeriodDialog()
    {
        this._dialogVm.CancelCommand = this.DialogCancelCommand;
        this._dialogVm.OkCommand = this.DialogOkCommand;
        // Defaults to a one-minute period starting now, with the editor allowed five years either
        // way.
        this.From = DateTime.Now;
        this.To = DateTime.Now.AddMinutes(1);
        SetRangeLimit(DateTime.Now.AddYears(-5), DateTime.Now.AddYears(5));
        this.CalculateDuration();
    }

    #region Command Properties
    private ICommand _deleteScheduleCommand;
    public ICommand DeleteSchedulePeriod
    {
        get => _deleteScheduleCommand;
        set => SetProperty(ref _deleteScheduleCommand, value);
    }

    private ICommand _showDateTimeDialogCommand;

    public ICommand ShowDateTimeDialogCommand => _showDateTimeDialogCommand ??= new DelegateCommand<string>(ExecuteShowDateTimeDialogCommand);

    private void ExecuteShowDateTimeDialogCommand(string p)
    {
        // The blackout lists are emptied before any picker opens; the popup flags are then set on
        // a thread-pool task.
        this.DateRangeQueryVm.BlackoutRangeList = new List<Dravavik.Common.Models.App.DateRange>();
        this.DateRangeQueryVm.BlackoutToRangeList = new List<Dravavik.Common.Models.App.DateRange>();
        Task.Run(()=>
        {
            CloseAllPopups();
            // The argument picks the popup: 1 start time, 2 end time, 3 start calendar, 4 end
            // calendar; any other value leaves all of them closed.
            if (p == "1")
            {
                this.IsOpenFromTime = true;
            }

            if(p == "2")
            {
                this.IsOpenToTime = true;
            }

            if (p == "3")
            {
                this.IsOpenCalFromTime = true;
            }

            if (p == "4")
            {
                this.IsOpenCalToTime = true;
            }

        });
    }

    private void CloseAllPopups()
    {
        this.IsOpenFromTime = false;
        this.IsOpenToTime = false;
        this.IsOpenCalFromTime = false;
        this.IsOpenCalToTime = false;
    }

    private ICommand _cancelCommand;
    public ICommand DialogCancelCommand => _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand);

    /// <summary>
    /// Hides the dialog and disposes the range editor without copying its values back.
    /// </summary>
    private void ExecuteCancelCommand()
    {
        this.HideDialog(_dialogVm);
        this.DateRangeQueryVm.Dispose();
    }

    private ICommand _okCommand;
    public ICommand DialogOkCommand => _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOkCommand, CanSaveDateTime));

    /// <summary>
    /// Copies the editor's range into From and To, whose setters write it back to the editor, then
    /// splits the new span into hours and minutes.
    /// </summary>
    private void ExecuteOkCommand()
    {
        this.HideDialog(_dialogVm);
        this.From = this.DateRangeQueryVm.From;
        this.To = this.DateRangeQueryVm.To;
        this.CalculateDuration();
    }
    private ICommand _closePopupCommand;

    public ICommand ClosePopupCommand => _closePopupCommand ??= new DelegateCommand<string>(ExecuteClosePopupCommand);

    private void ExecuteClosePopupCommand(string p)
    {
        CloseAllPopups();
    }


    private DateTime _from;
    private DateTime _to;

    private int _durationInHour;
    private int _durationInMin;
    private string _durationString;

    public TimeSpan Duration => TimeSpan.FromHours(DurationInHour).Add(TimeSpan.FromMinutes(DurationInMin));

    /// <summary>
    /// Only the whole hours (days included) and the minute component are taken, so seconds are
    /// dropped: 1:45:30 gives 1 and 45. The hour setter runs UpdateToTime with the old minutes
    /// before the minute setter runs it again.
    /// </summary>
    public void CalculateDuration()
    {
        var duration = DateRangeQueryVm.Duration;
        this.DurationInHour = (int)duration.TotalHours;
        this.DurationInMin = duration.Minutes;
    }

    protected bool _skipToUpdate;

    /// <summary>
    /// Enables OK only when the end is not before the start; equal values are accepted.
    /// </summary>
    private bool CanSaveDateTime()
    {
        return this.DateRangeQueryVm.To >= this.DateRangeQueryVm.From;
    }

    #endregion

    #region Properties2



    public DateTime From
    {
        get => _from;
        set
        {
            // The editor is updated before the field, so it already holds the new value when this
            // property's change notification goes out.
            this.DateRangeQueryVm.SetFrom(value);
            SetProperty(ref _from, value);
        }
    }

    public DateTime To
    {
        get => _to;
        set
        {
            this.DateRangeQueryVm.SetTo(value);
            SetProperty(ref _to, value);
        }
    }

    /// <summary>
    /// Moves To to From plus the stored hours and minutes, then lets AdjustTime check that against
    /// the editor. It always refreshes the display text from To minus From. Example: From 08:00
    /// with 26 hours and 15 minutes gives To at 10:15 the next day and "[ 1 days : 2 hours : 15
    /// minutes ]".
    /// </summary>
    private void UpdateToTime()
    {
        if(!this._skipToUpdate)
        {
            this.To = this.From.AddHours(this.DurationInHour).AddMinutes(this.DurationInMin);
            this.AdjustTime("To");
        }
        var duration = this.To.Subtract(this.From);
        this.DurationString = $"[ {duration.Days} days : {duration.Hours} hours : {duration.Minutes} minutes ]";
    }

    public int DurationInHour
    {
        get => _durationInHour;
        set
        {
            // Drops the value silently when From plus the new total would pass DateTime.MaxValue.
            // The sum is formed in long milliseconds, so a large hour count cannot overflow int.
            // On rejection the field, To and notifications are all left untouched.
            if((DateTime.MaxValue - this.From).TotalMilliseconds < (DurationInMin * 60L * 1000L) + (value * 60L * 60L * 1000L))
            {
                return;
            }
            SetProperty(ref _durationInHour, value);
            UpdateToTime();
        }
    }


    public int DurationInMin
    {
        get => _durationInMin;
        set
        {
            // Same upper-bound check as DurationInHour, using the new minutes and the current
            // hours.
            if ((DateTime.MaxValue - this.From).TotalMilliseconds < (value * 60L * 1000L) + (DurationInHour * 60L * 60L * 1000L))
            {
                return;
            }
            SetProperty(ref _durationInMin, value);
            UpdateToTime();
        }
    }
    public string DurationString
    {
        get => _durationString;
        set => SetProperty(ref _durationString, value);
    }

    /// <summary>
    /// Called with five years either way during base setup; derived types call it again to narrow
    /// the range.
    /// </summary>
    public void SetRangeLimit(DateTime from, DateTime to)
    {
        this.DateRangeQueryVm.ValidFrom = from;
        this.DateRangeQueryVm.ValidTo = to;
    }
    #endregion

    public override void Dispose()
    {
        base.Dispose();
        SetError(false, false);
    }
}

    #endregion
