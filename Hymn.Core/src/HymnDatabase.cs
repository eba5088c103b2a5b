using System.Collections.Generic;
using System.Linq;
using Hymn.Models;

namespace Hymn.Common
{
    /// <summary>
    /// The songs of the main window's current book by number, among its main songs or its
    /// addendum (NoWindow's choice by number).
    /// </summary>
    public class HymnDatabase
    {
        public static HymnDatabase Instance { get; } = new HymnDatabase();

        /// <summary>
        /// Set by the main window before it opens NoWindow.
        /// </summary>
        public Book Book { get; set; }

        /// <summary>
        /// The book's main songs, or its addendum songs, in book order.
        /// </summary>
        public List<HymnSong> GetHymnSongs(bool addendum)
        {
            return Book.Songs.Where(s => s.IsAddendum == addendum).ToList();
        }

        public int GetMaxPage(bool addendum)
        {
            return GetHymnSongs(addendum).Max(s => s.No);
        }

        /// <summary>
        /// The first song of that number (a number with tags a, b… has several), or null.
        /// </summary>
        public HymnSong GetHymnSongByPage(int no, bool addendum)
        {
            return GetHymnSongs(addendum).FirstOrDefault(s => s.No == no);
        }
    }
}
