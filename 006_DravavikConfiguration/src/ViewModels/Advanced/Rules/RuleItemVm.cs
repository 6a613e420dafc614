/*
 * Holds one row of the rules list: Load keeps the saved model and copies its id and name into the
 * row, and Name and IsSelected raise change notifications through SetProperty so that bound views
 * follow them.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    /// <summary>
    /// One rule in the rules list: its name and id, the saved model it was loaded from and the row's commands.
    /// </summary>
    public class RuleItemVm : ChangeNotifier, INavigationalItem
    {
        private bool _isSelected;
        private string _name;

        public Guid Id { get; set; }
        public RuleModel Model { get; private set; }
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

        /// <summary>
        /// Id and Name are copied at load time, so later changes to the model do not reach them
        /// until Load runs again. A null model throws when its Id is read.
        /// </summary>
        public void Load(RuleModel model)
        {
            Model = model;
            Id = model.Id;
            Name = model.Name;
        }
    }
}
