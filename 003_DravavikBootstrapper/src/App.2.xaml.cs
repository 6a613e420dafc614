/*
 * Starts the WPF app as a single instance. Debug and QA flags from the command line become process
 * environment variables, the thread pool is capped, and the Prism bootstrapper runs only if
 * ValidateSingleton passes; otherwise the app shuts down. A named mutex carries the check, and
 * OnExit releases it only when the wait acquired it.
 */
using System.Windows;
using System.Threading;
using System.Linq;
using System;
using Dravavik.Common.Services;

namespace Dravavik.Bootstrapper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ProcessStartupParams(e);
            ThreadPool.SetMaxThreads(100, 30);
            var bootstrapper = new Bootstrapper();

            if (ValidateSingleton())
            {
                bootstrapper.Run();
            }
            else
            {
                Application.Current.Shutdown();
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
            // An argument like "DebugMode:true" sets the variable to "true"; with no matching
            // argument the variable is "False".
            var debugModeParam = e.Args.FirstOrDefault(v => v.Contains("DebugMode", StringComparison.OrdinalIgnoreCase))
                ?.Split(":")[1] ?? bool.FalseString;
            Environment.SetEnvironmentVariable("DebugMode", debugModeParam, EnvironmentVariableTarget.Process);
            var qaModeParam = e.Args.FirstOrDefault(v => v.Contains("QAMode", StringComparison.OrdinalIgnoreCase))
                ?.Split(":")[1] ?? bool.FalseString;
            Environment.SetEnvironmentVariable("QAMode", qaModeParam, EnvironmentVariableTarget.Process);
        }

        private Mutex _mutex = new Mutex(true, "Dravavik-ThickClient");
        private bool _isMutexHeld;
        private bool ValidateSingleton()
        {
            try
            {
                // In debug or QA mode the || short-circuits, so several instances may run, the
                // mutex is not waited on and OnExit releases nothing.
                return AppConfigService.DebugModeEnabled || AppConfigService.QAModeEnabled || (_isMutexHeld = _mutex.WaitOne(TimeSpan.FromMilliseconds(1), false));

            }
            catch (AbandonedMutexException)
            {
                // The previous holder exited without releasing the mutex; the wait still acquires
                // it, so this instance proceeds.
                return true;
            }

        }
    }
}
