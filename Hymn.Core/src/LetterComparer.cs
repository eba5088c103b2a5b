/*
 * Orders songs by first letter, then main songs before addendum ones, then by No, then by
 * MultiTag.
 */
using Hymn.Models;
using System.Collections.Generic;

namespace Hymn
{
    /// <summary>
    /// 按字母排序
    /// </summary>
    public class LetterComparer : IComparer<HymnSong>
    {
        public int Compare(HymnSong song1, HymnSong song2)
        {
            // A null FirstLetter sorts before any letter, as string.CompareTo puts null first.
            if (song1.FirstLetter != null)
            {
                if (song1.FirstLetter.Equals(song2.FirstLetter))
                {
                    if (song1.IsAddendum != song2.IsAddendum)
                        return song1.IsAddendum ? 1 : -1;

                    if (song1.No == song2.No)
                        return song1.MultiTag.CompareTo(song2.MultiTag);

                    // The equal-No case is handled above, so only 1 or -1 remains.
                    return song1.No > song2.No ? 1 : -1;
                }

                return song1.FirstLetter.CompareTo(song2.FirstLetter);
            }

            // Two songs with null letters compare equal, without the tie-breaks used for matching
            // letters.
            return song2.FirstLetter == null ? 0 : -1;
        }
    }
}
