using System;
using System.Collections.Generic;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Content of the date range dialog: the picked From and To, the days the calendars allow, and
/// the blacked-out days that keep From on or before To's day and To on or after From's day.
/// </summary>
public class DateRangeQueryVm : LocaleVm
{
    private DateTime _from;
    private DateTime _to;
    private List<DateRange> _blackoutRangeList;
    private List<DateRange> _blackoutToRangeList;

    public DateTime From
    {
        get => _from;
        set => SetProperty(ref _from, value);
    }

    public DateTime To
    {
        get => _to;
        set => SetProperty(ref _to, value);
    }

    public TimeSpan Duration => To - From;

    public DateTime ValidFrom { get; set; } = DateTime.MinValue;

    public DateTime ValidTo { get; set; } = DateTime.MaxValue;

    /// <summary>
    /// False leaves both blackout lists as the caller sets them.
    /// </summary>
    public bool IsBlackoutRangeRequired { get; set; } = true;

    public bool ShowCalendar { get; set; } = true;

    public bool HideSelectedDateTime { get; set; }

    /// <summary>
    /// Days the From calendar does not offer.
    /// </summary>
    public List<DateRange> BlackoutRangeList
    {
        get => _blackoutRangeList;
        set => SetProperty(ref _blackoutRangeList, value);
    }

    /// <summary>
    /// Days the To calendar does not offer.
    /// </summary>
    public List<DateRange> BlackoutToRangeList
    {
        get => _blackoutToRangeList;
        set => SetProperty(ref _blackoutToRangeList, value);
    }

    public void SetFrom(DateTime from) => From = from;

    public void SetTo(DateTime to) => To = to;

    /// <summary>
    /// Blacks out the From days after To's day, up to ValidTo.
    /// </summary>
    public void SetFromBlackoutRange()
    {
        if (!IsBlackoutRangeRequired) return;
        BlackoutRangeList = To.Date < ValidTo.Date ? [new DateRange(To.Date.AddDays(1), ValidTo.Date)] : [];
    }

    /// <summary>
    /// Blacks out the To days before From's day, down to ValidFrom.
    /// </summary>
    public void SetToBlackoutRange()
    {
        if (!IsBlackoutRangeRequired) return;
        BlackoutToRangeList = From.Date > ValidFrom.Date ? [new DateRange(ValidFrom.Date, From.Date.AddDays(-1))] : [];
    }

    /// <summary>
    /// Rebuilds both blackout lists from the current From and To before the dialog is shown.
    /// </summary>
    public void ResetRangeLimit()
    {
        SetFromBlackoutRange();
        SetToBlackoutRange();
    }
}
