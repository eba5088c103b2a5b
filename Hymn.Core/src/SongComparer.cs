/*
 * Orders songs as in the book: main songs before addendum ones, then by No ascending, then by
 * MultiTag for songs that share a number.
 */
using Hymn.Models;
using System.Collections.Generic;

namespace Hymn
{
    /// <summary>
    /// 按书中顺序排序
    /// </summary>
    public class SongComparer : IComparer<HymnSong>
    {
        public int Compare(HymnSong song1, HymnSong song2)
        {
            if (song1.IsAddendum != song2.IsAddendum)
                return song1.IsAddendum ? 1 : -1;

            if (song1.No == song2.No)
                return song1.MultiTag.CompareTo(song2.MultiTag);

            return song1.No > song2.No ? 1 : -1;
        }
    }
}
