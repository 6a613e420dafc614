/*
 * Turns a flat list of section view models into the grouped tree the selection pane binds to, and
 * clears section selection on logout. SelectConfigCommand is left for the owner to assign.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels
{
    public class ConfigOptionTreeVm : LocaleVm
    {
        private List<SectionTreeGroupItem> _sectionTreeGroupItemList = null;

        public ConfigOptionTreeVm()
        {
            Init();
        }

        protected override void OnLogout()
        {
            // Nothing to clear before LoadSection has run.
            if (SectionTreeGroupItemList == null)
                return;

            foreach (var item in SectionTreeGroupItemList)
            {
                foreach (var section in item?.SectionTreeItemList?.Where(s => s.SectionVm.IsSelected))
                {
                    section.SectionVm.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Groups sections by SectionCategory in the enum's value order. Each group's icon key is
        /// the category name, and its title is the localized string for that name. Inside a group,
        /// sections sort by Order, so sections with Order 3 and 1 are listed as 1 then 3.
        /// </summary>
        public void LoadSection(List<ConfigSectionBaseVm> configSectionVmList)
        {
            SectionTreeGroupItemList =
                configSectionVmList.GroupBy(v => v.SectionCategory).OrderBy(o => o.Key).Select(v => new SectionTreeGroupItem()
                {
                    IconKey = v.Key.ToString(),
                    DisplayName = _localeService.GetLocaleString(v.Key.ToString()),
                    SectionTreeItemList = v.ToList().OrderBy(o => o.Order).Select(k => new SectionTreeItem() { SectionVm = k }).ToList()
                }).ToList();
        }

        public ICommand SelectConfigCommand { get; set; }
        public string FilterText { get; set; }
        
        public List<SectionTreeGroupItem> SectionTreeGroupItemList
        {
            get => _sectionTreeGroupItemList;
            set => SetProperty(ref _sectionTreeGroupItemList, value);
        }
    }
}
