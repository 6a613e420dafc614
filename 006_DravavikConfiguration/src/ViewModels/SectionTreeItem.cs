/*
 * Wraps sections for the tree and keeps each group's IsSelected in step with its sections. An item
 * re-raises any property change of its section as an IsSelected change, and the group listens to
 * its items and recomputes its flag. Both setters detach from the old value before attaching to
 * the new one, so replaced values stop notifying.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace Dravavik.Configuration.ViewModels
{
    public class SectionTreeItem : BindableBase
    {
        private ConfigSectionBaseVm _sectionVm;
        public ConfigSectionBaseVm SectionVm
        {
            get => _sectionVm;
            set
            {
                if (_sectionVm != null)
                {
                    _sectionVm.PropertyChanged -= OnPropertyChanged;
                }

                _sectionVm = value;
                if (_sectionVm != null)
                {
                    _sectionVm.PropertyChanged += OnPropertyChanged;
                }
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Forwards whatever section property changed under the name IsSelected, which is the
            // name the group's handler filters on.
            RaisePropertyChanged("IsSelected");
        }
    }
    public class SectionTreeGroupItem : BindableBase
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        public string DisplayName { get; set; }
        
        public string IconKey { get; set; }

        private List<SectionTreeItem> _sectionTreeItemList;
        public List<SectionTreeItem> SectionTreeItemList
        {
            get => _sectionTreeItemList;
            set
            {
                _sectionTreeItemList?.ForEach(v => v.PropertyChanged -= OnPropertyChanged);
                _sectionTreeItemList = value;
                _sectionTreeItemList?.ForEach(v => v.PropertyChanged += OnPropertyChanged);
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // True while any section in the group is selected. For example, sections A
                // (selected) and B (not selected) give true, and deselecting A gives false.
                IsSelected = _sectionTreeItemList.Any(v => v.SectionVm.IsSelected);
            }
        }
        
    }
}
