/*
 * When the CleanCtfmon setting is on, Start runs a loop on the thread pool. Each pass kills every
 * process named ctfmon together with its process tree, then waits 15 minutes before repeating. The
 * loop ends when Stop sets the shared _stopped flag, which is volatile because the loop reads it
 * from another thread.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Dravavik.Bootstrapper.Contracts;
using Dravavik.Common;
using Dravavik.Common.Contracts;

namespace Dravavik.Bootstrapper.Services
{
	public class CtfmonCleaner : ICtfmonCleaner
	{
		private readonly IAppSettingsProvider _appSettingsProvider;
		private readonly ISystemLogger _logger;
		private volatile bool _stopped = true;

		public CtfmonCleaner(IAppSettingsProvider appSettingsProvider, ILoggerFactory loggerFactory)
		{
			_appSettingsProvider = appSettingsProvider;
			_logger = loggerFactory.GetSystemLogger(Modules.MonitoringModule);
		}

		public void Start()
		{
			if(!_appSettingsProvider.AppSettings.CleanCtfmon) return;
			// The lock makes checking and clearing _stopped one step, so calling Start while the
			// loop is running returns without launching another loop.
			lock(this)
			{
				if(!_stopped)
				{
					return;
				}

				_stopped = false;
			}

			Task.Run(async () =>
			{
				while(!_stopped)
				{
					DoClean();
					// A Stop is seen only when this delay ends; the loop then exits without
					// another pass.
					await Task.Delay(TimeSpan.FromMinutes(15));
				}
			});
		}

		public void Stop()
		{
			_stopped = true;
		}


		private void DoClean()
		{
			try
			{
				var procs = Process.GetProcessesByName("ctfmon");
				if (procs.Length == 0) return;

				foreach (var p in procs)
				{
					// Each process has its own try block, so one failed kill is logged and the
					// remaining processes are still handled.
					try
					{
						_logger.Info($"Found PID {p.Id}, ProcessName={p.ProcessName}, SessionId={p.SessionId}. Attempting to kill...");
						p.Kill(entireProcessTree: true);
						p.WaitForExit(5000);
						_logger.Info($"Killed PID {p.Id}.");
					}
					catch (Exception ex)
					{
						_logger.Error($"Failed to kill PID {p.Id}: {ex.Message}");
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Error enumerating processes: " + ex.Message);
			}
		}
	}
}
