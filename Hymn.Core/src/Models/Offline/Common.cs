/*
 * Plain record pairing an integer Id with string Content.
 */
namespace Hymn.Models.Offline
{
	public class Common
	{
		public int Id { get; set; }
		public string Content { get; set; }
	}
}
