using System;
using System.IO;
using System.Threading.Tasks;
using Hymn.Libs;
using Hymn.Utils;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// The release check after the load: the updater's manifest (from the stand-in's release folder)
    /// against the installed files, and Ignore as UpdateWindow does it.
    /// </summary>
    public class UpdateTests
    {
        [Fact]
        public async Task ReleaseIsOfferedWhileTheUpdaterWouldChangeAFileUntilSkipped()
        {
            string url = TestService.Url;
            Directory.CreateDirectory(HymnApi.UpdateServer.Release);
            string released = Path.Combine(HymnApi.UpdateServer.Release, "notes.txt");
            File.WriteAllText(released, Guid.NewGuid().ToString());
            string installed = Directory.CreateTempSubdirectory().FullName;
            string file = Path.Combine(installed, "notes.txt");

            // Missing, then the same file, then another MD5.
            var release = await AppUpdateHelper.CheckAsync(installed);
            Assert.StartsWith(url + "/update/release/", release.UpdateUrl);
            File.Copy(released, file);
            Assert.Null(await AppUpdateHelper.CheckAsync(installed));
            File.WriteAllText(file, "old");
            Assert.Equal(release.UpdateUrl, (await AppUpdateHelper.CheckAsync(installed)).UpdateUrl);

            SettingManager.Instance.PrevIgnoredUrl = AppUpdateHelper.ReleaseInfo.UpdateUrl;
            SettingManager.Instance.CommitSettings();
            Assert.Equal(release.UpdateUrl, OptionHelper.ReadString("Settings", "PrevIgnoredUrl", ""));
            Assert.Null(await AppUpdateHelper.CheckAsync(installed));
        }
    }
}
