/*
 * Keeps the app to a single running instance keyed on the assembly name. Startup takes a named
 * mutex and quits if another process holds it, then sets process-level environment variables and
 * hands control to the bootstrapper. Exit releases the mutex and ends the process.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Dravavik.Mini
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex _mutex;
        private bool _isMutexHeld;

        protected override void OnStartup(StartupEventArgs e)
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            _mutex = new Mutex(true, assemblyName);

            // If another process holds the mutex, this wait gives up after one millisecond and
            // returns false.
            _isMutexHeld = _mutex.WaitOne(1, false);

            if (!_isMutexHeld)
            {
                Current.Shutdown();
                return;
            }

            // Runs before the bootstrapper so that everything it starts reads these values.
            SetEnvironment();

            base.OnStartup(e);

            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_isMutexHeld)
            {
                _mutex?.ReleaseMutex();
            }

            base.OnExit(e);

            // Ends the process outright once base exit handling has run.
            Process.GetCurrentProcess().Kill();
        }

        private void SetEnvironment()
        {
            // Force Debug OFF
            Environment.SetEnvironmentVariable("DebugMode", bool.FalseString, EnvironmentVariableTarget.Process);

            // Force QA OFF
            Environment.SetEnvironmentVariable("QAMode", bool.FalseString, EnvironmentVariableTarget.Process);

            var assemblyWorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Scoped to this process only, so later reads of LOCALAPPDATA here get the
            // executable's folder.
            Environment.SetEnvironmentVariable("LOCALAPPDATA", assemblyWorkingDirectory, EnvironmentVariableTarget.Process);
        }
    }
}
