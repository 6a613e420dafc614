/*
 * One list row for an archive rule: Load copies the rule's id, name and enabled flag into bindable
 * properties and keeps the model for the details panel.
 */
using System;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AutoArchive
{
	/// <summary>
	/// List row for one archive rule. Keeps the source model alongside the bindable fields.
	/// </summary>
	public class AutoArchiveItemVm : ChangeNotifier, INavigationalItem
	{
		private bool _isSelected;
		private string _name;
		private bool _enabled;

		/// <summary>
		/// Changed only by Load; edits to Name or Enabled are not written back to it.
		/// </summary>
		public ArchiveModel ArchiveModel { get; private set; }

		public void Load(ArchiveModel archiveModel)
		{
			ArchiveModel = archiveModel;
			// A rule without an Id, which has not been saved yet, gets Guid.Empty.
			Id = archiveModel.Id ?? Guid.Empty;
			Name = archiveModel.Name;
			Enabled = archiveModel.Enabled;
		}

		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value, nameof(IsSelected));
		}

		public Guid Id { get; set; }

		public DelegateCommand<INavigationalItem> RemoveItemCommand { set; get; }
		public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { set; get; }

		public string Name
		{
			set => SetProperty(ref _name, value, nameof(Name));
			get => _name;
		}

		public bool Enabled
		{
			set => SetProperty(ref _enabled, value, nameof(Enabled));
			get => _enabled;
		}
	}
}
