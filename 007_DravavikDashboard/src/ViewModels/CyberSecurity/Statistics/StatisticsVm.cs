/*
 * Groups the statistics views under one tab. It currently holds a single user-details child,
 * created in the constructor. Load, UnLoad and CleanUp are each forwarded to every child, so the
 * children follow the statistics tab's life cycle. Load and CleanUp run the base behaviour first,
 * while UnLoad only forwards to the children.
 */
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Statistics
{
    internal class StatisticsVm : BaseVm
    {
        #region Variable
        private List<BaseVm> _tabVms;
        private BaseVm _selectedContent;
        #endregion

        #region Constructor
        public StatisticsVm(IDashboardService dashboardService,IFileService fileService, IDashboardNotificationService dashboardNotificationService)
        {
            Header = "Statistics";
            IconKey = "M13.488 2.134a8.638 8.638 0 0 1 4.378 4.378h-4.378V2.134zm-.697 5.773h6.084a.698.698 0 0 0 .665-.908A10.03 10.03 0 0 0 13 .46a.698.698 0 0 0-.907.666v6.084c0 .386.312.698.698.698zm3.293 8.177A8.548 8.548 0 0 1 10 18.604a8.548 8.548 0 0 1-6.084-2.52A8.548 8.548 0 0 1 1.396 10c0-2.298.894-4.46 2.52-6.084a8.54 8.54 0 0 1 5.386-2.493V10c0 .385.313.698.698.698h8.577a8.54 8.54 0 0 1-2.493 5.386zm3.218-6.782h-8.604V.698A.698.698 0 0 0 10 0a9.966 9.966 0 0 0-7.071 2.929A9.966 9.966 0 0 0 0 10a9.966 9.966 0 0 0 2.929 7.071A9.967 9.967 0 0 0 10 20a9.967 9.967 0 0 0 7.071-2.929A9.967 9.967 0 0 0 20 10a.698.698 0 0 0-.698-.698z";

            // The collection expression builds a List<BaseVm>, the type the TabVms property needs.
            TabVms = [
                new UserDetailsVm(dashboardService, fileService, dashboardNotificationService),
            ];
        }

        public override void Load()
        {
            // Base loading runs before the children load.
            base.Load();
            TabVms?.ForEach(vm => vm.Load());
        }

        public override void UnLoad()
        {
            // Only the children are unloaded here; the base UnLoad is not called.
            TabVms?.ForEach(vm => vm.UnLoad());
        }

        public override void CleanUp()
        {
            base.CleanUp();
            TabVms?.ForEach(vm => vm.CleanUp());
        }
        #endregion
        public override void Dispose()
        {
            base.Dispose();
          
        }

        #region Properties
        public List<BaseVm> TabVms
        {
            get { return _tabVms; }
            set { SetProperty(ref _tabVms, value); }
        }
        public BaseVm SelectedContent
        {
            get { return _selectedContent; }
            // The empty callback means a change of selection triggers no extra work beyond the
            // property notification.
            set { SetProperty(ref _selectedContent, value, () => { }); }
        }
        #endregion
    }
}
