/*
 * Handles the application's start and exit. OnStartup reads command-line switches into process
 * environment variables and the singleton flag, sets the log folder, caps the thread pool, then
 * either shuts down because another copy holds the named mutex or runs the Prism bootstrapper and
 * keeps the display awake. The singleton flag must be set before the log path and the mutex check
 * read it, and OnExit releases the mutex only when the check acquired it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Prism.Unity;
using Dravavik.Bootstrapper.ViewModels;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.PLC;
using Dravavik.Common.Services;
using Dravavik.Common.Services.PLC;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Services;
using Dravavik.Bootstrapper.Services;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Services.PLC.Devices;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper
{
    public partial class App
    {
        private readonly Mutex _mutex = new Mutex(true, "Dravavik-ThickClient");
        private bool _isMutexHeld;
        private bool _isSingleton;

        [FlagsAttribute]
        private enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        [DllImport("kernel32.dll")]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ProcessStartupParams(e);
            ConfigureLogLocation();
            ThreadPool.SetMaxThreads(100, 30);

            var singletonIsValid = ValidateSingleton();
            if (!singletonIsValid)
            {
                Current.Shutdown();
            }
            else
            {
                var bootstrapper = new Bootstrapper();
                bootstrapper.Run();
                // ES_CONTINUOUS makes the display requirement last on this thread until a later
                // call clears it, so one call at startup is enough.
                KeepScreenActive();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            if (_isMutexHeld)
            {
                _mutex.ReleaseMutex();
            }
        }

        private void ProcessStartupParams(StartupEventArgs e)
        {
            const string debugModeParam = "DebugMode";
            // Takes the first argument that contains "DebugMode" in any case and keeps the text
            // after the first colon, e.g. "/debugmode:true:x" gives "true". With no such argument
            // the value is "False". The value must follow a colon, or indexing [1] throws.
            var debugModeValue = e.Args.FirstOrDefault(v => v.Contains(debugModeParam, StringComparison.OrdinalIgnoreCase))?.Split(":", StringSplitOptions.None)[1] ?? false.ToString();
            Environment.SetEnvironmentVariable(debugModeParam, debugModeValue, EnvironmentVariableTarget.Process);

            const string qaModeParam = "QAMode";
            var qaModeValue = e.Args.FirstOrDefault(v => v.Contains(qaModeParam, StringComparison.OrdinalIgnoreCase))?.Split(":", StringSplitOptions.None)[1] ?? bool.FalseString;
            Environment.SetEnvironmentVariable(qaModeParam, qaModeValue, EnvironmentVariableTarget.Process);

            const string isSingletonParam = "SINGLETON";
            var isSingletonDefault = ConfigurationManager.AppSettings.Get(isSingletonParam);
            var isSingletonValue = e.Args.FirstOrDefault(v => v.Contains(isSingletonParam, StringComparison.OrdinalIgnoreCase));
            // A SINGLETON:<bool> argument overrides the SINGLETON app setting. Either text goes
            // through bool.Parse, so only "true" or "false" in any case is accepted, and a missing
            // setting with no argument throws.
            _isSingleton = !string.IsNullOrWhiteSpace(isSingletonValue) ? bool.Parse(isSingletonValue.Split(":", StringSplitOptions.None)[1]) : bool.Parse(isSingletonDefault);
        }

        private void ConfigureLogLocation()
        {
            // Copies that may run side by side each log to their own folder, e.g.
            // %LOCALAPPDATA%\Dravavik\Logs\<new GUID>.
            var logsPath = _isSingleton ? @"\Dravavik\Logs" : $@"\Dravavik\Logs\{Guid.NewGuid()}";
            var logPath = Environment.GetEnvironmentVariable("LOCALAPPDATA") + logsPath;
            Environment.SetEnvironmentVariable("LOGPATH", logPath, EnvironmentVariableTarget.Process);
        }

        private bool ValidateSingleton()
        {
            bool singletonIsValid;
            try
            {
                // In singleton mode a 1 ms wait tries to take the mutex and stores the result in
                // _isMutexHeld, and false means another process holds it. Otherwise startup is
                // allowed and the mutex is left alone.
                singletonIsValid = _isSingleton ? _isMutexHeld = _mutex.WaitOne(1, false) : true;
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing the mutex, and this thread now owns
                // it. Startup continues, but _isMutexHeld stays false on this path.
                return true;
            }

            return singletonIsValid;
        }

        public static void KeepScreenActive()
        {
            SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_DISPLAY_REQUIRED);
        }
    }
}
