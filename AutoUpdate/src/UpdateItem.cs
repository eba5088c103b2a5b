/*
 * Holds one update entry: three paths, a download URL and an MD5 value, all settable strings.
 */
namespace AutoUpdate
{
    class UpdateItem
    {
        public string Path { get; set; }
        public string DestPath { get; set; }
        public string BackupPath { get; set; }
        public string Url { get; set; }
        public string Md5 { get; set; }
    }
}
