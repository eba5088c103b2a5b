/*
 * Plain record of song word content with editor and auditor names and accounts and an integer
 * state.
 */
namespace Hymn.Models
{
	public class SongWord
	{
		public int Id { get; set; }
		public string Content { get; set; }
		public string Editor { get; set; }
		public string EditorAccount { get; set; }
		public string Auditor { get; set; }
		public string AuditorAccount { get; set; }
		public int State { get; set; }
	}
}
