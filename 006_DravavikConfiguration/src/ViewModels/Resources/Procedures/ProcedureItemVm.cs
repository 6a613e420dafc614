/*
 * Wraps one stored resource as a selectable list entry. The constructor copies the resource's name
 * and Id into bindable properties, and InitiateData renames both the entry and its model and
 * clears the model's Id. CloneResourceModel builds a new model from the enabled flag, remark and
 * actions.
 */
using System;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Prism.Commands;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Resources.Procedures
{
    internal class ProcedureItemVm : ChangeNotifier, INavigationalItem
    {
        private readonly ResourceModel _resourceModel;

        private string _name;
        private bool _isSelected;

        /// <summary>
        /// Excluded when this item is serialized to JSON.
        /// </summary>
        [JsonIgnore]
        public ResourceModel ResourceModel => _resourceModel;

        public Guid Id { get; set; }
        
        public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
        public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }
        public ICommand MultiSelectCommand { get; set; }
        public ICommand SelectItemCommand { get; set; }

        public ProcedureItemVm(ResourceModel procedureModel)
        {
            _resourceModel = procedureModel;
            Name = _resourceModel.Name;
            Id = _resourceModel.Id;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
                // Raised after SetProperty whether or not the value changed.
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        internal void InitiateData(string name)
        {
            Name = name;
            _resourceModel.Name = name;
            _resourceModel.Id = Guid.Empty;
        }

        public ResourceModel CloneResourceModel()
        {
            // Name and Id are not set on the copy. The actions are serialized to JSON and read
            // back, so the clone gets its own action objects instead of sharing the originals.
            return new ResourceModel
            {
                Enabled = _resourceModel.Enabled,
                Remark = _resourceModel.Remark,
                Actions = JsonConvert.DeserializeObject<Dravavik.Common.Models.Action[]>(JsonConvert.SerializeObject(_resourceModel.Actions))
            };
        }
    }
}
