/*
 * Holds the current list of schedules in a replaying stream and wraps the server's schedule
 * endpoints. LoadResources fetches all schedules and pushes them into the stream, ClearResources
 * pushes an empty list, and subscribers to SchedulesStream get the latest list at once and every
 * later one. Create, update and delete do not touch the stream; only a new LoadResources refreshes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class ScheduleService : IScheduleService
    {
        private readonly IWebApiClient _webApiClient;

        public IObservable<List<Schedule>> SchedulesStream
        {
            get
            {
                // A nonempty list is copied for each notification to each subscriber, so one
                // subscriber changing its list does not affect another or the stored one; an empty
                // list is passed through as is.
                return _schedules.Select(v => v.Any() ? new List<Schedule>(v) : v);
            }
        }

        /// <summary>
        /// Buffer size 1 keeps only the most recent list, which a new subscriber receives
        /// immediately.
        /// </summary>
        private readonly ReplaySubject<List<Schedule>> _schedules = new ReplaySubject<List<Schedule>>(1);

        public ScheduleService(Common.Contracts.IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        #region Public Methods

        public void ClearResources()
        {
            _schedules.OnNext(new List<Schedule>());
        }

        /// <summary>
        /// Being async void, this cannot be awaited; the loaded list arrives later through
        /// SchedulesStream.
        /// </summary>
        public async void LoadResources()
        {
            try
            {
                var schedules = await _webApiClient.GetAsync<List<Schedule>>("/AppServer/api/v1/schedules").ConfigureAwait(false);
                // A null reply leaves the last published list in place, and any exception is
                // caught and dropped with the same result.
                if (schedules != null)
                {
                    _schedules.OnNext(schedules);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task<ScheduleResponse> CreateSchedule(ScheduleModel createSchedule)
        {
            var url = "/AppServer/api/v1/schedules";
            return await _webApiClient.PostAsync<ScheduleResponse, ScheduleModel>(url, createSchedule, throwExceptionForFailedResult: false).ConfigureAwait(false);
        }

        public async Task<bool> DeleteSchedule(Guid scheduleId)
        {
            var url = $"/AppServer/api/v1/schedules/{scheduleId}";
            return await _webApiClient.DeleteAsync(url).ConfigureAwait(false);
        }

        public async Task<Schedule> GetScheduleById(Guid scheduleId)
        {
            var url = $"/AppServer/api/v1/schedules/{scheduleId}";
            return await _webApiClient.GetAsync<Schedule>(url).ConfigureAwait(false);
        }

        public async Task<bool> UpdateSchedule(ScheduleModel createSchedule, Guid scheduleId)
        {
            var url = $"/AppServer/api/v1/schedules/{scheduleId}";
            return await _webApiClient.PutAsync(url, createSchedule).ConfigureAwait(false);
        }

        #endregion
    }
}
