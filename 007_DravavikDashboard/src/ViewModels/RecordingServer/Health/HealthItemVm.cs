/*
 * Plain data holder for one health row: an identifier, type, resource, event time, remark, action
 * and error code as text, plus a command for navigating to the device.
 */
using System;
using System.Windows.Input;
using Dravavik.Common.Models;


namespace Dravavik.Dashboard.ViewModels.RecordingServer.Health;

public class HealthItemVm
{
    public Guid Id { get; set; }
    public string Type { get; set; }
    public string ResourceName { get; set; }
    public string EventStartTime { get; set; }
    public string Remark { get; set; }
    public string Action { get; set; }
    public string ErrorCode { get; set; }

    public ICommand NavigateToDeviceCommand { get; set; }
}
