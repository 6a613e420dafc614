/*
 * Holds the editable fields of the archive rules chosen in the list. LoadModel copies the first
 * rule's values into bindable properties and registers change checks against those values.
 * GetModel and GetModelAdd turn the current fields, together with the parts kept from the loaded
 * ArchiveModel, into an update or an add request. The NVR list comes from a stream, and
 * SelectedNvr is matched by the rule's ServerId both when the list arrives and when a rule is
 * loaded, so either can come first. The report dialog is built once in the constructor and filled
 * with the current rule each time it opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Archive;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AutoArchive
{
	/// <summary>
	/// Edit panel for the archive rules selected in the list. One rule is edited field by field; with
	/// several selected only the enabled flag is edited. Resources, condition and schedule are kept as
	/// loaded and sent back unchanged.
	/// </summary>
	public class AutoArchiveConfigDetailsVm : ChangeNotifier
	{
		private readonly IResourceService _resourceService;
		/// <summary>
		/// Kept so that Dispose can end the NVR stream subscription.
		/// </summary>
		private readonly IDisposable _nvrSubscription;
		private readonly DialogVm _reportDialogVm;
		/// <summary>
		/// The first row passed to LoadModel; GetModel, GetModelAdd and the report read its
		/// ArchiveModel, so LoadModel must first have been called with a non-empty list.
		/// </summary>
		private AutoArchiveItemVm _item;
		private bool _multipleSelected;
		private string _name;
		private string _description;
		private int _preEvent;
		private int _postEvent;
		private ArchiveTaskType _archiveTaskType;
		private ExportTaskType _exportTaskType;
		private Nvr _selectedNvr;
		private List<Nvr> _nvrList;
		private ICommand _showReportCommand;

		public AutoArchiveConfigDetailsVm(IResourceService resourceService, IAutoArchiveService autoArchiveService, IEventService eventService, INvrService nvrService, IResourceNotificationService resourceNotificationService)
		{
			_resourceService = resourceService;
			AutoArchiveReportDialogVm = new AutoArchiveReportDialogVm(autoArchiveService, resourceNotificationService);
			// The cancel lambda reads _reportDialogVm only when it runs, which is after this
			// assignment has finished.
			_reportDialogVm = new DialogVm
			{
				Margin = new Thickness(0, 100, 0, 0),
				Width = 900,
				Height = 500,
				Content = AutoArchiveReportDialogVm,
				ShowHeader = true,
				Header = "Auto Archive Report",
				CancelCommand = new DelegateCommand(() => { AutoArchiveReportDialogVm.Cleanup(); HideDialog(_reportDialogVm!); }),
				ShowActionButtons = false
			};
			// Each new NVR list matches the selection again by the current rule's ServerId; if
			// that NVR is missing from the list, SelectedNvr becomes null, and the SelectedNvr
			// check then reports a change for any rule that has a ServerId.
			_nvrSubscription = _resourceService.NvrStream.Subscribe(v =>
			{
				NvrList = v;
				SelectedNvr = NvrList?.FirstOrDefault(n => n.Id == _item?.ArchiveModel.ServerId);
			});
			TrackErrors = true;
		}

		public AutoArchiveReportDialogVm AutoArchiveReportDialogVm { get; }

		public ICommand SaveCommand { get; set; }
		public ICommand CancelCommand { get; set; }

		public ICommand ShowReportCommand => _showReportCommand ??= new DelegateCommand(ExecuteShowReportCommand);

		private void ExecuteShowReportCommand()
		{
			// A rule that has not been saved has no Id, so it has no report to show.
			if (_item?.ArchiveModel?.Id is null)
			{
				return;
			}
			// A null resource list gives the report an empty list rather than null.
			var resources = _resourceService.ResourceStreamModels?.Select(r => new SelectableVm<ResourceModel>(r)).ToList() ?? new List<SelectableVm<ResourceModel>>();
			AutoArchiveReportDialogVm.Load(_item.ArchiveModel, resources);
			ShowDialog(_reportDialogVm);
		}

		public void LoadModel(List<AutoArchiveItemVm> items)
		{
			// The checks of the previous selection are cleared first, so they do not compare old
			// baselines against the new values.
			ClearRegistries();
			ResetChangeStatus();

			// With an empty list, _item becomes null and the method returns early, so the fields
			// keep whatever values they held before.
			MultipleSelected = items.Count > 1;
			_item = items.FirstOrDefault();
			if (_item is null)
			{
				return;
			}

			var model = _item.ArchiveModel;
			// With several rules, the flag shows true only if every one is enabled; for example,
			// two rules with one disabled show false.
			IsEnabled = MultipleSelected ? items.All(v => v.ArchiveModel.Enabled) : model.Enabled;
			Name = model.Name;
			Description = model.Description;
			PreEvent = model.PreEvent;
			PostEvent = model.PostEvent;
			ArchiveTaskType = model.ArchiveTaskType;
			ExportTaskType = model.ExportTaskType;
			SelectedNvr = NvrList?.FirstOrDefault(n => n.Id == model.ServerId);
			// Registered after the fields are assigned, so the loaded values are the baseline. A new
			// rule (no Id yet) counts as a change until it is saved.
			RegisterProp(model);
		}

		private void RegisterProp(ArchiveModel model)
		{
			// The value is captured here, so the check compares against the value at load time and
			// not against later edits.
			var enabled = IsEnabled;
			RegisterProp(nameof(IsEnabled), () => enabled != IsEnabled);
			// With several rules selected, only the enabled flag is tracked, because the other
			// fields show the first rule only.
			if (MultipleSelected)
			{
				return;
			}
			var isNew = model.Id is null;
			// isNew makes the Name check always report a change, which keeps a rule without an Id
			// dirty.
			RegisterProp(nameof(Name), () => isNew || model.Name != Name);
			RegisterProp(nameof(Description), () => model.Description != Description);
			RegisterProp(nameof(PreEvent), () => model.PreEvent != PreEvent);
			RegisterProp(nameof(PostEvent), () => model.PostEvent != PostEvent);
			RegisterProp(nameof(ArchiveTaskType), () => model.ArchiveTaskType != ArchiveTaskType);
			RegisterProp(nameof(ExportTaskType), () => model.ExportTaskType != ExportTaskType);
			// The comparison is by id, so a null SelectedNvr counts as a change whenever the model
			// has a ServerId.
			RegisterProp(nameof(SelectedNvr), () => model.ServerId != SelectedNvr?.Id);
		}

		public ArchiveUpdateModel GetModel()
		{
			// Condition, resource group and schedule come from the loaded model, and the rest
			// comes from the edited fields; if no NVR is chosen, the model's ServerId is sent.
			var model = _item.ArchiveModel;
			return new ArchiveUpdateModel
			{
				ArchivingResources = GetResources(model.ArchivingResources),
				ArchiveCondition = model.ArchiveCondition,
				ArchiveConditionResourceGroupId = model.ArchiveConditionResourceGroupId,
				ArchiveTaskType = ArchiveTaskType,
				Description = Description,
				Enabled = IsEnabled,
				ExportTaskType = ExportTaskType,
				Name = Name,
				Schedule = model.Schedule is null ? null : new ScheduleArchive
				{
					Id = model.Schedule.Id,
					Enabled = model.Schedule.Enabled,
					Name = model.Schedule.Name,
					Type = model.Schedule.Type,
					Periods = GetPeriods(model.Schedule)
				},
				ServerId = SelectedNvr?.Id ?? model.ServerId,
				PreEvent = PreEvent,
				PostEvent = PostEvent
			};
		}

		public ArchiveAddModel GetModelAdd()
		{
			// Unlike GetModel, the add request has no ArchiveConditionResourceGroupId, and its
			// schedule carries no Id or Enabled flag.
			var model = _item.ArchiveModel;
			return new ArchiveAddModel
			{
				ArchivingResources = GetResources(model.ArchivingResources),
				ArchiveCondition = model.ArchiveCondition,
				ArchiveTaskType = ArchiveTaskType,
				Description = Description,
				Enabled = IsEnabled,
				ExportTaskType = ExportTaskType,
				Name = Name,
				Schedule = model.Schedule is null ? null : new ScheduleArchiveAdd
				{
					Name = model.Schedule.Name,
					Type = model.Schedule.Type,
					Periods = GetPeriods(model.Schedule)
				},
				ServerId = SelectedNvr?.Id ?? model.ServerId,
				PreEvent = PreEvent,
				PostEvent = PostEvent
			};
		}

		/// <summary>
		/// Null resources become AllResources true with an empty data list, and each datum keeps
		/// only SourceId and SourceType.
		/// </summary>
		private static ArchivingUpdateResources GetResources(ArchivingResources resources) => new()
		{
			AllResources = resources?.AllResources ?? true,
			ArchivingResourceData = resources?.ArchivingResourceData?
				.Select(v => new ArchivingResourceDatumBase { SourceId = v.SourceId, SourceType = v.SourceType }).ToList()
				?? new List<ArchivingResourceDatumBase>()
		};

		/// <summary>
		/// A schedule with null Periods gives null rather than an empty list.
		/// </summary>
		private static List<SchedulePeriodBase> GetPeriods(Schedule schedule) => schedule.Periods?
			.Select(p => new SchedulePeriodBase { Name = p.Name, Duration = p.Duration, ScheduleCron = p.ScheduleCron }).ToList();

		/// <summary>
		/// Unlike Dispose, this keeps the NVR subscription, so the panel can be loaded again
		/// afterwards.
		/// </summary>
		public void Cleanup()
		{
			AutoArchiveReportDialogVm.Cleanup();
			ClearRegistries();
			ResetChangeStatus();
		}

		/// <summary>
		/// The subscription and the report panel are released here before the base dispose runs.
		/// </summary>
		public override void Dispose()
		{
			_nvrSubscription.Dispose();
			AutoArchiveReportDialogVm.Dispose();
			base.Dispose();
		}

		public bool MultipleSelected
		{
			get => _multipleSelected;
			set => SetProperty(ref _multipleSelected, value, nameof(MultipleSelected));
		}

		public string Name
		{
			get => _name;
			set => SetProperty(ref _name, value, nameof(Name));
		}

		public string Description
		{
			get => _description;
			set => SetProperty(ref _description, value, nameof(Description));
		}

		public int PreEvent
		{
			get => _preEvent;
			set => SetProperty(ref _preEvent, value, nameof(PreEvent));
		}

		public int PostEvent
		{
			get => _postEvent;
			set => SetProperty(ref _postEvent, value, nameof(PostEvent));
		}

		public ArchiveTaskType ArchiveTaskType
		{
			get => _archiveTaskType;
			set => SetProperty(ref _archiveTaskType, value, nameof(ArchiveTaskType));
		}

		public ExportTaskType ExportTaskType
		{
			get => _exportTaskType;
			set => SetProperty(ref _exportTaskType, value, nameof(ExportTaskType));
		}

		/// <summary>
		/// Every declared value of each enum is offered, with no filtering.
		/// </summary>
		public IEnumerable<ArchiveTaskType> ArchiveTaskTypes => Enum.GetValues<ArchiveTaskType>();
		public IEnumerable<ExportTaskType> ExportTaskTypes => Enum.GetValues<ExportTaskType>();

		public List<Nvr> NvrList
		{
			get => _nvrList;
			set => SetProperty(ref _nvrList, value, nameof(NvrList));
		}

		public Nvr SelectedNvr
		{
			get => _selectedNvr;
			set => SetProperty(ref _selectedNvr, value, nameof(SelectedNvr));
		}
	}
}
