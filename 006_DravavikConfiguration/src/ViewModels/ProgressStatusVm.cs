/*
 * Tracks one bulk delete or move of devices. An InitializeProgress overload resets the state,
 * stores the operation and its device list, and subscribes to notifications for the bulk id. Each
 * notification counts as one finished request, success or failure, and a failure is traced back to
 * a device through its request id. When every request has reported and any failed, the progress
 * view gives way to the failure report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;
using Dravavik.Common.Models.Notifications;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;
using Dravavik.Common.UI.ViewModels;
using Newtonsoft.Json;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.ViewModels
{
    public class ProgressStatusVm: LocaleVm
    {
        /// <summary>
        /// Replaced by each InitializeProgress and disposed by Reset.
        /// </summary>
        private IDisposable _subscription;
        private readonly IConfigNotificationService _configNotificationService;
        private List<DeviceInfoVm> _deviceInfoVms;
        private BulkOperation<AddServerBulkRequest> _addBulkOperation;
        private BulkOperation<DeleteServerBulkRequest> _DeleteBulkOperation;
        private BulkOperation<MoveDeviceBulkRequest> _moveBulkOperation;

        private List<FailureStatusVm> _failureStatusVms = new List<FailureStatusVm>();

        public ProgressStatusVm()
        {
            _configNotificationService = ContainerLocator.Container.Resolve<IConfigNotificationService>();
        }

        /// <summary>
        /// AddFailureStatus resolves devices only for Delete and Move. Any other value leaves the
        /// device unresolved.
        /// </summary>
        public enum OperationType
        {
            Add = 1,
            Delete = 2,
            Move = 3
        }
        private OperationType _operationType;

        /// <summary>
        /// Reset comes first so the previous operation's subscription and counters cannot mix into
        /// this one. TargetCount is set before subscribing, since each notification divides by it.
        /// </summary>
        public void InitializeProgress(BulkOperation<DeleteServerBulkRequest> bulkOperation, List<DeviceInfoVm> deviceInfoVms)
        {
            Reset();
            _DeleteBulkOperation = bulkOperation;
            TargetCount = _DeleteBulkOperation.Requests.Count;
            _deviceInfoVms = deviceInfoVms;
            Subscribe(_DeleteBulkOperation.BulkId);
            _operationType = OperationType.Delete;
            StatusSummary = "Deleted";
        }

        public void InitializeProgress(BulkOperation<MoveDeviceBulkRequest> bulkOperation, List<DeviceInfoVm> deviceInfoVms)
        {
            Reset();
            _moveBulkOperation = bulkOperation;
            TargetCount = _moveBulkOperation.Requests.Count;
            _deviceInfoVms = deviceInfoVms;
            Subscribe(_moveBulkOperation.BulkId);
            _operationType = OperationType.Move;
            StatusSummary = "Moved";
        }

        private void Subscribe(Guid bulkId)
        {
            _subscription = _configNotificationService.SubscribeBulkOperation(bulkId)
                .Subscribe(ProcessBulkOperation);
            ShowProgressStatus = true;
        }

        /// <summary>
        /// Setting TargetCount to 0 also zeroes SuccessCount, through its change callback, when the
        /// value actually changes.
        /// </summary>
        public void Reset()
        {
            _subscription?.Dispose();
            ProgressCount = 0;
            SuccessCount = 0;
            TargetCount = 0;
            Progress = 0;
            ShowFailureReport = false;
            ShowProgressStatus = false;
            FailureStatusVms = new List<FailureStatusVm>();
        }

        /// <summary>
        /// Handles one request's outcome. A non-blank ErrorCode marks a failure: the RequestId
        /// value is parsed as JSON and its Data is used to find the device. Any other event counts
        /// as a success. Progress uses integer arithmetic: 1 of 3 done gives 1*100/3 = 33, and 3 of
        /// 3 gives 100.
        /// </summary>
        private void ProcessBulkOperation(SystemEvent v)
        {
            var errorCode = v.GetKeyValue("ErrorCode");
            if (!String.IsNullOrWhiteSpace(errorCode?.Value))
            {
                var requestId = JsonConvert.DeserializeObject<BulkReqResponse>(v.GetKeyValue("RequestId")?.Value)?.Data;
                AddFailureStatus(requestId, errorCode);               
            }
            else
            {
                SuccessCount += 1;
            }
            ProgressCount += 1;            
            Progress = ProgressCount * 100 / TargetCount;

            // If every request succeeded, the progress view stays shown at 100.
            if (ProgressCount == TargetCount)
            {
                if (FailureStatusVms.Count > 0)
                {
                    ShowProgressStatus = false;
                    ShowFailureReport = true;
                }
            }
        }

        /// <summary>
        /// Delete requests match the device by TargetId and Move requests by DeviceId. An unmatched
        /// device gives a name of just " : ". The list is copied and then reassigned, so
        /// SetProperty sees a new reference and raises the change.
        /// </summary>
        public void AddFailureStatus(Guid? requestId, KeyValue errorCode)
        {
            DeviceInfoVm currentDeviceInfo = null;
            switch (_operationType)
            {
                case OperationType.Delete:

                    var deviceId = _DeleteBulkOperation.Requests
                        .FirstOrDefault(item => item.RequestId == requestId)?.TargetId;

                    currentDeviceInfo = _deviceInfoVms.FirstOrDefault(item => item.Id == deviceId);
                    break;
                case OperationType.Move:
                    var deviceId2 = _moveBulkOperation.Requests
                        .FirstOrDefault(item => item.RequestId == requestId)?.DeviceId;

                    currentDeviceInfo = _deviceInfoVms.FirstOrDefault(item => item.Id == deviceId2);
                    break;
            }

            var failureStatusVms = new List<FailureStatusVm>(FailureStatusVms ?? new List<FailureStatusVm>());
            failureStatusVms.Add(new FailureStatusVm()
            {
                DeviceName = $"{currentDeviceInfo?.Vendor} : {currentDeviceInfo?.IpAddress}",
                FailureReason = GetErrorMsg(errorCode),
            });
            FailureStatusVms = failureStatusVms;
        }
        /// <summary>
        /// One specific code value gets a fixed message. Every other code uses its own description.
        /// </summary>
        public string GetErrorMsg(KeyValue errorCode)
        {
            if (errorCode.Value == "9030")
            {
                return "The connection to the NVR was closed";
            }
            return errorCode.Description;
        }

        private bool _showProgressStatus;

        public bool ShowProgressStatus
        {
            get { return _showProgressStatus; }
            set
            {
                SetProperty(ref _showProgressStatus, value);
            }
        }
        private int _targetCount;

        public int TargetCount
        {
            get { return _targetCount; }
            set
            {
                // Prism calls the callback only when the value changes, so a new target resets
                // SuccessCount.
                SetProperty(ref _targetCount, value, () =>
                {
                    SuccessCount = 0;
                });
            }
        }
        private int _progressCount;

        public int ProgressCount
        {
            get { return _progressCount; }
            set
            {
                SetProperty(ref _progressCount, value);
            }
        }
        private int _successCount;

        public int SuccessCount
        {
            get { return _successCount; }
            set
            {
                SetProperty(ref _successCount, value);
            }
        }
        private double _progress;

        public double Progress
        {
            get { return _progress; }
            set
            {
                SetProperty(ref _progress, value);
            }
        }


        public List<FailureStatusVm> FailureStatusVms
        {
            get { return _failureStatusVms; }
            set
            {
                SetProperty(ref _failureStatusVms, value);
            }
        }

        private bool _showFailureReport;

        public bool ShowFailureReport
        {
            get { return _showFailureReport; }
            set
            {
                SetProperty(ref _showFailureReport, value);
            }
        }
        /// <summary>
        /// A plain auto-property with no change notification, so bindings see only the value
        /// present when they first read it.
        /// </summary>
        public string StatusSummary { get; set; }

    }
    public class FailureStatusVm
    {
        public string DeviceName { get; set; }
        public string FailureReason { get; set; }
    }
}
