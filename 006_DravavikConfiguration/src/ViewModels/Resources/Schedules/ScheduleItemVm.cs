/*
 * A list entry that wraps one Schedule. Load stores the schedule and parses its string id into Id,
 * and Name reads through to it. Id stays settable so the details view model can replace an empty
 * id after saving. The commands are assigned from outside.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Resources.Schedules;

public class ScheduleItemVm : ChangeNotifier, INavigationalItem
{
  private bool _isSelected;

  /// <summary>
  /// Newtonsoft leaves this out when serializing, so JSON holds the id and name but not the model.
  /// </summary>
  [JsonIgnore]
  public Schedule Schedule { get; private set; }
  
  public Guid Id { get; set; }
  
  public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
  
  public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }

  public bool IsSelected
  {
    get => _isSelected;

    set => SetProperty(ref _isSelected, value);
  }

  public ICommand MultiSelectCommand { get; set; }

  public ICommand SelectItemCommand { get; set; }
  public void Load(Schedule schedule)
  {
    Schedule = schedule;
    // Guid.Parse throws FormatException if the schedule id is not in Guid format.
    Id = Guid.Parse(schedule.Id);
  }

  public string Name => Schedule?.Name;
}
