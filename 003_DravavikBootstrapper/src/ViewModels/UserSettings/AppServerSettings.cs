/*
 * Manages the list of cached app servers shown in the settings dialog as editable rows, each a
 * CachedServerItemVm wrapping a CachedServer model. Init stores the saved list in _cachedItems and
 * rebuilds the rows from it on the UI dispatcher. Save turns the rows back into models and stores
 * them both in _cachedItems and in the local settings, while Reset and Cancel rebuild the rows
 * from _cachedItems. Rows can be added empty, deleted, or bulk-imported from a CSV file, and a CSV
 * template can be copied out. Unsaved-change detection uses the base class's change tracking
 * rather than a snapshot.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Dravavik.Common.UI.Helpers;
using Newtonsoft.Json;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Extensions;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
	class AppServerSettings : SettingsVmBase
	{
		private readonly IFileService _fileService;
		private ICommand _addItemCommand;
		private ObservableCollection<CachedServerItemVm> _cachedServers = new ObservableCollection<CachedServerItemVm>();
		private DelegateCommand<CachedServerItemVm> _deleteRowCommand;
		private ICommand _downloadTemplateCommand;
		private ICommand _uploadDataCommand;
		/// <summary>
		/// The last loaded or saved list; Reset rebuilds the rows from it, so edits that did not go
		/// through Save are discarded.
		/// </summary>
		private List<CachedServer> _cachedItems = new List<CachedServer>();

		public AppServerSettings(IFileService fileService)
		{
			this._fileService = fileService;

			SubscribeLocaleChange();
			Order = 9;
			Header = "appserver_list";
            IconKey = IconKeys.AppServerList;
			Help = "Store and manage App Servers for quick switching.";
			this.DeleteRequestCommand = new DelegateCommand<CachedServerItemVm>(this.ExecuteDeleteRequestCommand);
			// IsDirtyVm also consults HasError from the base, so the page reports no changes while
			// errors are present.
			base.TrackErrors = true;
		}

		public ICommand AddItemCommand
		{
			get { return _addItemCommand ?? (_addItemCommand = new DelegateCommand(ExecuteAddItemCommand)); }
		}
		
		private void ExecuteAddItemCommand()
		{
			// New rows open in editing mode with an empty CachedServer model and share the page's
			// DeleteRequestCommand.
			var item = new CachedServerItemVm { IsEditing = true, DeleteRequestCommand = this.DeleteRequestCommand };
			CachedServers.Add(item);
			item.LoadModel(new CachedServer());
		}

		public ObservableCollection<CachedServerItemVm> CachedServers
		{
			get => this._cachedServers;
			set => SetProperty(ref this._cachedServers, value);
		}

		public ICommand DeleteRequestCommand { get; }

		private void ExecuteDeleteRequestCommand(CachedServerItemVm cachedServerItemVm)
		{
			if (cachedServerItemVm != null)
			{
				// The row is disposed before removal, whereas DeleteRowCommand only removes it.
				cachedServerItemVm.Dispose();
				CachedServers.Remove(cachedServerItemVm);
			}
		}

		public DelegateCommand<CachedServerItemVm> DeleteRowCommand => this._deleteRowCommand ?? (_deleteRowCommand = new DelegateCommand<CachedServerItemVm>(ExecuteDeleteRowCommand));

		private void ExecuteDeleteRowCommand(CachedServerItemVm cachedServer)
		{
			CachedServers.Remove(cachedServer);
		}

		public ICommand DownloadTemplateCommand => this._downloadTemplateCommand ?? (_downloadTemplateCommand = new DelegateCommand(ExecuteDownloadTemplateCommand));

		private void ExecuteDownloadTemplateCommand()
		{
			// Any exception while locating or copying the template is caught and ignored, so the
			// command gives no feedback on failure.
			try
			{
				var folderPath = this._fileService.GetFolderPath();
				var entryAssemblyDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				// The template is read from the ExcelResource folder beside the entry assembly and
				// copied into the chosen folder, overwriting a file with the same name; if the
				// template is absent, nothing is copied.
				string file = entryAssemblyDir + @"\ExcelResource\App Server Bulk Upload.csv";
				if (File.Exists(file))
				{
					string newFile = folderPath + @"\App Server Bulk Upload.csv";
					File.Copy(file, newFile, true);
				}
			}
			catch (Exception)
			{
			}
		}

		public ICommand UploadDataCommand => this._uploadDataCommand ?? (_uploadDataCommand = new DelegateCommand(ExecuteUploadDataCommand));

		private void ExecuteUploadDataCommand()
		{
			string filePath = this._fileService.GetFilePath("Upload AppServer Data", ".csv");

			// A null or empty path skips the import.
			if (!string.IsNullOrEmpty(filePath))
			{
				try
				{
					// Expects a header row and invariant-culture values, so CsvHelper maps columns
					// to CachedServer properties by header name.
					var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = true };
					using (var reader = new StreamReader(filePath))
					using (var csv = new CsvReader(reader, csvConfig))
					{
						// A record is imported only when ServerName, UserName and Password are all
						// non-blank and no listed row has the same server name and user name,
						// compared ignoring case; e.g. a record "SRV1, admin" is skipped when
						// "srv1, Admin" is already listed.
						var importedServers = csv.GetRecords<CachedServer>().ToList().Where(v => !string.IsNullOrWhiteSpace(v.ServerName) && !string.IsNullOrWhiteSpace(v.UserName) && !string.IsNullOrWhiteSpace(v.Password) && !CachedServers.Any(k => string.Equals(k.ServerName, v.ServerName, StringComparison.OrdinalIgnoreCase) && string.Equals(k.Username, v.UserName, StringComparison.OrdinalIgnoreCase))).Select(v => 
						{
							var vm = new CachedServerItemVm { DeleteRequestCommand = this.DeleteRequestCommand };
							vm.LoadModel(v);
							return vm;
						}).ToList();
						if (importedServers.Any())
						{
							this.CachedServers.AddRange(importedServers);
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public override void Cancel()
		{
			Reset();
		}

		public override void Init(UserSettingsModel userSettings)
		{
			if (userSettings?.LocalSettings?.CachedServers != null)
			{
				this._cachedItems = userSettings.LocalSettings.CachedServers;
			}
			// The rebuild is queued with InvokeAsync on the application dispatcher, so the bound
			// ObservableCollection is changed on the UI thread.
			Application.Current.Dispatcher.InvokeAsync(this.Reset);
		}

		public override bool IsDirtyVm() => IsDirty && !HasError;

		public override void Reset()
		{
			// RegisterCollection is called with true before the old rows are disposed and cleared,
			// ResetChangeStatus runs next, and RegisterCollection with false follows through
			// RegisterProp once the new rows are added.
			RegisterCollection(CachedServers, true);
			foreach (var serverItemVm in CachedServers)
			{
				serverItemVm.Dispose();
			}
			CachedServers.Clear();
			ResetChangeStatus();
			LoadModel(this._cachedItems);
		}

		public override void Save(IUserSettingsService userSettingsService)
		{
			var localSettings = userSettingsService?.UserSettings?.LocalSettings;
			if (localSettings == null)
			{
				return;
			}
			// _cachedItems is replaced as well, so a later Reset or Cancel reloads the rows just
			// saved.
			this._cachedItems = CachedServers.Select(v => v.GetModel()).ToList();
			localSettings.CachedServers = this._cachedItems;
		}

		/// <summary>
		/// Left empty because dirtiness comes from the base's change tracking, not from a cloned
		/// snapshot.
		/// </summary>
		protected override void UpdateClonedObject() { }

		#region Helpers

		private void LoadModel(List<CachedServer> cachedItems)
		{
			var serverItemVms = cachedItems.Select(v =>
			{
				var serverItemVm = new CachedServerItemVm
				{
					DeleteRequestCommand = this.DeleteRequestCommand
				};
				serverItemVm.LoadModel(v);
				return serverItemVm;
			}).ToList();
			CachedServers.AddRange(serverItemVms);
			RegisterProp();
		}
		
		#region Property change
		
		private void RegisterProp()
		{
			RegisterCollection(CachedServers, false);
		}

		#endregion Property change

		#endregion Helpers
	}
}
