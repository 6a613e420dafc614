/*
 * Turns one archive report record into display strings and works out which action a job's status
 * allows. LoadModel copies the ids and converts the times to local strings. It also summarises the
 * archived resources as a count and a newline list of names, then passes the status through
 * UpdateJobInfo. The dialog also calls UpdateJobInfo for live updates. UpdateJobInfo folds several
 * raw status names into display labels, and UpdateJobAction then decides whether the action is
 * shown and whether it offers Cancel, Resume or Retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.Constants;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Models;
using ExtensionMethods = Dravavik.Common.Helpers.ExtensionMethods;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AutoArchive
{
    public class AutoArchiveReportVm : LocaleVm
    {
        private string _name;
        private DateTime _jobStartTime;
        private string _startTime;
        private string _endTime;
        private string _nvrNname;
        private string _exportType;
        private string _resources;
        private string _status;
        private string _action;
        private string _comments;
        private string _resourcesContent;
        private JobActionType _actionType;
        private bool _showAction;
        private bool _showComments;

        public Guid Id { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public Guid ArchiveJobId { get; set; }
        public DateTime JobStartTime
        {
            get => _jobStartTime;
            set => SetProperty(ref _jobStartTime, value);
        }

        public string StartTime
        {
            get => _startTime;
            set => SetProperty(ref _startTime, value);
        }

        public string EndTime
        {
            get => _endTime;
            set => SetProperty(ref _endTime, value);
        }

        public string NvrName
        {
            get => _nvrNname;
            set => SetProperty(ref _nvrNname, value);
        }

        public string ExportType
        {
            get => _exportType;
            set => SetProperty(ref _exportType, value);
        }

        public string Resources
        {
            get => _resources;
            set => SetProperty(ref _resources, value);
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public string Action
        {
            get => _action;
            set => SetProperty(ref _action, value);
        }

        public string Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }

        public string ResourcesContent
        {
            get => _resourcesContent;
            set => SetProperty(ref _resourcesContent, value);
        }

        public ICommand ActionCommand { get; set; }

        public void LoadModel(ArchiveReportModel s, List<SelectableVm<ResourceModel>> resourceList)
        {
            Id = s.ArchiveTaskId;
            ArchiveJobId = s.ArchiveJobId;
            // Kept as an unformatted DateTime for sorting in the dialog; a missing start time
            // becomes DateTime.MinValue.
            JobStartTime = s.StartTime ?? default;
            // A missing start or end time is formatted from default(DateTime) rather than left
            // blank.
            StartTime = $"{s.StartTime.GetValueOrDefault().ToLocalTime().ToString(DateTimeFormat)}";
            EndTime = $"{s.EndTime.GetValueOrDefault().ToLocalTime().ToString(DateTimeFormat)}";
            NvrName = s.NVRIp;
            ExportType = s.ArchiveExportTaskType;
            // Three resource entries give "3 Resources"; when AllResources is true the summary is
            // "AllResources" while the detail text below reads "All Resources".
            Resources = s.ArchivingResource.AllResources is false ? $"{s.ArchivingResource.ArchivingResourceData?.Count()} Resources" : "AllResources";
            ResourcesContent =
                s.ArchivingResource.AllResources is false
                    ? GetContent(s.ArchivingResource.ArchivingResourceData, resourceList)
                    : "All Resources";
            UpdateJobInfo(s.Status, s.Comments);
        }

        private string GetContent(List<ArchivingResourceDatum> resourceData, List<SelectableVm<ResourceModel>> resources)
        {
            // Each SourceId is looked up by Item.Id in the supplied resource list; ids with no
            // match produce an empty string and are filtered out, so only known names appear, one
            // per line.
            var result = resourceData?.Select(v => $"{resources?.FirstOrDefault(s => s.Item.Id == v.SourceId)?.Item?.Name ?? string.Empty}").Where(r => string.IsNullOrWhiteSpace(r) is false);
            // A null resource list yields an empty string rather than null.
            return $"{string.Join(Environment.NewLine, result ?? Enumerable.Empty<string>())}";
        }

        public void UpdateJobInfo(string status, string comments)
        {
            // The raw status is compared with enum names. New, NewSubmittedToArchiveService and
            // InQueue all display as the InQueue description, and any unmatched status is shown
            // unchanged.
            if (status == ArchiveJobStatus.Aborted.ToString())
            {
                Status = ArchiveJobStatus.Aborted.GetEnumDescription();
            }
            else if (status == ArchiveJobStatus.New.ToString() || status == ArchiveJobStatus.NewSubmittedToArchiveService.ToString() || status == ArchiveJobStatus.InQueue.ToString())
            {
                Status = ArchiveJobStatus.InQueue.GetEnumDescription();
            }
            else if (status == ArchiveJobStatus.InProgress.ToString())
            {
                Status = ArchiveJobStatus.InProgress.GetEnumDescription();
            }
            else
            {
                Status = status;
            }

            Comments = comments;
            // Drives visibility of the comments area, so whitespace-only comments count as none.
            ShowComments = string.IsNullOrWhiteSpace(Comments) is false;
            // Receives the display label, not the raw status, which is why UpdateJobAction
            // compares against enum descriptions for the mapped cases.
            UpdateJobAction(Status);
        }

        public JobActionType ActionType
        {
            get => _actionType;
            set
            {
                SetProperty(ref _actionType, value);
                // ActionTypeString is computed from ActionType, so it must be announced separately
                // for the binding to refresh.
                RaisePropertyChanged(nameof(ActionTypeString));
            }
        }

        public string ActionTypeString => ActionType.GetEnumDescription();
        public bool ShowAction
        {
            get => _showAction;
            set => SetProperty(ref _showAction, value);
        }

        public bool ShowComments
        {
            get => _showComments;
            set => SetProperty(ref _showComments, value);
        }

        public void UpdateJobAction(string jobStatus)
        {
            // Compared with the enum name. Completed is not remapped in UpdateJobInfo, so a raw
            // "Completed" status arrives unchanged and hides the action.
            if (jobStatus == ArchiveJobStatus.Completed.ToString())
            {
                ShowAction = false;
            }
            else
            {
                ShowAction = true;
                // For example, a raw "New" status becomes the InQueue label and offers Cancel, and
                // Aborted offers Resume. Any other non-completed status, such as an unmapped
                // failure string, offers Retry.
                if (jobStatus == ArchiveJobStatus.InQueue.GetEnumDescription() ||
                    jobStatus == ArchiveJobStatus.InProgress.GetEnumDescription())
                {
                    ActionType = JobActionType.Cancel;
                }
                else if (jobStatus == ArchiveJobStatus.Aborted.GetEnumDescription())
                {
                    ActionType = JobActionType.Resume;
                }
                else
                {
                    ActionType = JobActionType.Retry;
                }
            }
        }
    }
}
