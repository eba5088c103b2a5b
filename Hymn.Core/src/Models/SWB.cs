using System;

namespace Hymn.Models
{
	/// <summary>
	/// Book progress, e.g. FinishedNum 3 of Num 10; nothing enforces FinishedNum &lt;= Num.
	/// </summary>
	public class SWB
	{
		public string BookName { get; set; }
		public DateTime WordsTime { get; set; }
		/// <summary>
		/// 总数
		/// </summary>
		public int Num { get; set; }
		/// <summary>
		/// 完成数
		/// </summary>
		public int FinishedNum { get; set; }
	}
}
