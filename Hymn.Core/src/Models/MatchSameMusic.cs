/*
 * Property bag of an id, three related integer ids and a login name, with no logic.
 */
namespace Hymn.Models
{
    public class MatchSameMusic
    {
        public int Id { get; set; }
        public int DestImageId { get; set; }
        public int SrcImageId { get; set; }
        public int SrcMusicId { get; set; }
        public string LoginName { get; set; }
    }
}
