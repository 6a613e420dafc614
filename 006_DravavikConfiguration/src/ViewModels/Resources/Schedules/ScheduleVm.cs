/*
 * Holds one schedule being edited: its name, remark, repeat mode and a list of period view models
 * built for that mode. Changing the mode discards the periods and starts over with one fresh
 * period. LoadModel relies on this by setting the mode before swapping in the loaded periods and
 * taking the tracking snapshot. Save checks one-time schedules against the current time, builds a
 * ScheduleModel, then creates or updates it through IScheduleService and copies the saved values
 * into the source Schedule. Errors appear in a reusable dialog whose buttons only hide it.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using ScheduleType = Dravavik.Configuration.Models.ScheduleType;
using Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

namespace Dravavik.Configuration.ViewModels.Resources.Schedules;

public class ScheduleVm : ChangeNotifier
{
    /// <summary>
    /// Every period shares this delete command. It can run only while more than one period exists,
    /// so deleting never empties the list.
    /// </summary>
    private readonly DelegateCommand<int?> _deleteSchedulePeriod;
    private readonly DialogVm _errorDialogVm;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Period id counter, reset to 0 whenever the list is rebuilt.
    /// </summary>
    private int _periodId;
    private ICommand _addSchedulePeriod;
    private DelegateCommand _createSchedulePeriod;
    private bool _isSelected;
    private string _name;
    private Schedule _schedule;
    private Guid _scheduleId;
    
    private ObservableCollection<PeriodConfigVm> _schedulePeriodConfigList = [];
    /// <summary>
    /// The default Never makes a new instance start as a one-time schedule.
    /// </summary>
    protected ScheduleRepeatMode _selectedScheduleMode = ScheduleRepeatMode.Never;

    private IScheduleService? _scheduleService;
    
    private string _remark;

    public ScheduleVm(Schedule? schedule, IScheduleService scheduleService, IDialogService dialogService)
    {
        _dialogService = dialogService;
        _errorDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 250,
            ShowHeader = true,
            ShowCancelButton = false,
            Header = "Error on Schedules",
            OkCommand = new DelegateCommand(() =>
            {
                _dialogService.HideDialog(_errorDialogVm);
            }),
            CancelCommand = new DelegateCommand(() =>
            {
                _dialogService.HideDialog(_errorDialogVm);
            })
        };
        TrackErrors = true;
        _schedule = schedule;
        if (_schedule != null)
        {
            Name = _schedule.Name;
            // Guid.Parse throws a FormatException when the Id is not a GUID.
            ScheduleId = Guid.Parse(_schedule.Id);
        }

        _deleteSchedulePeriod =
            new DelegateCommand<int?>(ExecuteDeleteSchedulePeriod, _ => SchedulePeriodConfigList.Count > 1);

        // Seeds the list with one period for the default mode before the CollectionChanged handler
        // is attached.
        ExecuteCreateSchedulePeriod();

        SchedulePeriodConfigList.CollectionChanged += SchedulePeriodConfigList_CollectionChanged;
        _scheduleService = scheduleService;
    }


    public void ValidateError()
    {
        SetError(LocalErrorSource(), true);
    }

    private bool LocalErrorSource()
    {
        return string.IsNullOrWhiteSpace(Name);
    }

    protected override bool ValidateLocaleErrorSource()
    {
        return LocalErrorSource();
    }


    /// <summary>
    /// Empties the periods and the tracking state, but unlike Dispose it keeps the service and the
    /// CollectionChanged handler.
    /// </summary>
    public void Unload()
    {
        
        RegisterCollection(SchedulePeriodConfigList, true);
        foreach (var p in SchedulePeriodConfigList)
        {
            p.Dispose();
        }
        SchedulePeriodConfigList.Clear();
        
        ClearRegistries();

        
        
        SetDirty(false);
    }


    public ICommand RemoveItemCommand { get; set; }

    public ICommand AddSchedulePeriod => _addSchedulePeriod ?? (_addSchedulePeriod = new DelegateCommand(ExecuteAddSchedulePeriod));

    public DelegateCommand CreateSchedulePeriod => _createSchedulePeriod ??
                               (_createSchedulePeriod = new DelegateCommand(ExecuteCreateSchedulePeriod));

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public string Name
    {
        get => _name ?? string.Empty;
        // Each assignment reruns ValidateError, which flags an error while the name is blank or
        // whitespace. The getter turns null into an empty string.
        set => SetProperty(ref _name, value, ValidateError);
    }

    public string Remark
    {
        get => _remark ?? string.Empty;
        set => SetProperty(ref _remark, value);
    }
    public DelegateCommand<ScheduleVm> RemoveResourceCommand { get; set; }

    public Guid ScheduleId
    {
        get => _scheduleId;
        set => SetProperty(ref _scheduleId, value);
    }

    public ObservableCollection<PeriodConfigVm> SchedulePeriodConfigList
    {
        get => _schedulePeriodConfigList;
        set => SetProperty(ref _schedulePeriodConfigList, value);
    }

    /// <summary>
    /// Leaves out the first declared ScheduleRepeatMode value.
    /// </summary>
    public IEnumerable<ScheduleRepeatMode> ScheduleRepeatModeList =>
        Enum.GetValues(typeof(ScheduleRepeatMode)).Cast<ScheduleRepeatMode>().Skip(1);

    public ScheduleRepeatMode SelectedScheduleMode
    {
        get => _selectedScheduleMode;
        set
        {
            SetProperty(ref _selectedScheduleMode, value);
            // Runs on every assignment, even of the same mode: the current periods are disposed
            // and replaced by one new period of that mode.
            ExecuteCreateSchedulePeriod();
        }
    }
    
    public override void Dispose()
    {
        _schedule = null;
        _scheduleService = null;
        foreach (var p in SchedulePeriodConfigList)
        {
            p?.Dispose();
        }
        
        RegisterCollection(SchedulePeriodConfigList, true);
        
        SchedulePeriodConfigList.Clear();

        SchedulePeriodConfigList.CollectionChanged -= SchedulePeriodConfigList_CollectionChanged;
        
        ClearRegistries();
        
        base.Dispose();
    }
    
    protected virtual void SchedulePeriodConfigList_CollectionChanged(object? sender,
        NotifyCollectionChangedEventArgs e)
    {
        // Refreshes the delete command so that it disables when only one period is left.
        _deleteSchedulePeriod.RaiseCanExecuteChanged();
    }

    public void Reset()
    {
        ResetChangeStatus();
        SetDirty(false);
    }

    public virtual async Task<bool> Save()
    {
        // One-time schedules are rejected with the error dialog if any period starts or ends
        // before now.
        if (SelectedScheduleMode == ScheduleRepeatMode.Never)
        {
            if (SchedulePeriodConfigList.Any(p => p.From < DateTime.Now || p.To < DateTime.Now))
            {
                _errorDialogVm.Content = new AlertVm()
                {
                    Content = _localeService.GetLocaleString("scheduleTimeError"),
                    OkContent = "OK",
                    IsCancelVisible = false
                };
                _dialogService.ShowDialog(_errorDialogVm);
                return false;
            } 
        }
        
        var model = GetModel();

        // A null model means there are no periods to save.
        if (model == null)
            return false;

        var status = false;
        // An empty ScheduleId means the schedule was never created. Success needs a non-blank Id
        // in the response, which becomes ScheduleId so that the next Save updates instead.
        if (ScheduleId == Guid.Empty)
        {
            var response = await _scheduleService.CreateSchedule(model);

            if (!string.IsNullOrWhiteSpace(response?.Id))
            {
                ScheduleId = Guid.Parse(response.Id);
                status = true;
            }

        }
        else
             status =await _scheduleService.UpdateSchedule(model,  ScheduleId);

        // The source Schedule is updated and tracking is reset only when one was given. Without
        // one, success leaves change tracking as it was.
        if (status && _schedule != null)
        {
            _schedule.Periods = model.Periods;
            _schedule.Name = model.Name;
            _schedule.Description = model.Description;
            _schedule.Type = model.Type;
            Reset();
        }
       
        return status;
    }

    private void ExecuteAddSchedulePeriod()
    {
        // Ids are pre-incremented, so after a rebuild the first period gets 1 and the next added
        // period gets 2.
        _periodId++;
        var periodConfigVm = PeriodConfigFactory.GetPeriodConfigVm(SelectedScheduleMode, _periodId, null);
        periodConfigVm.DeleteSchedulePeriod = _deleteSchedulePeriod;
        SchedulePeriodConfigList.Add(periodConfigVm);
    }


    private void ExecuteCreateSchedulePeriod()
    {
        foreach (var p in SchedulePeriodConfigList)
        {
            p?.Dispose();
        }
        SchedulePeriodConfigList.Clear();
        _periodId = 0;
        ExecuteAddSchedulePeriod();
    }

    /// <summary>
    /// An id that is not in the list is ignored.
    /// </summary>
    private void ExecuteDeleteSchedulePeriod(int? id)
    {
        var item =
            SchedulePeriodConfigList.FirstOrDefault(item => item.Id == id);

        if (item is not null)
        {
            SchedulePeriodConfigList.Remove(item);
        }
    }

    private ScheduleModel? GetModel()
    {
        var periods = SchedulePeriodConfigList.Select(v => v.GetModel()).ToList();

        if (!periods.Any())
            return null;

        // Never maps to SpecificDate. Every other mode is parsed by name, so it needs a
        // ScheduleType member of the same name or Enum.Parse throws.
        return new ScheduleModel
        {
            Enabled = IsEnabled,
            Name = Name,
            Periods = periods,
            Description = Remark,
            Type = SelectedScheduleMode == ScheduleRepeatMode.Never ? ScheduleType.SpecificDate : Enum.Parse<ScheduleType>(SelectedScheduleMode.ToString())
        };
    }

    protected List<PeriodConfigVm> GetPeriods(IEnumerable<SchedulePeriod>? v, ScheduleRepeatMode scheduleRepeatMode)
    {
        // A null sequence gives an empty list. ToList runs the factory immediately, so after
        // LoadModel's mode change leaves the counter at 1, two loaded periods get ids 2 and 3.
        return v?.Select(s =>
        {
            // Each loaded period gets the next id, so deleting by id removes the chosen one.
            var periodConfigVm = PeriodConfigFactory.GetPeriodConfigVm(scheduleRepeatMode, ++_periodId, s);
            periodConfigVm.LoadModel(s);
            periodConfigVm.DeleteSchedulePeriod = _deleteSchedulePeriod;
            return periodConfigVm;
        }).ToList() ?? [];
    }
    
    /// <summary>
    /// Snapshots Name and Remark for later comparison and registers the period collection. Call it
    /// only once the baseline values are loaded.
    /// </summary>
    protected void RegisterProps()
    {
        var name = Name;
        RegisterProp("Name", ()=> !string.Equals(Name, name));
        
        var remark = Remark;
        RegisterProp("Remark", ()=> !string.Equals(Remark, remark));
        
        RegisterCollection(SchedulePeriodConfigList, false);
    }

    public void LoadModel(Schedule v)
    {
        if (v == null)
            return;
        Name = v.Name;
        Remark = v.Description;
        ScheduleId = Guid.Parse(v.Id);
        // Setting the mode also rebuilds the period list, which must happen before the snapshot so
        // the new list is the baseline. A new schedule (empty Id, as the schedule dialogs pass)
        // starts as a one-time schedule.
        SelectedScheduleMode = v.Type == ScheduleType.SpecificDate || v.Id == Guid.Empty.ToString()
            ? ScheduleRepeatMode.Never
            : Enum.Parse<ScheduleRepeatMode>(v.Type.ToString());
        // If the schedule has no periods, the single fresh period created by the mode change is
        // kept.
        var loadedPeriods = GetPeriods(v.Periods, SelectedScheduleMode);
        if (loadedPeriods.Count > 0)
        {
            foreach (var p in SchedulePeriodConfigList)
            {
                p?.Dispose();
            }
            SchedulePeriodConfigList.Clear();
            foreach (var p in loadedPeriods)
            {
                SchedulePeriodConfigList.Add(p);
            }
        }
        // The snapshot comes after the list swap, so the loaded periods become the baseline.
        RegisterProps();
        SetDirty(true);
    }
}
