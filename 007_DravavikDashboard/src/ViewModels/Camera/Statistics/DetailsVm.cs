/*
 * Holds the statistics detail page for one channel. Load takes an NVRDashboard entry, sets the
 * header from its channel name, stamps the generation time, and builds two recording widgets from
 * that entry. NavigateBackCommand and NvrAndCameraVm are not assigned here and must be set by the
 * code that creates this view model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.ViewModels.ApplicationServer.Statistics;

namespace Dravavik.Dashboard.ViewModels.Camera.Statistics
{
    public class DetailsVm : BaseVm
    {
        List<WidgetVm> _widgetVms;
        private readonly IDashboardService _dashboardService;
        private readonly IResourceService _resourceService;
        private readonly IFileService _fileService;
        private string _detailsHeader;
        private string _reportGeneratedTime;
        public List<WidgetVm> WidgetVms { get => _widgetVms; set => SetProperty(ref _widgetVms, value); }
        public string DetailsHeader
        {
            get => _detailsHeader;
            set => SetProperty(ref _detailsHeader, value);
        }        
        public string ReportGeneratedTime
        {
            get => _reportGeneratedTime;
            set => SetProperty(ref _reportGeneratedTime, value);
        }
        public NvrAndCamera NvrAndCameraVm { get; set; }
        
        public DetailsVm(IResourceService resourceService, IDashboardService dashboardService, IFileService fileService)
        {
            _resourceService = resourceService;
            _dashboardService = dashboardService;
            _fileService = fileService;
            // nameof yields the literal text "StatisticsVm", not this class's own name.
            Header = nameof(StatisticsVm);
        }
        public ICommand NavigateBackCommand { get; set; }

        public void Load(NVRDashboard contentVm)
        {
            DetailsHeader = contentVm.ChannelName;
            // Uses the local clock in 24-hour yyyy-MM-dd HH:mm form, captured anew on each Load
            // call.
            ReportGeneratedTime = $"Generated on {DateTime.Now:yyyy-MM-dd HH:mm}";

            // Each Load replaces the whole list with new instances, RecordingExpectedEstimated
            // first and RecordingBandwidth second. Both share the same dashboard entry and file
            // service.
            WidgetVms =
            [
                new RecordingExpectedEstimated(_dashboardService, contentVm, _fileService),
                new RecordingBandwidth(_dashboardService, contentVm, _fileService),
            ];
        }
    }
}
