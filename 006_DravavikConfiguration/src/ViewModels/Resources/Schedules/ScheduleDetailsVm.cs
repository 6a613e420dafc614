/*
 * Loads a schedule chosen in a list into the editing fields inherited from ScheduleVm, and after a
 * successful save writes the saved id back to that list entry. LoadModel first unloads, then fills
 * the fields only when exactly one item is passed; with several items it just sets
 * AreMultipleSelected. An id equal to Guid.Empty is treated as a new schedule, which starts in
 * Never mode and is marked dirty.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Windows;
using Dravavik.Common.UI.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;
using ScheduleType = Dravavik.Configuration.Models.ScheduleType;


namespace Dravavik.Configuration.ViewModels.Resources.Schedules;

public class ScheduleDetailsVm : ScheduleVm
{
  private ScheduleItemVm _scheduleItemVm;

  public ScheduleDetailsVm(Schedule schedule, IScheduleService scheduleService, IDialogService dialogService)
    : base(schedule, scheduleService, dialogService)
  {
  }

  private bool _areMultipleSelected;

  public bool AreMultipleSelected
  {
    get => _areMultipleSelected;

    set => SetProperty(ref _areMultipleSelected, value);
  }

  private void HandleSingleSelection(Schedule value)
  {
    if (value == null) return;

    // SpecificDate maps to Never, and every other type is parsed by name, so each other
    // ScheduleType name must also exist in ScheduleRepeatMode or Enum.Parse throws.
    var mode = value.Type == ScheduleType.SpecificDate
      ? ScheduleRepeatMode.Never
      : Enum.Parse<ScheduleRepeatMode>(value.Type.ToString());

    Name = value.Name;
    Remark = value.Description;
    ScheduleId = Guid.Parse(value.Id);

    if (value.Id == Guid.Empty.ToString()) // create new schedule
    {
      SelectedScheduleMode = ScheduleRepeatMode.Never;
    }
    else // existing schedule
    {
      // The field is written directly, the periods are added, and only then is the change raised,
      // so listeners see the mode with its period list already filled.
      _selectedScheduleMode = mode;
      SchedulePeriodConfigList.AddRange(GetPeriods(value.Periods, mode));
      RaisePropertyChanged(nameof(SelectedScheduleMode));
    }

    RegisterProps();

    if (value.Id == Guid.Empty.ToString()) SetDirty();
  }

  public void LoadModel(params ScheduleItemVm[] scheduleItemVms)
  {
    Unload();

    // An empty array returns right after Unload, and a null array skips the block below, so both
    // leave the fields cleared.
    if (scheduleItemVms is { Length: 0 }) return;

    if (scheduleItemVms != null)
    {
      AreMultipleSelected = scheduleItemVms.Length > 1;

      if (!AreMultipleSelected)
      {
        _scheduleItemVm = scheduleItemVms[0];
        HandleSingleSelection(_scheduleItemVm?.Schedule);
      }
    }
  }

  public override async Task<bool> Save()
  {
    bool ret = await base.Save();
    // For a new schedule, the list entry takes the id held in ScheduleId once the base save
    // reports success.
    if (ret && _scheduleItemVm.Id == Guid.Empty)
    {
      _scheduleItemVm.Id = ScheduleId;
    }
    return ret;
  }
}
