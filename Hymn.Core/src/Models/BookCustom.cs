/*
 * Settable-property data holder: a book id, a marked flag, an ordering number, a timestamp and a
 * login name.
 */
#region using


using Hymn.ServiceEngine.Models;
using Newtonsoft.Json;
using SQLite;

#endregion

namespace Hymn.Models
{
    public class BookCustom
    {
        public int BookId { get; set; }
        public bool IsMarked { get; set; }
        public int CustomOrder { get; set; }
        public long Timestamp { get; set; }
        public string LoginName { get; set; }
    }
}
