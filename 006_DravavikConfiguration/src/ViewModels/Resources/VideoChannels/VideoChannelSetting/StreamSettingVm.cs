/*
 * Drives a video channel's stream settings page. It loads the channel's streaming protocol and
 * streams from IVideoChannelService, wraps each stream in a StreamItemVm, and tracks edits against
 * a snapshot taken at load so that Save sends only what changed. Each StreamItemVm builds a
 * StreamOptionVm for its selected encoding and rebuilds it whenever the encoding changes, then
 * reports back through SelectedEncodingCommand. When an item picks H265, the page can open an
 * alert: OK switches the protocol to UDP, and Cancel restores the previous encoding. Adding a
 * stream goes through a config dialog that InitSetting creates, and deleting goes through a Yes/No
 * prompt.
 */
using System.Collections.Concurrent;
using Prism.Commands;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
	public class StreamSettingVm : SettingBaseVm
	{
		/// <summary>
		/// Created anew on each InitSetting and cancelled in Dispose.
		/// </summary>
		CancellationTokenSource _cts;

		private readonly IVideoChannelService _videoChannelService;
		/// <summary>
		/// True while streams are being loaded or added, so the H265 alert stays closed when
		/// SelectedEncoding is set by the code during those steps.
		/// </summary>
		private bool _operationInProgress;
		private readonly IConfigService _configService;
		private readonly IConfigNotificationService _configNotificationService;
		#region Data
		private DialogVm _dialogVm;
		/// <summary>
		/// Streams as last read from the service for this channel; each LoadServerSetting reads
		/// them again.
		/// </summary>
		private List<VideoStream> _appliedStreams;
		private readonly IDisposable _subscription;
		/// <summary>
		/// Shared by the delete prompt and the H265 alert: each flow stores the item here just
		/// before showing its dialog, and that dialog's commands act on whatever it holds.
		/// </summary>
		private StreamItemVm _selectedStreamItem;

		private ObservableCollection<StreamItemVm> _streamSettingModelList = new();

		public ObservableCollection<StreamItemVm> StreamSettingModelList
		{
			get => _streamSettingModelList;
			set => SetProperty(ref _streamSettingModelList, value);
		}

		public StreamConfigDialogVm StreamConfigDialogVm { get; set; }
		public List<StreamingProtocol> StreamingProtocolList { get; set; }

		private StreamingProtocol _communicationProtocol;

		public StreamingProtocol CommunicationProtocol
		{
			get => _communicationProtocol;
			set => SetProperty(ref _communicationProtocol, value);
		}

		private DelegateCommand addStreamCommand;
		public DelegateCommand AddStreamCommand => addStreamCommand ??= new DelegateCommand(ExecuteAddStreamCommand);

		private DelegateCommand dialogCancelCommand;
		public DelegateCommand DialogCancelCommand => dialogCancelCommand ??= new DelegateCommand(ExecuteCancelCommand);

		/// <summary>
		/// Closes the add-stream dialog and disposes its content, discarding whatever was chosen in
		/// it.
		/// </summary>
		private void ExecuteCancelCommand()
		{
			HideDialog(_dialogVm);
			StreamConfigDialogVm.Dispose();
		}


		private DelegateCommand<StreamItemVm> deleteStreamCommand;

		public DelegateCommand<StreamItemVm> DeleteStreamCommand =>
			deleteStreamCommand ??= new DelegateCommand<StreamItemVm>(ExecuteDeleteStreamCommand,
																	  CanExecuteDeleteStreamCommand);


		private bool CanExecuteDeleteStreamCommand(StreamItemVm stream)
		{
			// Deletion is allowed only while more than two streams remain, so a channel never
			// drops below two through this page.
			return _streamSettingModelList?.Count > 2;
		}

		private DelegateCommand<StreamItemVm> selectedEncodingCommand;

		public DelegateCommand<StreamItemVm> SelectedEncodingCommand =>
			selectedEncodingCommand ??= new DelegateCommand<StreamItemVm>(ExecuteSelectedEncodingCommand);


		private DelegateCommand addStreamConfigCommand;

		public DelegateCommand OpenStreamConfigCommand =>
			addStreamConfigCommand ??= new DelegateCommand(ExecuteOpenStreamConfigCommand);


		private readonly DialogVm _alertDialogVm;

		private DelegateCommand alertCancelCommand;

		public DelegateCommand AlertCancelCommand =>
			alertCancelCommand ??= new DelegateCommand(ExecuteAlertCancelCommand);

		private DelegateCommand alertOkCommand;
		public DelegateCommand AlertOkCommand => alertOkCommand ??= new DelegateCommand(ExecuteAlertOkCommand);
		private readonly DialogVm _confirmDeleteStreamDialogVm;

		private ICommand confirmStreamDelActionCommand;

		public ICommand ConfirmStreamDelActionCommand =>
			confirmStreamDelActionCommand ??= new DelegateCommand<string>(ExecuteConfirmDelStreamActionCommand);
		#endregion

		public StreamSettingVm(IVideoChannelService videoChannelService, IConfigService configService,
			IConfigNotificationService configNotificationService)
		{
			Header = "Streams";
			IconKey = Helper.ConfigIconKeys.Streams;
			ShowFooter = true;
			_videoChannelService = videoChannelService;
			_configService = configService;
			_configNotificationService = configNotificationService;
			StreamingProtocolList = [StreamingProtocol.TCP, StreamingProtocol.UDP];
			// The alerts' own buttons run the dialog's commands; the delete prompt's Yes confirms with "True"
			// and its No passes "False".
			_alertDialogVm = new DialogVm
			{
				Margin = new Thickness(0, 200, 0, 0), Width = 400, Height = 250, ShowHeader = true, Header = "H265", ShowActionButtons = false,
				Content = new AlertVm { Content = _localeService?.GetLocaleString("h265_udp_alert_msg") },
				OkCommand = AlertOkCommand,
				CancelCommand = AlertCancelCommand
			};
			// Both dialogs read their message through _localeService with null propagation, so
			// without a locale service their Content stays null.
			_confirmDeleteStreamDialogVm = new DialogVm
			{
				Margin = new Thickness(0, 200, 0, 0), Width = 400, Height = 250, ShowHeader = true, Header = "Delete", ShowActionButtons = false,
				Content = new AlertVm { Content = _localeService?.GetLocaleString("delete_stream_confirm_msg"), OkContent = "Yes", CancelContent = "No" },
				OkCommand = new DelegateCommand(() => ConfirmStreamDelActionCommand.Execute(bool.TrueString)),
				CancelCommand = ConfirmStreamDelActionCommand
			};
		}
		#region Init
		/// <summary>
		/// Reads the protocol and streams for the current resource and replaces the list, with
		/// _operationInProgress set for the whole load. Cancellation exceptions are swallowed.
		/// </summary>
		private async Task LoadServerSetting()
		{
			try
			{
				_operationInProgress = true;
				if (_resourceModel != null)
				{
					var rmId = _resourceModel.Id;

					// A null protocol response falls back to TCP. ConfigureAwait(true) resumes on
					// the captured UI context, which the ObservableCollection updates below need.
					CommunicationProtocol = (await _videoChannelService.GetStreamingProtocol(rmId).ConfigureAwait(true))?.CommunicationProtocol.MapToStreamingProtocol() ?? StreamingProtocol.TCP;
					_appliedStreams = _videoChannelService.GetVideoStreams(rmId);

					// A null or empty stream list leaves the previous items in place, but
					// RegisterProp still runs so the protocol baseline is refreshed.
					if (_appliedStreams?.Any() == true)
					{
						var items = await GetStreamItems(_appliedStreams).ConfigureAwait(true);
						StreamSettingModelList.Clear();
						StreamSettingModelList.AddRange(items);
						// Re-evaluates the more-than-two delete rule against the new count.
						DeleteStreamCommand?.RaiseCanExecuteChanged();
					}

					// Snapshots the loaded values as the clean baseline for change tracking.
					RegisterProp();
				}
				_operationInProgress = false;
			}
			catch (TaskCanceledException) { }
			catch (OperationCanceledException) { }
		}

		#endregion

		/// <summary>
		/// Only opens the Yes/No prompt; the deletion itself happens in
		/// ExecuteConfirmDelStreamActionCommand after Yes. Items without a StreamOptionVm are
		/// ignored.
		/// </summary>
		private void ExecuteDeleteStreamCommand(StreamItemVm stream)
		{
			if (stream?.StreamOptionVm != null)
			{
				_selectedStreamItem = stream;
				ShowDialog(_confirmDeleteStreamDialogVm);
			}
		}

		/// <summary>
		/// As async void, every exception is swallowed, and the finally block hides the spinner on
		/// every path. A null resource model returns right after the base call, so the dialogs are
		/// not built.
		/// </summary>
		public override async void InitSetting(ResourceModel resourceModel, object metaInfo)
		{
			try
			{
				base.InitSetting(resourceModel, metaInfo);

				if(resourceModel == null) return;

				AvStrategyVisitor.AcceptHost(this, resourceModel);

				ShowProgressSpinner();
				_cts = new CancellationTokenSource();

				// The dialog's Save is bound to AddStreamCommand, so saving there creates the
				// stream on the server.
				StreamConfigDialogVm = new(_videoChannelService, _resourceModel)
				{
					CancelCommand = DialogCancelCommand,
					SaveCommand = AddStreamCommand
				};

				// Host for the config dialog: ExecuteOpenStreamConfigCommand shows it, and
				// ExecuteAddStreamCommand or DialogCancelCommand hides it.
				_dialogVm = new DialogVm
				{
					Margin = new Thickness(0, 50, 0, 0),
					Width = 900,
					Height = 650,
					ShowHeader = true,
					Header = "new_stream_title",
					Content = StreamConfigDialogVm,
					CancelCommand = DialogCancelCommand,
					OkCaptionKey = "save"
				};

				if (_cts.IsCancellationRequested) { return; }

				await LoadServerSetting();

				// When a resource list comes with the call, the apply-to dialog is set up with
				// Reload as the callback it is given.
				if (metaInfo is List<ResourceModel> resourceList)
				{
					ConfigureApplyToDialog(_configService, _configNotificationService, resourceModel, resourceList, Reload);

					_applyAllSettingVm.LoadResources(resourceList, false, true);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				HideProgressSpinner();
			}
		}
		//Reload
		void Reload()
		{
			// LoadServerSetting updates bound collections, so the reload is queued on the UI
			// dispatcher; with no current Application nothing runs.
			Application.Current?.Dispatcher?.InvokeAsync(async () =>
			{
				await LoadServerSetting();
			});
		}

		/// <summary>
		/// Cancel on the H265 alert puts the stored item's encoding back to its previous value.
		/// That assignment runs the setter again, which rebuilds the option view model.
		/// </summary>
		private void ExecuteAlertCancelCommand()
		{
			if(_selectedStreamItem != null)
				_selectedStreamItem.ResetEncodingSelection();

			HideDialog(_alertDialogVm);
		}

		/// <summary>
		/// OK switches the protocol to UDP. The protocol then differs from its snapshot, and Save
		/// will also write UDP to the network streaming setting.
		/// </summary>
		private void ExecuteAlertOkCommand()
		{
			CommunicationProtocol = StreamingProtocol.UDP;
			HideDialog(_alertDialogVm);
		}

		/// <summary>
		/// Yes passes bool.TrueString, compared ignoring case; any other value only closes the
		/// prompt. The item leaves the list only after the server reports success.
		/// </summary>
		private async void ExecuteConfirmDelStreamActionCommand(string s)
		{
			try
			{
				if (bool.TrueString.EqualsIgnoreCase(s))
				{
					if (_selectedStreamItem?.StreamOptionVm != null)
					{
						ShowProgressSpinner();
						try
						{
							var result = await _videoChannelService.DeleteVideoStreamById(_selectedStreamItem.StreamId);
							if (result)
							{
								// Checked by StreamId before the stored instance is removed.
								if (StreamSettingModelList?.Any(v => v.StreamId == _selectedStreamItem.StreamId) == true)
								{
									StreamSettingModelList.Remove(_selectedStreamItem);
									DeleteStreamCommand?.RaiseCanExecuteChanged();
								}
								// Called with true on the dropped item, the same way ApplyEncoding
								// handles a replaced option view model.
								RegisterObject(_selectedStreamItem, true);
							}
						}
						finally
						{
							HideProgressSpinner();
						}
					}
				}

				HideDialog(_confirmDeleteStreamDialogVm);
			}
			catch (Exception)
			{
			}
		}
		#region Methods
		/// <summary>
		/// Runs from each item's encoding setter. The item is stored first so Cancel on the alert
		/// can revert it. The match on "H265" is exact and case-sensitive.
		/// </summary>
		private void ExecuteSelectedEncodingCommand(StreamItemVm streamItem)
		{
			_selectedStreamItem = streamItem;
			if(streamItem.SelectedEncoding == "H265" && !_operationInProgress)
			{
				ShowDialog(_alertDialogVm);
			}
		}

		/// <summary>
		/// The protocol is captured in a local, so the registered check compares against the value
		/// at this call. For example, if TCP was loaded and UDP is then chosen, the page is dirty
		/// until the next snapshot.
		/// </summary>
		private void RegisterProp()
		{
			var selectedProtocol = CommunicationProtocol;
			RegisterProp(nameof(CommunicationProtocol), () => CommunicationProtocol != selectedProtocol);

			foreach (var item in StreamSettingModelList)
			{
				RegisterObject(item, false);
			}
		}

		/// <summary>
		/// Builds the items concurrently but keeps their order. index++ runs synchronously in each
		/// lambda before its first await, and ToList starts the lambdas in sequence, so indexes
		/// follow the input; Task.WhenAll keeps that order. Streams whose options fail to load
		/// become null and are dropped, so if the second of three streams fails, the items are
		/// numbered 1 and 3.
		/// </summary>
		private async Task<List<StreamItemVm>> GetStreamItems(IEnumerable<VideoStream> videoStreams)
		{
			int index = 1;
			return (await Task.WhenAll(videoStreams.Select(async v =>
			{
				var item = new StreamItemVm(_videoChannelService)
				{
					Index = index++,
					DeleteStreamCommand = DeleteStreamCommand,
					OpenStreamConfigCommand = OpenStreamConfigCommand,
					SelectedEncodingCommand = SelectedEncodingCommand
				};

				return await item.LoadModel(v) ? item : null;
			}).ToList())).Where(s => s != null).ToList();
		}

		/// <summary>
		/// Returns false when a stream, protocol or network update fails; a failure also
		/// skips ResetChangeStatus and the audit entry, so the page stays dirty.
		/// </summary>
		public override async Task<bool> Save(bool suppressSpinner)
		{
			// The spinner is cleared before the results are checked, so it is hidden on both
			// return paths.
			ShowGlobalSpinner = !suppressSpinner;

			Guid rmId = _resourceModel.Id;

			// Only dirty items are saved, in parallel. With none dirty the array is empty, and
			// TrueForAll over an empty list is true.
			var result = await Task.WhenAll(StreamSettingModelList!.Where(v => v.IsDirty)
			   .Select(v => v.Save()).ToList());

			var protocolUpdateModel = new StreamComProtocol { CommunicationProtocol = CommunicationProtocol.MapToApiStreamingProtocol() };
			// The protocol is sent on every save, whether or not it changed.
			var protocolUpdateResult = await _videoChannelService
												.UpdateStreamingProtocol(protocolUpdateModel, rmId);

			var networkProtUpdateResult = false;
			// Only UDP touches the global network streaming setting: it is read, its Live value is
			// replaced and it is written back. With TCP, the check below does not need the network
			// result.
			if (CommunicationProtocol == StreamingProtocol.UDP)
			{
				var networkSetting = await _videoChannelService.GetNetworkStreamingProtocol();
				networkSetting.Streaming.Live = CommunicationProtocol.MapToApiStreamingProtocol();
				networkProtUpdateResult = await _videoChannelService.UpdateNetworkStreamingProtocol(networkSetting);
			}

			ShowGlobalSpinner = false;

			if ((result.ToList().TrueForAll(v => v)) && protocolUpdateResult &&
				(CommunicationProtocol != StreamingProtocol.UDP ||
				networkProtUpdateResult))
			{
				ResetChangeStatus();

				await _auditLogger.Log("ConfigVideoChannel", "Modification", "Update", $"{"Stream settings"} changed for {_resourceModel?.Name}");

				return true;
			}

			return false;
		}

		/// <summary>
		/// The dialog is shown before its content loads, so loading happens while it is visible.
		/// Errors are swallowed.
		/// </summary>
		private async void ExecuteOpenStreamConfigCommand()
		{
			try
			{
				if (_resourceModel != null)
				{
					ShowDialog(_dialogVm);
					await StreamConfigDialogVm.Load();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds the add request from the first selected config row, or returns null when none is
		/// selected. Resolution is split on upper-case X, so "1920X1080" gives ResolutionX 1920 and
		/// ResolutionY 1080. The new option is sent with Enabled false.
		/// </summary>
		private OptionSettingsUpdateModel GetSettingUpdateModel()
		{
			var selectedItem = StreamConfigDialogVm.StreamConfigVmList?.FirstOrDefault(v => v.IsSelected);
			if (selectedItem != null)
			{
				var resolution = selectedItem.StreamResolution.Split("X", StringSplitOptions.RemoveEmptyEntries);

				return new OptionSettingsUpdateModel()
				{
					OptionId = selectedItem.OptionId,
					OptionSettings = new OptionSettings()
					{
						BitRateLimit = selectedItem.BitRate,
						Enabled = false,
						ConstantBitRate = selectedItem.IsConstantBitRate,
						Encoding = selectedItem.Encoding,
						FPS = (int)selectedItem.SelectedFrameRate,
						GopSize = selectedItem.GopSize,
						EncodingProfile = selectedItem.EncodingProfile,
						Quality = selectedItem.Quality,
						ResolutionX = int.Parse(resolution[0]),
						ResolutionY = int.Parse(resolution[1])
					}
				};
			}

			return null;
		}

		/// <summary>
		/// Single-stream form of GetStreamItems with no Index set; the caller assigns it.
		/// </summary>
		private async Task<StreamItemVm> GetStreamItemVm(VideoStream videoStream)
		{
			var streamingInfo = new StreamItemVm(_videoChannelService)
			{
				DeleteStreamCommand = DeleteStreamCommand,
				OpenStreamConfigCommand = OpenStreamConfigCommand,
				SelectedEncodingCommand = SelectedEncodingCommand
			};

			return await streamingInfo.LoadModel(videoStream) ? streamingInfo : null;
		}

		/// <summary>
		/// Runs as the config dialog's Save. The flag keeps the H265 alert closed while the new
		/// item's encoding is set inside LoadModel.
		/// </summary>
		private async void ExecuteAddStreamCommand()
		{
			try
			{
				_operationInProgress = true;
				StreamConfigDialogVm.ShowProgressSpinner();

				var settingModel = GetSettingUpdateModel();
				// With nothing selected, the dialog content is disposed and the dialog is closed
				// without a server call.
				if (settingModel != null)
				{
					var result = await _videoChannelService.UpdateAndGetVideoStream(settingModel, _resourceModel.Id);
					if (result != null)
					{
						var streamItem = await GetStreamItemVm(result).ConfigureAwait(true);
						if (streamItem != null)
						{
							//Attn: StreamItem index starts from 1;
							streamItem.Index = StreamSettingModelList.Count + 1;
							// With three items, the new one gets Index 4 and is appended last.
							StreamSettingModelList.Add(streamItem);
							RegisterObject(streamItem);
						    DeleteStreamCommand?.RaiseCanExecuteChanged();
						}
					}
					// Reached whether or not the server returned a stream, so a null result closes
					// the dialog without adding anything.
					StreamConfigDialogVm.HideProgressSpinner();
					HideDialog(_dialogVm);
				}
				else
				{
					StreamConfigDialogVm.Dispose();
					HideDialog(_dialogVm);
				}

				_operationInProgress = false;
			}
			catch (Exception)
			{
				// On an exception the spinner is cleared but the dialog stays open.
				StreamConfigDialogVm.HideProgressSpinner();
				_operationInProgress = false;
			}
		}

		/// <summary>
		/// Tears down tracking, each item, the dialog host and pending work. _dialogVm is set to
		/// null so a later call has nothing to dispose.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			ClearRegistries();

			foreach (var item in StreamSettingModelList)
			{
				item.Dispose();
			}

			_dialogVm?.Dispose();
			_dialogVm = null;
			_cts?.Cancel();
			_subscription?.Dispose();
		}

		/// <summary>
		/// RegisterProp takes a fresh snapshot of the current protocol, so after a successful Save
		/// the saved value becomes the new baseline.
		/// </summary>
		public override void ResetChangeStatus()
		{
			base.ResetChangeStatus();
			RegisterProp();

			foreach (var item in StreamSettingModelList)
			{
				item.ResetChangeStatus();
			}

			SetDirty(false);
		}

		/// <summary>
		/// Drops all registrations and the dirty state, then reloads from the server, which
		/// registers the reloaded values again.
		/// </summary>
		public override async void Reset()
		{
			try
			{
				ShowProgressSpinner();
				ClearRegistries();
				SetDirty(false);

				await LoadServerSetting();

				HideProgressSpinner();
			}
			catch (Exception)
			{
			}
		}
		#endregion
	}

	#region StreamItemVm
	/// <summary>
	/// One row of the stream list. It holds the stream, the encodings its options offer and a
	/// StreamOptionVm for the chosen encoding, each with its own change tracking.
	/// </summary>
	public class StreamItemVm : ChangeNotifier
	{
		#region Data
		private readonly IVideoChannelService _videoChannelService;
		private VideoStream _videoStream;
		/// <summary>
		/// Options fetched for this stream; each encoding switch looks up its option set here.
		/// </summary>
		private StreamingOptions _referenceOptions;

		/// <summary>
		/// Holds the value from just before the latest SelectedEncoding assignment;
		/// ResetEncodingSelection restores it.
		/// </summary>
		string _lastSelectedEncoding;

		public int Index { get; set; }
		public Guid StreamId { get; set; }
		public List<string> EncodingList { get; set; }

		private string _selectedEncoding;

		public string SelectedEncoding
		{
			get => _selectedEncoding;
			set
			{
				// Recorded before SetProperty on every assignment. The callback rebuilds the
				// option view model before it notifies the page, so the page sees the new one.
				_lastSelectedEncoding = _selectedEncoding;
				SetProperty(ref _selectedEncoding, value, () =>
				{
					ApplyEncoding();
					SelectedEncodingCommand?.Execute(this);
				});
			}
		}

		public DelegateCommand<StreamItemVm> SelectedEncodingCommand { get; set; }
		public DelegateCommand<StreamItemVm> DeleteStreamCommand { get; set; }
		public DelegateCommand OpenStreamConfigCommand { get; set; }

		private StreamOptionVm _streamOptionVm;

		public StreamOptionVm StreamOptionVm
		{
			get => _streamOptionVm;
			private set => SetProperty(ref _streamOptionVm, value);
		}
		#endregion

		public StreamItemVm(IVideoChannelService videoChannelService)
		{
			_videoChannelService = videoChannelService;
		}

		#region Methods
		/// <summary>
		/// The encoding baseline is captured in a local, and the option view model is registered
		/// with it.
		/// </summary>
		public void RegisterProp()
		{
			var snapEncoding = SelectedEncoding;
			RegisterProp(nameof(SelectedEncoding), () => SelectedEncoding != snapEncoding);
			RegisterObject(StreamOptionVm, false);
		}

		public override void ResetChangeStatus()
		{
			base.ResetChangeStatus();
		    StreamOptionVm?.ResetChangeStatus();
		}

		/// <summary>
		/// Returns null without an option view model. Resolution is parsed as in the add path;
		/// unlike that path, Name is included and Enabled is not set.
		/// </summary>
		public OptionSettings GetModel()
		{
			if (StreamOptionVm is not { } streamOptionVm)
				return null;
			
			var resolution = streamOptionVm.StreamResolution.Split("X", StringSplitOptions.RemoveEmptyEntries);

			return new OptionSettings()
			{
				ConstantBitRate = streamOptionVm.IsConstantBitRate,
				BitRateLimit = streamOptionVm.BitRate,
				Encoding = streamOptionVm.Encoding,
				EncodingProfile = streamOptionVm.EncodingProfile,
				FPS = (int)streamOptionVm.SelectedFrameRate,
				GopSize = streamOptionVm.GopSize,
				Name = streamOptionVm.Name,
				Quality = streamOptionVm.Quality,
				ResolutionX = int.Parse(resolution[0]),
				ResolutionY = int.Parse(resolution[1]),
			};
		}

		/// <summary>
		/// _referenceOptions must be set before SelectedEncoding, because the setter's callback
		/// calls GetStreamOptionVm, which reads it. A null options response or a cancellation
		/// returns false, and callers skip that stream.
		/// </summary>
		public async Task<bool> LoadModel(VideoStream v)
		{
			try
			{
				var options = await _videoChannelService.GetStreamingOptions(v.Id);
				if (options == null)
				{
					return false;
				}

				_videoStream = v;
				_referenceOptions = options;
				// The stream's encoding as text must equal an option's Encoding string for
				// GetStreamOptionVm to find its settings.
				var snapEncoding = v.Encoding.ToString();

				EncodingList = options.Options.Select(e => e.Encoding).ToList();

				SelectedEncoding = snapEncoding;
				StreamId = v.Id;

				// Built explicitly after the setter runs; RegisterProp then snapshots the loaded
				// encoding as clean.
				StreamOptionVm = GetStreamOptionVm(snapEncoding);
				RegisterProp();

				return true;
			}
			catch (TaskCanceledException) { }
			catch (OperationCanceledException) { }
	
			return false;
		}

		/// <summary>
		/// The old option view model is registered with true and disposed before the replacement is
		/// built and registered.
		/// </summary>
		private void ApplyEncoding()
		{
			RegisterObject(StreamOptionVm, true);
			StreamOptionVm?.Dispose();
			StreamOptionVm = GetStreamOptionVm(SelectedEncoding);
			RegisterObject(StreamOptionVm);
		}

		/// <summary>
		/// When no option matches the encoding, null options are passed to
		/// StreamOptionVm.LoadModel.
		/// </summary>
		private Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.StreamOptionVm GetStreamOptionVm(string encoding)
		{
			var options = _referenceOptions.Options.FirstOrDefault(o => o.Encoding == encoding);
			var streamOptionVm = new Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.StreamOptionVm();
			streamOptionVm.LoadModel(_videoStream, options);

			return streamOptionVm;
		}

		/// <summary>
		/// Returns false when nothing changed; the page calls it only for dirty items.
		/// </summary>
		public async Task<bool> Save()
		{
			if (IsDirty)
			{
				var settingModel = GetModel();
				return await _videoChannelService.UpdateVideoStream(settingModel, StreamId);
			}

			return false;
		}

		public override void Dispose()
		{
			base.Dispose();
			StreamOptionVm?.Dispose();
			ClearRegistries();
		}

        /// <summary>
        /// Goes through the setter, so the option view model is rebuilt and SelectedEncodingCommand
        /// runs again for the restored encoding.
        /// </summary>
        internal void ResetEncodingSelection()
        {
            SelectedEncoding = _lastSelectedEncoding;
        }
        #endregion
	}
	#endregion
}
