/*
 * Offers the current AppSettings, a load call, and an observable stream of AppSettings values.
 */
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Contracts;

public interface IAppSettingsProvider
{
    AppSettings AppSettings { get; }
    void LoadSettings();
    IObservable<AppSettings> AppSettingsStream
    {
        get;
    }
}
