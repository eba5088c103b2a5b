namespace Hymn.Libs
{
    /// <summary>
    /// The update prompt's settings, kept in Options.xml through OptionHelper: a change is held here
    /// until CommitSettings writes it.
    /// </summary>
    public class SettingManager
    {
        public static SettingManager Instance { get; } = new SettingManager();

        /// <summary>
        /// The UpdateUrl of the release the user chose to skip.
        /// </summary>
        public string PrevIgnoredUrl { get; set; } = OptionHelper.ReadString(nameof(Settings), nameof(PrevIgnoredUrl), "");

        public void CommitSettings()
        {
            OptionHelper.WriteString(nameof(Settings), nameof(PrevIgnoredUrl), PrevIgnoredUrl);
        }
    }
}
