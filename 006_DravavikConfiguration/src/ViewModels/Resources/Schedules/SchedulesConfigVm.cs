/*
 * View model for the Schedules resource page. It keeps a list of ScheduleItemVm rows built from
 * the schedules that the service publishes on SchedulesStream, and one ScheduleDetailsVm that
 * edits whatever rows are selected. The constructor builds the delete-confirmation and error
 * dialogs, filters the collection view by name, and subscribes to the stream; while the page is
 * selected, each push rebuilds the rows and restores the previous selection. Single selection goes
 * through ExecuteSelectItemCommand into HandleSingleSelection, which asks to save or discard
 * pending edits before switching rows. A new row keeps Guid.Empty as its id until it is saved, and
 * removal is staged in _itemsToDelete until the dialog's yes command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Prism.Commands;
using ReactiveUI;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.Schedules;

public class SchedulesConfigVm : NavigationBaseVm<ScheduleItemVm>
{
	/// <summary>
	/// LoadSchedules skips the schedule with this id, so it never becomes a row.
	/// </summary>
	public const string DefaultScheduleId = "00000000-0000-0000-0000-000000000001";

	private readonly DialogVm _errorDialogVm;

	private readonly IDisposable _disposable;

	/// <summary>
	/// Rows picked by ExecuteRemoveScheduleCommand, held while the confirmation dialog is open and
	/// then consumed and cleared by ExecuteDialogYesCommand.
	/// </summary>
	private List<ScheduleItemVm> _itemsToDelete;

	private readonly IScheduleService _scheduleService;

	/// <summary>
	/// Latest list pushed by SchedulesStream, null until the first push; LoadSchedules rebuilds
	/// rows from this cache rather than querying the service.
	/// </summary>
	private List<Schedule> _schedulesList;

	private ScheduleDetailsVm _scheduleDetailsVm;

	private DelegateCommand<ScheduleItemVm> _selectItemCommand;

	private DelegateCommand<ScheduleItemVm> _multiSelectCommand;

	private DelegateCommand _addScheduleCommand;

	private DelegateCommand<INavigationalItem> _removeScheduleCommand;

	public ScheduleDetailsVm ScheduleDetailsVm
	{
		get
		{
			return _scheduleDetailsVm;
		}
		set
		{
			SetProperty(ref _scheduleDetailsVm, value, "ScheduleDetailsVm");
		}
	}

	public DelegateCommand<ScheduleItemVm> SelectItemCommand => _selectItemCommand ?? (_selectItemCommand = new DelegateCommand<ScheduleItemVm>(ExecuteSelectItemCommand));

	public DelegateCommand<ScheduleItemVm> MultiSelectCommand => _multiSelectCommand ?? (_multiSelectCommand = new DelegateCommand<ScheduleItemVm>(ExecuteMultiSelectCommand));

	/// <summary>
	/// Adding is disabled while any row is unsaved (Guid.Empty id) or dirty, so at most one new row
	/// exists at a time; the observed properties re-run this check when IsDirty or the selected id
	/// changes.
	/// </summary>
	public DelegateCommand AddNewResourceCommand => _addScheduleCommand ?? (_addScheduleCommand = new DelegateCommand(ExecuteAddScheduleCommand, () => !ItemsCollection.Any((ScheduleItemVm v) => v.Id == Guid.Empty || v.IsDirty)).ObservesProperty(() => IsDirty).ObservesProperty(() => SelectedItem.Id));

	/// <summary>
	/// Enabled whenever the list has at least one row; re-evaluated when SelectedItem changes.
	/// </summary>
	public DelegateCommand<INavigationalItem> RemoveResourceCommand => _removeScheduleCommand ?? (_removeScheduleCommand = new DelegateCommand<INavigationalItem>(ExecuteRemoveScheduleCommand, CanExecuteRemoveScheduleCommand).ObservesProperty(() => SelectedItem));

	public SchedulesConfigVm(IScheduleService scheduleService, IDialogService dialogService)
	{
		base.DisplayName = "Schedules";
		base.IconKey = IconKeys.Schedules;
		base.SectionCategory = SectionCategory.Resources;
		base.Order = 10;
		_scheduleService = scheduleService;
		Init();
		_confirmationDialogVm = new DialogVm
		{
			Margin = new Thickness(0.0, 200.0, 0.0, 0.0),
			Width = 400.0,
			Height = 200.0,
			Content = new AlertVm
			{
				Content = _localeService.GetLocaleString("on_delete_message"),
				OkContent = "Yes",
				CancelContent = "No"
			},
			ShowHeader = true,
			Header = "Delete Schedule",
			OkCommand = DialogYesCommand,
			CancelCommand = DialogNoCommand
		};
		_errorDialogVm = new DialogVm
		{
			Margin = new Thickness(0.0, 200.0, 0.0, 0.0),
			Width = 400.0,
			Height = 250.0,
			Content = new AlertVm
			{
				Content = _localeService.GetLocaleString("4102").Replace("<br>", "\n"),
				OkContent = "OK",
				IsCancelVisible = false
			},
			ShowHeader = true,
			ShowCancelButton = false,
			Header = "Error on Schedules",
			OkCommand = new DelegateCommand(delegate
			{
				// Both buttons of the error dialog only close it.
				HideDialog(_errorDialogVm);
			}),
			CancelCommand = new DelegateCommand(delegate
			{
				HideDialog(_errorDialogVm);
			})
		};
		base.TrackErrors = true;
		ScheduleDetailsVm = new ScheduleDetailsVm(null, scheduleService, dialogService);
		RegisterProp();
		base.ItemCollectionView = CollectionViewSource.GetDefaultView(base.ItemsCollection);
		// A row stays visible when its Name contains FilterText, ignoring case; a null FilterText
		// matches every row.
		base.ItemCollectionView.Filter = (object v) => v is ScheduleItemVm scheduleItemVm && scheduleItemVm.Name.Contains(base.FilterText ?? string.Empty, StringComparison.OrdinalIgnoreCase);
		// Pushes are moved to the UI thread because the handler rebuilds ItemsCollection, which
		// the view is bound to.
		_disposable = (from s in _scheduleService.SchedulesStream.ObserveOn(RxApp.MainThreadScheduler)
			select s).Subscribe(delegate(List<Schedule> s)
		{
			_schedulesList = s;
			// While the page is not selected the list is only cached; Handle builds the rows when
			// the page is navigated to.
			if (base.IsSelected)
			{
				// Captured before Unload clears the rows, so the same id can be found again among
				// the rebuilt rows.
				ScheduleItemVm selectedScheduleItem = base.ItemsCollection.FirstOrDefault((ScheduleItemVm t) => t.IsSelected);
				Unload();
				LoadSchedules();
				// Falls back to the first row when the old id is gone or nothing was selected;
				// this gives null if the rebuilt list is empty.
				ScheduleItemVm itemToSelect = base.ItemsCollection.FirstOrDefault((ScheduleItemVm t) => t.Id == selectedScheduleItem?.Id) ?? base.ItemsCollection.FirstOrDefault();
				HandleSingleSelection(itemToSelect);
			}
		});
	}

	public override void Dispose()
	{
		_disposable?.Dispose();
		// Rows are disposed later on the UI thread, so this loop may run after base.Dispose has
		// returned.
		Application.Current?.Dispatcher.InvokeAsync(delegate
		{
			foreach (ScheduleItemVm item in base.ItemsCollection)
			{
				item.Dispose();
			}
		});
		base.Dispose();
	}

	protected override void OnLogout()
	{
		Application.Current?.Dispatcher.InvokeAsync(delegate
		{
			Unload();
			base.OnLogout();
		});
	}

	public override void Unload()
	{
		base.Unload();
		// Selection is cleared and each row disposed before the collection is emptied; the change
		// status is then reset.
		SelectedItem = null;
		foreach (ScheduleItemVm item in base.ItemsCollection)
		{
			item.Dispose();
		}
		base.ItemsCollection.Clear();
		ResetChangeStatus();
	}

	public override async Task Handle(object metaInfo)
	{
		if (base.IsSelected)
		{
			// Rebuilds the rows from the cache and selects the first one, which also loads the
			// details.
			LoadSchedules();
			ExecuteSelectItemCommand(base.ItemsCollection.FirstOrDefault());
		}
		await _auditLogger.Log("ConfigSchedules", "Navigation", "Click", $"Clicked to: {"Schedules"}");
	}

	public override void Reset(bool suppressSpinner)
	{
		base.Reset(suppressSpinner);
		// Discarding a row that was never saved removes it and selects the first remaining row;
		// otherwise the details reload from the rows that are still selected.
		if (SelectedItem != null && SelectedItem.Id == Guid.Empty)
		{
			base.ItemsCollection.Remove(SelectedItem);
			SelectedItem = base.ItemsCollection.FirstOrDefault();
			ExecuteSelectItemCommand(SelectedItem);
		}
		else
		{
			ScheduleDetailsVm.LoadModel(base.ItemsCollection.Where((ScheduleItemVm v) => v.IsSelected).ToArray());
		}
		ScheduleDetailsVm.Reset();
	}

	public override async Task Save(bool suppressSpinner)
	{
		if (!suppressSpinner)
		{
			ShowProgressSpinner();
		}
		// Change status is reset and the audit entry written only when the details save succeeds;
		// the spinner is hidden either way.
		if (await ScheduleDetailsVm.Save())
		{
			ResetChangeStatus();
			await AuditOnSave();
		}
		HideProgressSpinner();
	}

	private async Task AuditOnSave()
	{
		await _auditLogger.Log("ConfigSchedules", "Modification", "Update", $"{"Schedules"} modified");
	}

	private async void HandleSingleSelection(ScheduleItemVm scheduleItemVm)
	{
		try
		{
			if (scheduleItemVm != null)
			{
				// Choosing a different row with unsaved changes shows SaveDialogVm and waits on
				// _tcs, which the dialog's commands complete: true saves, false resets, and null
				// cancels the switch.
				if (base.IsDirty && SelectedItem != null && scheduleItemVm.Id != SelectedItem.Id)
				{
					_tcs = new TaskCompletionSource<bool?>();
					ShowDialog(base.SaveDialogVm);
					bool? result = await _tcs.Task;
					_tcs = null;
					HideDialog(base.SaveDialogVm);
					if (result.HasValue)
					{
						if (result.Value)
						{
							await Save(suppressSpinner: true);
						}
						else
						{
							Reset(suppressSpinner: true);
						}
						base.ItemsCollection.ToList().ForEach(delegate(ScheduleItemVm v)
						{
							v.IsSelected = v == scheduleItemVm;
						});
						SelectedItem = scheduleItemVm;
						ScheduleDetailsVm.LoadModel(new ScheduleItemVm[] { SelectedItem });
					}
					else
					{
						// Cancel undoes the click: ExecuteSelectItemCommand had already moved the
						// selection flag, so the flags are switched back.
						scheduleItemVm.IsSelected = false;
						SelectedItem.IsSelected = true;
					}
				}
				else
				{
					SelectedItem = scheduleItemVm;
					SelectedItem.IsSelected = true;
					ScheduleDetailsVm.LoadModel(new ScheduleItemVm[] { SelectedItem });
				}
			}
			else
			{
				SelectedItem = null;
				// The details receive an array holding a single null entry.
				ScheduleDetailsVm.LoadModel(new ScheduleItemVm[] { SelectedItem });
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Exactly one selected row becomes SelectedItem; with none, the first row is selected; with
	/// several, SelectedItem is null.
	/// </summary>
	private void EvaluateSelection()
	{
		List<ScheduleItemVm> list = base.ItemsCollection.Where((ScheduleItemVm v) => v.IsSelected).ToList();
		switch (list.Count)
		{
		case 1:
			SelectedItem = list.First();
			break;
		case 0:
			if (base.ItemsCollection.Any())
			{
				SelectedItem = base.ItemsCollection.First();
				SelectedItem.IsSelected = true;
			}
			else
			{
				SelectedItem = null;
			}
			break;
		default:
			SelectedItem = null;
			break;
		}
	}

	private void ExecuteAddScheduleCommand()
	{
		ScheduleItemVm scheduleItemVm = new ScheduleItemVm
		{
			RemoveItemCommand = RemoveResourceCommand,
			SelectItemCommand = SelectItemCommand,
			MultiSelectCommand = MultiSelectCommand
		};
		scheduleItemVm.Load(new Schedule
		{
			Id = Guid.Empty.ToString(),
			Name = GetUniqueScheduleName("Schedule")
		});
		base._itemsCollection.Add(scheduleItemVm);
		// Setting SelectedItem first makes HandleSingleSelection see the same id, so no save
		// prompt appears for the new row.
		SelectedItem = scheduleItemVm;
		ExecuteSelectItemCommand(scheduleItemVm);
	}

	private string GetUniqueScheduleName(string name)
	{
		// Example: with Schedule1 and Schedule2 present this returns Schedule3; with only
		// Schedule2 it returns Schedule1. The name match is exact and case-sensitive.
		int i = 1;
		while (base.ItemsCollection.Any((ScheduleItemVm v) => v.Name == $"{name}{i}"))
		{
			i++;
		}
		return $"{name}{i}";
	}

	protected override async void ExecuteDialogYesCommand()
	{
		try
		{
			// Only rows with a server id are deleted remotely, all at once through Task.WhenAll;
			// rows that fail to delete stay in the list and their ids are collected.
			List<ScheduleItemVm> serverSchedule = _itemsToDelete.Where((ScheduleItemVm v) => v.Id != Guid.Empty).ToList();
			List<Guid> errorDeletingItems = new List<Guid>();
			(await Task.WhenAll(serverSchedule.Select(async delegate(ScheduleItemVm v)
			{
				bool deleted = await _scheduleService.DeleteSchedule(v.Id);
				if (!deleted)
				{
					errorDeletingItems.Add(v.Id);
				}
				return deleted ? v : null;
			}))).Where((ScheduleItemVm v) => v != null).ToList()
				.ForEach(delegate(ScheduleItemVm v)
				{
					v.Dispose();
					base.ItemsCollection.Remove(v);
				});
			// Rows that were never saved are only removed locally.
			_itemsToDelete.Where((ScheduleItemVm v) => v.Id == Guid.Empty).ToList().ForEach(delegate(ScheduleItemVm v)
			{
				v.Dispose();
				base.ItemsCollection.Remove(v);
			});
			_itemsToDelete.Clear();
			// One selected row left goes through full single selection; several load into the
			// details together; none selects the first row; an empty list falls back to Reset.
			ScheduleItemVm[] selectedItems = base.ItemsCollection.Where((ScheduleItemVm v) => v.IsSelected).ToArray();
			if (selectedItems.Any())
			{
				if (selectedItems.Length == 1)
				{
					ExecuteSelectItemCommand(selectedItems.First());
				}
				else
				{
					ScheduleDetailsVm.LoadModel(selectedItems);
				}
			}
			else if (base.ItemsCollection.Any())
			{
				ExecuteSelectItemCommand(base.ItemsCollection.First());
			}
			else
			{
				Reset(suppressSpinner: false);
			}
			// Change status is cleared only when no unsaved or dirty row remains.
			if (!base.ItemsCollection.Where((ScheduleItemVm v) => v.Id == Guid.Empty).ToList().Any() && !base.ItemsCollection.Any((ScheduleItemVm v) => v.IsDirty))
			{
				ResetChangeStatus();
			}
			HideDialog(_confirmationDialogVm);
			// The error dialog opens after the confirmation dialog has closed.
			if (errorDeletingItems.Any())
			{
				ShowDialog(_errorDialogVm);
			}
		}
		catch (Exception)
		{
		}
	}

	private bool CanExecuteRemoveScheduleCommand(INavigationalItem selected)
	{
		return base.ItemsCollection.Any();
	}

	private void ExecuteRemoveScheduleCommand(INavigationalItem selected)
	{
		// A row passed in (its own remove button) deletes only that row; otherwise every selected
		// row is staged.
		_itemsToDelete = ((selected is ScheduleItemVm item) ? new List<ScheduleItemVm>(1) { item } : base.ItemsCollection.Where((ScheduleItemVm v) => v.IsSelected).ToList());
		if (_itemsToDelete.Any())
		{
			ShowDialog(_confirmationDialogVm);
		}
	}

	private void LoadSchedules()
	{
		// A missing or empty cache leaves the current rows untouched.
		if (_schedulesList != null && _schedulesList.Any())
		{
			List<ScheduleItemVm> list = (from s in _schedulesList
				where s.Id != DefaultScheduleId
				select s).Select(delegate(Schedule v)
				{
					ScheduleItemVm scheduleItemVm = new ScheduleItemVm
					{
						RemoveItemCommand = RemoveResourceCommand,
						SelectItemCommand = SelectItemCommand,
						MultiSelectCommand = MultiSelectCommand
					};
					scheduleItemVm.Load(v);
					return scheduleItemVm;
				}).ToList();
			base.ItemsCollection.ForEach(delegate(ScheduleItemVm v)
			{
				v.Dispose();
			});
			base.ItemsCollection.Clear();
			if (list.Any())
			{
				// Rows are shown sorted by Name.
				base.ItemsCollection.AddRange(list.OrderBy((ScheduleItemVm s) => s.Name));
			}
		}
	}

	private void RegisterProp()
	{
		RegisterObject(ScheduleDetailsVm);
	}

	private void ExecuteMultiSelectCommand(ScheduleItemVm vm)
	{
		// While a new unsaved row is selected, a toggle only flips the flag and leaves
		// SelectedItem and the details unchanged.
		if (SelectedItem?.Id == Guid.Empty)
		{
			vm.IsSelected = !vm.IsSelected;
			return;
		}
		vm.IsSelected = !vm.IsSelected;
		// Deselecting the last selected row selects it again. Example: with A and B selected,
		// clicking B leaves A as SelectedItem; clicking A then keeps A selected.
		if (!base.ItemsCollection.Any((ScheduleItemVm v) => v.IsSelected))
		{
			vm.IsSelected = true;
			SelectedItem = vm;
		}
		else if (base.ItemsCollection.Count((ScheduleItemVm v) => v.IsSelected) == 1)
		{
			SelectedItem = base.ItemsCollection.First((ScheduleItemVm v) => v.IsSelected);
		}
		else
		{
			SelectedItem = null;
		}
		ScheduleDetailsVm.LoadModel(base.ItemsCollection.Where((ScheduleItemVm v) => v.IsSelected).ToArray());
	}

	private void ExecuteSelectItemCommand(ScheduleItemVm vm)
	{
		if (vm == null)
		{
			ScheduleDetailsVm.LoadModel(null);
			SelectedItem = null;
			return;
		}
		// Every flag is cleared before vm is marked, so only vm is selected when
		// HandleSingleSelection runs; its cancel path may restore the old row.
		base.ItemsCollection.ToList().ForEach(delegate(ScheduleItemVm v)
		{
			v.IsSelected = false;
		});
		vm.IsSelected = true;
		HandleSingleSelection(vm);
	}
}
