/*
 * Plain SQLite row record with a book id, a favourite flag, a sort position and a timestamp stored
 * in column ts.
 */
using SQLite;
using Hymn.Utils;

namespace Hymn.Models {
    public class FavoriteBook {
        public int BookId { get; set; }
        public int IsFavorite { get; set; }
        public int OrderIndex { get; set; }

        [Column("ts")]
        public int Timestamp { get; set; }
    }
}
