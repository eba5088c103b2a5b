/*
 * Orders songs by NumberOfStrokes ascending, breaking ties as the book order does: main songs
 * before addendum ones, then by No, then by MultiTag.
 */
using Hymn.Models;
using System.Collections.Generic;

namespace Hymn
{
    /// <summary>
    /// 按笔画排序
    /// </summary>
    public class StrokeComparer : IComparer<HymnSong>
    {
        public int Compare(HymnSong song1, HymnSong song2)
        {
            if (song1.NumberOfStrokes == song2.NumberOfStrokes)
            {
                if (song1.IsAddendum != song2.IsAddendum)
                    return song1.IsAddendum ? 1 : -1;

                if (song1.No == song2.No)
                    return song1.MultiTag.CompareTo(song2.MultiTag);

                return song1.No > song2.No ? 1 : -1;
            }
            else
                return song1.NumberOfStrokes > song2.NumberOfStrokes ? 1 : -1;
        }
    }
}
