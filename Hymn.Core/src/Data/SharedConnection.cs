/*
 * Reference-counts one SQLite connection per database path. The first acquire opens it and the
 * last release closes it. Each instance registers in a static list when constructed, so FindByPath
 * can hand out an existing share. An instance leaves the list when its count returns to zero or
 * its first open fails. Calls must be paired.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Hymn.Utils;
using SQLite;

namespace Hymn.Data
{
	internal class SharedConnection
	{
		static SharedConnection()
		{
			SharedConnection.instances = new List<SharedConnection>();
		}

		public SharedConnection(string databasePath)
		{
			this.databasePath = databasePath;
			this.syncRoot = new object();
			// The list is shared by every share, so it is locked on itself, not on syncRoot.
			lock (SharedConnection.instances) SharedConnection.instances.Add(this);
		}

		public SQLiteConnection AcquireConnection()
		{
			lock (this.syncRoot)
			{
				Interlocked.Increment(ref this.referenceCount);
				// Only the call that moves the count from 0 to 1 opens the connection; later
				// callers reuse it.
				if (this.referenceCount == 1)
				{
					try
					{
						this.connection = new SQLiteConnection(this.databasePath, true);
						LogUtils.Debug(this.databasePath + HiddenStrings.Get(18174));
					}
					catch (Exception ex)
					{
						LogUtils.Error(HiddenStrings.Get(18194), ex);
						// Undoing the increment and unregistering leaves the count at zero after a
						// failed open.
						Interlocked.Decrement(ref this.referenceCount);
						lock (SharedConnection.instances) SharedConnection.instances.Remove(this);
					}
				}
				else
				{
					LogUtils.Debug(this.databasePath + HiddenStrings.Get(18256));
				}
			}
			return this.connection;
		}

		public void ReleaseConnection()
		{
			lock (this.syncRoot)
			{
				Interlocked.Decrement(ref this.referenceCount);
				// With two acquires and two releases, the count goes 1, 2, 1, 0, and only the last
				// release closes.
				if (this.referenceCount == 0)
				{
					if (this.connection != null)
					{
						this.connection.Close();
						this.connection.Dispose();
						this.connection = null;
					}
					lock (SharedConnection.instances) SharedConnection.instances.Remove(this);
					LogUtils.Debug(this.databasePath + HiddenStrings.Get(18278));
				}
				else
				{
					LogUtils.Debug(this.databasePath + HiddenStrings.Get(18296));
				}
			}
		}

		public static SharedConnection FindByPath(string databasePath)
		{
			lock (SharedConnection.instances)
			{
				foreach (SharedConnection shared in SharedConnection.instances)
				{
					// This is an exact, case-sensitive match, and the first registered match wins.
					if (databasePath.Equals(shared.databasePath))
					{
						return shared;
					}
				}
			}
			return null;
		}

		private static List<SharedConnection> instances;

		private int referenceCount;

		private string databasePath;

		private SQLiteConnection connection;

		private object syncRoot;
	}
}
