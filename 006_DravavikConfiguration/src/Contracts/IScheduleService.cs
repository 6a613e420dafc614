/*
 * Declares the schedule operations: an observable stream that publishes the current schedule list,
 * loading and clearing resources, and asynchronous create, update, delete and fetch-by-id calls
 * keyed by a schedule Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels;

namespace Dravavik.Configuration.Contracts;

public interface IScheduleService
{
    IObservable<List<Schedule>> SchedulesStream { get; }

    void LoadResources();
    void ClearResources();
    Task<ScheduleResponse> CreateSchedule(ScheduleModel createSchedule);
    Task<bool> UpdateSchedule(ScheduleModel createSchedule, Guid scheduleId);
    Task<bool> DeleteSchedule(Guid scheduleId);
    Task<Schedule> GetScheduleById(Guid scheduleId);
}
