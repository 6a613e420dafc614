using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// The schedules that the recording plans of one channel's settings tab choose from. A plan locks
    /// the schedule it has chosen, and each plan lists only the schedules that are free or its own, so
    /// no two plans record on the same schedule. The first entry stands for "no schedule chosen", the
    /// last one opens the new-schedule dialog; neither is ever locked.
    /// </summary>
    public class ScheduleManager : IDisposable
    {
        public const string SelectScheduleId = "10000000-0000-0000-0000-000000000001";
        public const string NewScheduleId = "00000000-0000-0000-0000-000000000000";

        private readonly IDisposable _subscription;

        /// <summary>
        /// Schedule id -> the key of the plan (or tab) that holds its lock, null when it is free.
        /// </summary>
        internal readonly Dictionary<string, Guid?> _scheduleMap = new();

        /// <summary>
        /// Raised with the schedule id and true when it is locked, false when it is freed.
        /// </summary>
        public event Action<string, bool> OnLockUpdate;

        public List<Schedule> Schedules { get; private set; } = [];

        public ScheduleManager(IScheduleService scheduleService)
        {
            _subscription = scheduleService.SchedulesStream.Subscribe(Load);
        }

        /// <summary>
        /// Rebuilds the list from the server's schedules; the locks of the schedules still there stay.
        /// </summary>
        private void Load(List<Schedule> schedules)
        {
            Schedules = [new Schedule { Id = SelectScheduleId, Name = "Select Schedule" },
                         .. schedules ?? [],
                         new Schedule { Id = NewScheduleId, Name = "New Schedule" }];

            foreach (var id in _scheduleMap.Keys.Where(k => Schedules.All(s => s.Id != k)).ToList())
                _scheduleMap.Remove(id);
            Schedules.ForEach(s => _scheduleMap.TryAdd(s.Id, null));
        }

        /// <summary>
        /// Adds a schedule created from a plan, before the new-schedule entry.
        /// </summary>
        public void AddSchedule(Schedule schedule)
        {
            if (schedule == null || !_scheduleMap.TryAdd(schedule.Id, null))
                return;
            Schedules.Insert(Math.Max(Schedules.Count - 1, 0), schedule);
        }

        /// <summary>
        /// Locks a free schedule (or one <paramref name="owner"/> holds already) for <paramref name="owner"/>.
        /// </summary>
        public void Lock(string scheduleId, Guid owner)
        {
            if (scheduleId == null || scheduleId == SelectScheduleId || scheduleId == NewScheduleId)
                return;
            if (_scheduleMap.TryGetValue(scheduleId, out var holder) && holder != null && holder != owner)
                return;

            _scheduleMap[scheduleId] = owner;
            OnLockUpdate?.Invoke(scheduleId, true);
        }

        /// <summary>
        /// Frees a schedule, only when <paramref name="owner"/> holds it.
        /// </summary>
        public void Unlock(string scheduleId, Guid owner)
        {
            if (scheduleId == null || !_scheduleMap.TryGetValue(scheduleId, out var holder) || holder != owner)
                return;

            _scheduleMap[scheduleId] = null;
            OnLockUpdate?.Invoke(scheduleId, false);
        }

        /// <summary>
        /// Moves <paramref name="owner"/>'s lock from one schedule to another.
        /// </summary>
        public void ExchangeLock(string oldScheduleId, Guid owner, string newScheduleId)
        {
            Unlock(oldScheduleId, owner);
            Lock(newScheduleId, owner);
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            OnLockUpdate = null;
        }
    }
}
