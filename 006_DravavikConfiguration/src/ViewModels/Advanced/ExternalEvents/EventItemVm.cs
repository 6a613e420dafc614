/*
 * Wraps an ExternalEventListener as a selectable, named navigation item. Load keeps the listener
 * and copies its name into the change-notifying Name property and its Id into a Guid. The commands
 * are plain settable properties and are assigned from outside.
 */
using System;
using System.Windows.Input;

using Prism.Commands;

using Dravavik.Common.Models;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Advanced.ExternalEvents
{
    public class EventItemVm : ChangeNotifier, INavigationalItem
    {
        #region Public Members
        
        public ExternalEventListener EventListener { get; set; }
        public Guid Id { get; set; }
        public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
        public ICommand MultiSelectCommand { get; set; }
        public ICommand SelectItemCommand { get; set; }
        public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }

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

        private bool _isSelected;
        private string _name;

        #endregion

        public void Load(ExternalEventListener eventListener)
        {
            EventListener = eventListener;
            Name = EventListener.Name;
            // A null or whitespace Id becomes Guid.Empty; any other text must be a valid Guid or
            // Guid.Parse throws.
            Id = string.IsNullOrWhiteSpace(eventListener.Id) ? Guid.Empty : Guid.Parse(eventListener.Id);
        }
    }
}
