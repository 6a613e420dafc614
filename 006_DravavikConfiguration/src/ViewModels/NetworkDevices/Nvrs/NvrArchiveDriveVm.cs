/*
 * View model for the archive drive section of an NVR configuration page. LoadModel is the entry
 * point: it unloads the previous state and stores the recording storage. For one selected NVR it
 * builds a volume view model per recording volume and subscribes to the storage stream; for
 * several it only decides whether the expander shows. Stream updates for the current NVR are sent
 * to the UI dispatcher and call LoadModel again. The add-drive dialog runs through
 * ShowAddArchiveDrive and AddArchiveDrive, while Save pushes dirty volumes to the NVR service
 * concurrently and returns error texts.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs;

public class NvrArchiveDriveVm : ChangeNotifier
{
	private readonly INvrService _nvrService;
	private RecordingStorage _recordingStorage;
	private readonly DialogVm _dialogVm;
	private IDisposable _disposable;
	/// <summary>
	/// True only while a stream-triggered LoadModel runs on the dispatcher; HandleSingleSelection
	/// checks it so that reload does not replace the subscription delivering the update.
	/// </summary>
	private bool _storageStreamUpdateInProgress;
	/// <summary>
	/// Every NVR passed to the last LoadModel; the first is also kept in _nvrItemVm, whose Id, Nvr
	/// and status drive the service calls and the stream filter.
	/// </summary>
	private NvrItem[] _nvrItemVms;
	private NvrItem _nvrItemVm;
	private readonly IObservable<List<RecordingStorage>> _storageStream;

	#region Expander Dialogs Setup

	private bool _isLoaded;
	public bool IsLoaded
	{
		get => _isLoaded;
		set => SetProperty(ref _isLoaded, value);
	}

	private bool _isMultipleSelected;
	public bool IsMultipleSelected
	{
		get => _isMultipleSelected;
		set => SetProperty(ref _isMultipleSelected, value);
	}

	private bool _showArchiveDriveExpander;
	public bool ShowArchiveDriveExpander
	{
		get => _showArchiveDriveExpander;
		set => SetProperty(ref _showArchiveDriveExpander, value);
	}

	private bool _isExpanded;
	public bool IsExpanded
	{
		get => _isExpanded;
		set
		{
			// Re-queries the add command's can-execute state whenever the expander opens or
			// closes.
			SetProperty(ref _isExpanded, value);
			ShowAddArchiveDriveCommand?.RaiseCanExecuteChanged();
		}
	}

	public NvrAddArchiveDriveDialogVm AddArchiveDriveDialogVm { get; set; }

	private ObservableCollection<NvrVolumeVm> _volumes = new ObservableCollection<NvrVolumeVm>();
	public ObservableCollection<NvrVolumeVm> Volumes
	{
		get => _volumes;
		set => SetProperty(ref _volumes, value);
	}

	private DelegateCommand _showAddArchiveDriveCommand;
	public DelegateCommand ShowAddArchiveDriveCommand
	{
		get => _showAddArchiveDriveCommand;
		set => SetProperty(ref _showAddArchiveDriveCommand, value);
	}

	private void ShowAddArchiveDrive()
	{
		// With several NVRs selected nothing is shown; only single selection builds the add
		// command and the volume list.
		if (IsMultipleSelected)
			return;
		// An enabled cloud volume blocks adding another drive: a close-only alert is shown, with
		// Ok wired to the cancel command so either button just hides the dialog.
		if (Volumes.Any(v => v.VolumeType == VolumeType.Cloud && v.Volume?.StorageExtraData?.IsDriveEnable == true))
		{
			_dialogVm.Width = 400;
			_dialogVm.Height = 250;
			_dialogVm.Content = new AlertVm
			{
				IsCancelVisible = false,
				Content = "A cloud archive drive is already configured and it is not possible to add additional archive drives at this time", OkContent = "Close",
			};
			_dialogVm.OkCommand = _dialogVm.CancelCommand;
			_dialogVm.Header = _localeService.GetLocaleString("archive_drive");
		}
		else
		{
			_dialogVm.Width = 600;
			_dialogVm.Height = 500;
			_dialogVm.Content = AddArchiveDriveDialogVm;
			_dialogVm.Header = _localeService.GetLocaleString("add_archive_drive");
			// Reloaded on every open so the dialog reflects the current NVR and its existing
			// volumes, which are null if no storage was loaded.
			AddArchiveDriveDialogVm.LoadModel(_nvrItemVm.Nvr, _recordingStorage?.Volumes);
		}

		ShowDialog(_dialogVm);
	}

	private DelegateCommand _addArchiveDriveCommand;

	public DelegateCommand AddArchiveDriveCommand =>
		_addArchiveDriveCommand ??= new DelegateCommand(AddArchiveDrive);

	/// <summary>
	/// A null service result counts as success and closes the dialog; a non-null result is an error
	/// whose Message is shown, with the success message hidden. Exceptions take the same error path
	/// after the spinner is hidden, since async void cannot pass them to a caller.
	/// </summary>
	private async void AddArchiveDrive()
	{
		try
		{
			if (AddArchiveDriveDialogVm.SelectedDriveType == ArchiveDriveType.Cloud)
			{
				AddArchiveDriveDialogVm.ShowProgressSpinner();
				var model = AddArchiveDriveDialogVm.GetModelCloud();
				var res = await _nvrService.AddCloudArchiveDrive(model, _nvrItemVm.Id);
				AddArchiveDriveDialogVm.HideProgressSpinner();
				if (res == null)
				{
					HideDialog(_dialogVm);
					return;
				}

				AddArchiveDriveDialogVm.ShowTestConnectionErrorMsg = true;
				AddArchiveDriveDialogVm.ShowTestConnectionSuccessMsg = false;
				AddArchiveDriveDialogVm.ErrorMessage = res.Message;
			}
			else
			{
				AddArchiveDriveDialogVm.ShowProgressSpinner();
				var model = AddArchiveDriveDialogVm.GetModel();
				var res = await _nvrService.AddArchiveDrive(model, _nvrItemVm.Id);
				AddArchiveDriveDialogVm.HideProgressSpinner();
				if (res == null)
				{
					HideDialog(_dialogVm);
					return;
				}

				AddArchiveDriveDialogVm.ShowTestConnectionErrorMsg = true;
				AddArchiveDriveDialogVm.ShowTestConnectionSuccessMsg = false;
				AddArchiveDriveDialogVm.ErrorMessage = res.Message;
			}
		}
		catch (Exception ex)
		{
			AddArchiveDriveDialogVm.HideProgressSpinner();
			AddArchiveDriveDialogVm.ShowTestConnectionErrorMsg = true;
			AddArchiveDriveDialogVm.ShowTestConnectionSuccessMsg = false;
			AddArchiveDriveDialogVm.ErrorMessage = ex.Message;
		}
	}

	/// <summary>
	/// Starts one task per dirty volume and awaits them all; each yields null on success or an
	/// error text, preferring the locale string keyed by the result Code and falling back to
	/// Message, and nulls are dropped. Example: three dirty volumes with one failure give a
	/// one-element list. Multi-selection saves nothing and returns an empty list.
	/// </summary>
	internal async Task<List<string>> Save()
	{
		if (IsMultipleSelected)
			return [];

		return (await Task.WhenAll(Volumes.Where(v => v.IsDirty)
				.Select(async t =>
				{
					// Network drives, cloud or not, are always sent as updates with IsDriveEnable
					// taken from Allocated, so unallocating one disables it instead of deleting
					// it.
					if (t.IsNetworkDrive)
					{
						if (t.IsCloud)
						{
							var paylod = new AddCloudArchiveDrivePayload
							{
								Root = t.Root,
								DriveType = t.Volume.Type,
								Size = t.Volume.AllocatedSize,
								StorageType = t.Volume.StorageType,
								StorageExtradata = new CloudStorageExtraData
								{
									Credentials = t.Volume.StorageExtraData.Credentials,
									IsDriveEnable = t.Allocated,
									Priority = t.Volume.StorageExtraData.Priority,
									CloudType = t.Volume.StorageExtraData.CloudType,
									RetentionDays = t.BucketRetentionDays,
									CloudConnectionData = null,
								},
							};
							var res = await _nvrService.UpdateCloudArchiveDrive(paylod, _nvrItemVm.Id, t.VolumeId.GetValueOrDefault());
							return res != null ? _localeService.GetLocaleString(res.Code.ToString()) ?? res.Message : null;
						}
						else
						{
							var paylod = new UpdateNetworkDriveModel
							{
								DriveType = t.Volume.Type,
								Root = t.Root,
								Size = t.AllocatedSize,
								StorageType = t.Volume.StorageType,
								StorageExtradata = new NetworkDriveStorageExtraData
								{
									IsDriveEnable = t.Allocated,
									Credentials = null,
								},
							};
							var res = await _nvrService.UpdateNetworkArchiveDrive(paylod, _nvrItemVm.Id, t.VolumeId.GetValueOrDefault());
							return res != null ? _localeService.GetLocaleString(res.Code.ToString()) ?? res.Message : null;
						}
					}

					// A local drive that is no longer allocated is deleted; the delete result is
					// not inspected, so it never adds a message.
					if (!t.Allocated)
					{
						await _nvrService.NvrRecordingStorageDelete(_nvrItemVm.Id, t.VolumeId.GetValueOrDefault());
						return null;
					}

					var payload = new AddArchiveDrivePayload
					{
						DriveType = t.Volume.Type,
						Root = t.Root,
						Size = t.AllocatedSize,
						StorageType = t.Volume.StorageType,
						StorageExtradata = new Dravavik.Common.Models.Configuration.ChangeCredentialReqModel
						{
							Credentials = null,
						},
					};
					// A null VolumeId means the volume does not exist on the NVR yet, so it is
					// added; otherwise it is updated by its id.
					if (t.VolumeId == null)
					{
						var res = await _nvrService.AddArchiveDrive(payload, _nvrItemVm.Id);
						return res != null ? _localeService.GetLocaleString(res.Code.ToString()) ?? res.Message : null;
					}

					var res2 = await _nvrService.UpdateArchiveDrive(payload, _nvrItemVm.Id, t.VolumeId.GetValueOrDefault());
					return res2 != null ? _localeService.GetLocaleString(res2.Code.ToString()) ?? res2.Message : null;
				})))
			.Where(k => k != null)
			.ToList();
	}

	#endregion

	public NvrArchiveDriveVm(INvrService nvrService, IObservable<List<RecordingStorage>> storageStream)
	{
		_nvrService = nvrService;
		// The dialog's cancel command and the outer dialog's cancel share one action that hides
		// _dialogVm; confirming in the dialog runs AddArchiveDriveCommand.
		AddArchiveDriveDialogVm = new NvrAddArchiveDriveDialogVm(_nvrService, AddArchiveDriveCommand)
		{
			CancelCommand = new DelegateCommand(() => { HideDialog(_dialogVm); }),
		};
		_dialogVm = new DialogVm
		{
			Margin = new Thickness(0, 150, 0, 0),
			ShowHeader = true,
			CancelCommand = AddArchiveDriveDialogVm.CancelCommand,
			ShowActionButtons = false,
		};

		// IsEnabled follows the mapped-drive license flag, re-read on every value of the
		// authorization stream; the pushed value itself is ignored.
		GetAuthZStream().Subscribe(ValidateAuthZ);
		_storageStream = storageStream;
	}

	private void ValidateAuthZ(bool state)
	{
		IsEnabled = _authZService.LicAllowMappedDrive;
	}

	/// <summary>
	/// Unlike Dispose, this keeps _dialogVm and the other selected items alive, disposing only the
	/// stream subscription and the current NVR item.
	/// </summary>
	public void Cleanup()
	{
		_disposable?.Dispose();
		if (_nvrItemVm != null)
		{
			_nvrItemVm.PropertyChanged -= NvrItem_PropertyChanged;
			_nvrItemVm.Dispose();
		}

		ClearRegistries();
		ResetChangeStatus();
		OnLogout();
	}

	public override void Dispose()
	{
		_disposable?.Dispose();
		_dialogVm.Dispose();
		if (_nvrItemVm != null)
		{
			_nvrItemVm.PropertyChanged -= NvrItem_PropertyChanged;
			_nvrItemVm.Dispose();
		}

		if (_nvrItemVms?.Any() == true)
		{
			foreach (var nvrItemVm in _nvrItemVms)
				nvrItemVm.Dispose();
		}

		base.Dispose();
	}

	private void Activate()
	{
		// Any earlier subscription is disposed first so at most one stream subscription is active.
		_disposable?.Dispose();
		_disposable = _storageStream
			.Subscribe(n =>
			{
				foreach (var vol in n)
				{
					// Only storage whose SourceId equals the current NVR's Id triggers a reload;
					// each reload is queued on the UI dispatcher, and nothing happens when no
					// Application is running.
					if (vol.SourceId == _nvrItemVm.Id)
					{
						Application.Current?.Dispatcher?.InvokeAsync(() =>
						{
							_storageStreamUpdateInProgress = true;
							LoadModel(vol, _nvrItemVms);
							_storageStreamUpdateInProgress = false;
						});
					}
				}
			});
	}

	public void LoadModel(RecordingStorage recordingStorage, params NvrItem[] nvrItemVms)
	{
		// Unload detaches the handler from the previous item and disposes the old volume view
		// models, so repeated loads neither stack handlers nor keep stale volumes.
		Unload();

		_recordingStorage = recordingStorage;

		// Empty or null selection drops the subscription and item array but leaves IsLoaded false
		// and _nvrItemVm pointing at the previous item.
		if (nvrItemVms == null || !nvrItemVms.Any())
		{
			_disposable?.Dispose();
			_disposable = null;
			_nvrItemVms = null;
			IsMultipleSelected = false;
			return;
		}

		IsLoaded = true;
		IsMultipleSelected = nvrItemVms.Length > 1;

		if (IsMultipleSelected)
		{
			// The first NVR becomes current so status changes still reach the handler; no volumes
			// or add command are built for multi-selection.
			_nvrItemVm = nvrItemVms[0];
			_nvrItemVms = nvrItemVms;
			HandleMultiSelection();
		}
		else
		{
			_nvrItemVms = nvrItemVms;
			_nvrItemVm = nvrItemVms[0];
			HandleSingleSelection(_nvrItemVm);
		}
	}

	public void Unload()
	{
		IsLoaded = false;
		if (_nvrItemVm != null)
			_nvrItemVm.PropertyChanged -= NvrItem_PropertyChanged;
		foreach (var nvrVolumeVm in Volumes)
		{
			nvrVolumeVm.Dispose();
		}

		Volumes.Clear();
		ClearRegistries();
		Reset();
	}

	public void Reset()
	{
		SetDirty(false);
	}

	private void HandleMultiSelection()
	{
		_nvrItemVm.PropertyChanged += NvrItem_PropertyChanged;
		// The expander is hidden if any selected NVR is a redundancy slave.
		ShowArchiveDriveExpander = !_nvrItemVms.Any(k => k.Nvr.RedundantType == RedundantType.Slave);
	}

	private void HandleSingleSelection(NvrItem nvrItemVm)
	{
		// The command can run only while IsNvrOnline returns true; NvrItem_PropertyChanged
		// re-queries it when NvrStatus changes.
		ShowAddArchiveDriveCommand = new DelegateCommand(ShowAddArchiveDrive, nvrItemVm.IsNvrOnline);
		ShowArchiveDriveExpander = nvrItemVm.Nvr.RedundantType != RedundantType.Slave;
		nvrItemVm.PropertyChanged += NvrItem_PropertyChanged;
		if (_recordingStorage?.Volumes != null)
		{
			// Only volumes of Recording storage type get view models, each registered before being
			// added to Volumes.
			var vms = _recordingStorage.Volumes
				.Where(d => d.StorageType == StorageType.Recording)
				.Select((Volume v) =>
				{
					var nvrVolumeVm = new NvrVolumeVm(_nvrService);
					nvrVolumeVm.LoadModel(v, _nvrItemVm.Nvr);
					RegisterObject(nvrVolumeVm);
					return nvrVolumeVm;
				}).ToList();


			Volumes.AddRange(vms);
		}

		// Stream-triggered reloads skip Activate so the subscription delivering the update is not
		// disposed mid-notification.
		if (!_storageStreamUpdateInProgress)
		{
			Activate();
		}
	}

	private void NvrItem_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// nameof yields the plain name "NvrStatus", matching the property name raised by the NVR
		// item.
		if (e.PropertyName == nameof(_nvrItemVm.NvrStatus))
		{
			ShowAddArchiveDriveCommand?.RaiseCanExecuteChanged();
		}
	}
}
