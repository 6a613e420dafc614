/*
 * Keeps the settings in a BehaviorSubject that starts with an empty UserSettingsModel, so the
 * UserSettings getter and any new subscriber to UserSettingsStream get the latest model at once.
 * Assigning UserSettings publishes the new model, and SaveUserSettings publishes the current one
 * again. The password stream never emits here, LoadResources does nothing, and both diagnostic-log
 * calls complete with null.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// The player has no server: its user settings live in memory, filled from AppSettings.json by
    /// UserSettingVm, and every save is published to the views that read them.
    /// </summary>
    public class MiniUserSettingsService : IUserSettingsService
    {
        private readonly BehaviorSubject<UserSettingsModel> _userSettingsStream = new(new UserSettingsModel());
        private readonly Subject<Status> _passwordSettingsStream = new();

        public bool UseLocalTime => true;

        public UserSettingsModel UserSettings
        {
            get => _userSettingsStream.Value;
            set => _userSettingsStream.OnNext(value);
        }

        public IObservable<UserSettingsModel> UserSettingsStream => _userSettingsStream;

        public IObservable<Status> PassowrdSettingsStream => _passwordSettingsStream;

        public Task SaveUserSettings()
        {
            // Publishing the same instance again lets subscribers see changes made in place on the
            // model, which no setter assignment would signal.
            _userSettingsStream.OnNext(_userSettingsStream.Value);
            return Task.CompletedTask;
        }

        public Task LoadResources()
        {
            return Task.CompletedTask;
        }

        public Task<DiagnosticFileModel> GetDiagnosticLogFileName(List<Guid> ids)
        {
            return Task.FromResult<DiagnosticFileModel>(null);
        }

        public Task<byte[]> DownloadDiagnosticLogFile(string fileName)
        {
            return Task.FromResult<byte[]>(null);
        }
    }
}
