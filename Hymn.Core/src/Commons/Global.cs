using System;
using System.Threading;

namespace Hymn.Commons
{
	class Global
	{
		public static void SetTimeout(double s, Action x)
		{
			// Seconds to milliseconds, e.g. 0.25 gives 250; zero or negative becomes 1 because
			// Timer rejects intervals <= 0.
			int z = (int)(s * 1000);
			if (z <= 0)
			{
				z = 1;
			}

			var t = new System.Timers.Timer(z);
			t.Elapsed += (ss, xx) => x();
			t.AutoReset = false;
			t.Enabled = true;
		}

		public static void RunThread(Action s)
		{
			var t = new Thread(new ThreadStart(s));
			t.Start();
		}
	}
}
