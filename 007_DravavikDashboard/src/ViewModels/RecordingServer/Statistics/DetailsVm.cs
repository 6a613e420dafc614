/*
 * Coordinates the statistics detail view for one recording server. Load fetches grid info and
 * sampling data concurrently, builds the widget set from them and loads each widget. It then
 * subscribes to device model-change events so that the CPU and RAM widgets refresh. Unload cleans
 * up the widgets and drops the server reference, while Dispose disposes the widgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

public class DetailsVm : BaseVm
{
	private List<WidgetVm> _widgetVms;

	private readonly IDashboardService _dashboardService;

	private readonly IResourceService _resourceService;

	private readonly IFileService _fileService;

	private readonly INotificationService _notificationService;

	private readonly IDashboardNotificationService _dashboardNotificationService;

	private IDisposable _disposable;

	private string _detailsheader;

	private string _reportGeneratedTime;

	private StatisticsItemVm _contentVm;

	public List<WidgetVm> WidgetVms
	{
		get
		{
			return _widgetVms;
		}
		set
		{
			SetProperty(ref _widgetVms, value, "WidgetVms");
		}
	}

	public string DetailsHeader
	{
		get
		{
			return _detailsheader;
		}
		set
		{
			SetProperty(ref _detailsheader, value, "DetailsHeader");
		}
	}

	public string ReportGeneratedTime
	{
		get
		{
			return _reportGeneratedTime;
		}
		set
		{
			SetProperty(ref _reportGeneratedTime, value, "ReportGeneratedTime");
		}
	}

	public AssignedDevices NvrAndCameraVm { get; set; }

	public DetailsVm(IResourceService resourceService, IDashboardService dashboardService, IFileService fileService, INotificationService notificationService, IDashboardNotificationService dashboardNotificationService)
	{
		_fileService = fileService;
		_notificationService = notificationService;
		_dashboardNotificationService = dashboardNotificationService;
		_resourceService = resourceService;
		_dashboardService = dashboardService;
		Header = "StatisticsVm";
		_fileService = fileService;
	}

	public ICommand NavigateBackCommand { get; set; }

	/// <summary>
	/// Being async void, this method does not hand exceptions from the awaited service calls back
	/// to its caller. Both requests start before either is awaited, so they run concurrently.
	/// </summary>
	public async void Load(StatisticsItemVm contentVm)
	{
		_contentVm = contentVm;
		Task<CameraGrid> gridTask = _dashboardService.GetNVRInfo(contentVm.NvrId);
		Task<List<DashboardSampling>> samplingTask = _dashboardService.GetDashboardSampling(1, contentVm.NvrId.ToString(), 10000);
		await Task.WhenAll(gridTask, samplingTask);
		// The tasks are already complete after WhenAll, so these awaits only unwrap their results.
		CameraGrid grid = await gridTask;
		List<DashboardSampling> samplings = await samplingTask;
		DetailsHeader = contentVm.NVR;
		// LastUptime is parsed with Convert.ToDateTime; an empty value leaves the text after "Last
		// Time up" blank.
		ReportGeneratedTime = "Generated on " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + " | Last Time up " + (string.IsNullOrEmpty(contentVm.LastUptime) ? "" : Convert.ToDateTime(contentVm.LastUptime).ToString("yyyy-MM-dd HH:mm"));
		NvrAndCameraVm = new AssignedDevices(_resourceService, contentVm, _fileService);
		// The grid goes to the bandwidth and drive widgets and the samplings go to the RAM and CPU
		// widgets, which is why both fetches must finish first.
		WidgetVms = new List<WidgetVm>
		{
			NvrAndCameraVm,
			new StorageDistribution(_resourceService, contentVm, _fileService, _dashboardService),
			new RecordingBandwidth(_dashboardService, contentVm, _fileService, grid),
			new StandardDrive(_dashboardService, contentVm, _fileService, _resourceService, grid),
			new NvrRam(_dashboardService, _notificationService, contentVm, _fileService, samplings),
			new NvrCpu(_dashboardService, contentVm, _fileService, samplings),
			new NvrLatency(_dashboardService, contentVm, _fileService),
			new HddStatus(_dashboardNotificationService, contentVm, _fileService)
		};
		WidgetVms.ForEach(delegate(WidgetVm v)
		{
			v.Load();
		});
		// Throttle waits until 2 seconds pass with no further device model-change event, so a
		// burst of changes triggers one LoadSampling call.
		_disposable = _notificationService.Subscribe(EventType.ModelChanged, true).Where((SystemEvent i) => i.SourceType == SourceType.Device)
			.Throttle(TimeSpan.FromMilliseconds(2000.0))
			.Subscribe(delegate
			{
				LoadSampling();
			});
	}

	/// <summary>
	/// Cleans up the widgets before releasing the event subscription; the widget list itself is
	/// kept.
	/// </summary>
	public void Unload()
	{
		DoCleanup();
		_contentVm = null;
		_disposable?.Dispose();
		_disposable = null;
	}

	/// <summary>
	/// Reads NvrId through _contentVm, which Unload sets to null, so a throttled call arriving
	/// after Unload does nothing. A failed fetch ends the refresh without any update.
	/// </summary>
	private async void LoadSampling()
	{
		Guid? nvrId = _contentVm?.NvrId;
		if (nvrId.HasValue)
		{
			List<DashboardSampling> result;
			try
			{
				result = await _dashboardService.GetDashboardSampling(1, nvrId.ToString(), 10000);
			}
			catch (Exception)
			{
				return;
			}
			// Results are applied on the UI dispatcher, and only NvrCpu and NvrRam widgets receive
			// the new samples.
			Application.Current?.Dispatcher?.InvokeAsync(delegate
			{
				WidgetVms.ForEach(delegate(WidgetVm v)
				{
					NvrCpu nvrCpu = v as NvrCpu;
					if (nvrCpu != null)
					{
						nvrCpu.LoadData(result);
					}
					else
					{
						NvrRam nvrRam = v as NvrRam;
						if (nvrRam != null)
						{
							nvrRam.LoadData(result);
						}
					}
				});
			});
		}
	}

	private void DoCleanup()
	{
		WidgetVms?.ForEach(delegate(WidgetVm v)
		{
			v.CleanUp();
		});
	}

	/// <summary>
	/// Calls Dispose on each widget, whereas Unload calls CleanUp.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		_disposable?.Dispose();
		_disposable = null;
		WidgetVms?.ForEach(delegate(WidgetVm v)
		{
			v.Dispose();
		});
	}
}
