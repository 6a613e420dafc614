/*
 * Process-wide mutable settings for the logged-in user and server, the auto-login flag, the
 * selected module, the server clock offset and a shared cancellation source.
 */
using System;
using System.Threading;

namespace Dravavik.Common.Helpers;

public static class GlobalState
{
	public static string LoggedInUser { get; set; }

	public static string LoggedInServer { get; set; }

	public static bool IsSystemAutoLogin { get; set; }

	public static string? SelectedMasterModule { get; set; }
	public static TimeSpan ServerTimeDiff { get; set; } = TimeSpan.Zero;

	public static CancellationTokenSource CancellationTokenSource{ get; set; } = new CancellationTokenSource();
}
