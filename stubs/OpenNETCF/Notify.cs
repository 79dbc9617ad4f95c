// Stand-in for OpenNETCF.Win32.Notify.Notify of the OpenNETCF Smart Device Framework, which asks the
// phone's notification service to start a program at a given time. Here the waiting is done in this
// process: at that time the program is started; a new request for the same program replaces the earlier one.
namespace OpenNETCF.Win32.Notify
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading;

	public class Notify
	{
		private static Dictionary<string, Timer> requests = new Dictionary<string, Timer>();

		public static void RunAppAtTime(string appName, DateTime time)
		{
			lock(requests)
			{
				Timer earlier;
				if(requests.TryGetValue(appName, out earlier)) {earlier.Dispose();}
				TimeSpan wait = time - DateTime.Now;
				// Lapses when this process exits, unlike a system notification request.
				requests[appName] = new Timer(delegate { Process.Start(appName); }, null,
					wait > TimeSpan.Zero ? wait : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
			}
		}
	}
}
