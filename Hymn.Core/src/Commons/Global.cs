/*
 * Runs a callback once after a delay on a timer thread, or runs an action at once on a new thread.
 */
using System;
using System.Threading;

namespace Hymn.Commons
{
	class Global
	{
		public static void SetTimeout(double seconds, Action action)
		{
			int milliseconds = (int)(seconds * 1000);
			// Timer rejects non-positive intervals, so values under one millisecond (0.0004 s
			// truncates to 0) become 1.
			if (milliseconds <= 0)
			{
				milliseconds = 1;
			}

			var timer = new System.Timers.Timer(milliseconds);
			timer.Elapsed += (sender, e) => action();
			timer.AutoReset = false;
			timer.Enabled = true;
		}

		public static void RunThread(Action action)
		{
			var thread = new Thread(new ThreadStart(action));
			thread.Start();
		}
	}
}
