/*
 * A simple name/value pair record keyed by an integer id, with no logic.
 */
namespace Hymn.Models
{
    public class Metadata
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
