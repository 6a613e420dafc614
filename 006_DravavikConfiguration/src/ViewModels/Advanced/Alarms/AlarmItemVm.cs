/*
 * A row of the alarms list: Load copies the id and name from an AlarmSearchModel and keeps the
 * model, while the owning list assigns the row's commands.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    /// <summary>
    /// One alarm in the alarms list: its id and name, the saved model it was loaded from and the row's commands.
    /// </summary>
    public class AlarmItemVm : ChangeNotifier, INavigationalItem
    {
        private bool _isSelected;
        private string _name;

        public Guid Id { get; set; }
        /// <summary>
        /// Only Load replaces the model.
        /// </summary>
        public AlarmSearchModel ResourceModel { get; private set; }
        public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
        public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }
        public ICommand MultiSelectCommand { get; set; }
        public ICommand SelectItemCommand { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public void Load(AlarmSearchModel model)
        {
            ResourceModel = model;
            // A missing or malformed id becomes Guid.Empty, the id the alarms list treats as
            // unsaved.
            Id = Guid.TryParse(model.Id, out var id) ? id : Guid.Empty;
            Name = model.Name;
        }
    }
}
