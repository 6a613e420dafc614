/*
 * Holds UserSettingsModel with a stream of its values, a local-time flag, save and load calls, and
 * a Status stream for password settings. For diagnostic logs, GetDiagnosticLogFileName takes a
 * list of ids and returns a model, and DownloadDiagnosticLogFile takes a file name and returns
 * bytes.
 */
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.NVR;

namespace Dravavik.Common.Contracts;

public interface IUserSettingsService
{
  bool UseLocalTime { get; }
  UserSettingsModel UserSettings { get; set; }
  IObservable<UserSettingsModel> UserSettingsStream { get; }
  Task SaveUserSettings();
  Task LoadResources();
  IObservable<Status> PassowrdSettingsStream { get; }
  Task<DiagnosticFileModel> GetDiagnosticLogFileName(List<Guid> ids);
  Task<byte[]> DownloadDiagnosticLogFile(string fileName);
}
