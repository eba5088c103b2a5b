/*
 * Plain record holding an integer version code and a generation timestamp.
 */
using System;

namespace Hymn.Models.Offline
{
	public class Details
	{
		public int VersionCode { get; set; }
		public DateTime GenerateTime { get; set; }
	}
}
