/*
 * Contract exposing AppSettings plus methods to load and save them.
 */
using Dravavik.Mini.Helpers;

namespace Dravavik.Mini.Services
{
    public interface IAppSettingsProvider
    {
        AppSettings AppSettings { get; }
        void LoadSettings();
        void SaveSettings();
    }
}
