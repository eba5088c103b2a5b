namespace DiskPartitions
{
    /// <summary>
    /// A ready drive as RootWindow lists it: its root (Key) and its label with free space.
    /// </summary>
    public class PartitionInfo
    {
        public PartitionInfo(string key, string info)
        {
            this.Key = key;
            this.Info = info;
        }

        public string Key { get; private set; }

        public string Info { get; private set; }

        // The drive list has no template, so it shows each drive through ToString.
        public override string ToString()
        {
            return this.Key + " " + this.Info;
        }
    }
}
