/*
 * A flat record joining image, name, number, tag and addendum fields with book and referrer
 * fields.
 */
namespace Hymn.Models
{
    public class Recommended
    {
        public int ImageId { get; set; }
        public string Name { get; set; }
        public int NO { get; set; }
        public string MultiTag { get; set; }
        public bool IsAddendum { get; set; }

        public int GId { get; set; }
        public int BId { get; set; }
        public string BookName { get; set; }

        public string ReferredBy { get; set; }
        /// <summary>
        /// Held as text, so no date format is enforced here.
        /// </summary>
        public string ReferredTime { get; set; }
    }
}
