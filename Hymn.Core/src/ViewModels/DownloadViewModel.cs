/*
 * Builds the list of downloadable books from the server, narrows it by a name filter, and
 * downloads the ticked formats of each visible book one file at a time. GetDownloadBooks fills All
 * and DownloadBooks, ShowDownload rebuilds DownloadBooks from All, and the public Download turns
 * DownloadBooks into a queue through InitDownloadSongList before fetching each entry with the
 * private Download. IsDownloading is shared state: the run sets it, and clearing it from outside
 * stops the run after the current file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.Utils;
using Newtonsoft.Json;
using RestSharp;

namespace Hymn.ViewModels
{
	public class DownloadViewModel : BaseViewModel
	{
		public ObservableCollection<DownloadBook> All { get; private set; }

		public ObservableCollection<DownloadBook> DownloadBooks { get; private set; }

		public bool IsDownloading { get; set; }

		#region DownloadView
		// DownloadView's names: files are written only during a run, and its filter box.
		public bool Writing { get { return IsDownloading; } }
		public DownloadViewModel CurrentDownload { get { return this; } }
		/// <summary>
		/// Write-only: assigning a value reruns the filter, so a bound text box narrows the list as
		/// it is typed into.
		/// </summary>
		public string SteamLink { set { ShowDownload (value); } }

		/// <summary>
		/// Ticks every format each listed book offers; files already on disk are skipped by the run.
		/// </summary>
		public void SelectAll ()
		{
			foreach (DownloadBook b in DownloadBooks) {
				b.PChecked = true;
				b.GChecked = b.IsGVisible;
				b.BChecked = b.IsBVisible;
			}
		}
		#endregion

		public DownloadViewModel ()
		{
			All = new ObservableCollection<DownloadBook> ();
			DownloadBooks = new ObservableCollection<DownloadBook> ();
			downloadSongs = new List<DownloadSong> ();
		}

		public async Task<String> GetDownloadBooks()
		{
			All.Clear ();
			DownloadBooks.Clear ();
			RestRequest request = NewRestRequest ("download/books");
			var result = await ExecuteAsync (request);
			// An empty Msg means success. On failure both lists stay empty, because they were
			// cleared above.
			if (String.IsNullOrEmpty (result.Msg)) {
				List<DownloadBook> books = JsonConvert.DeserializeObject<List<DownloadBook>> (result.Result.ToString());
				foreach (DownloadBook db in books) {
					All.Add (db);
					DownloadBooks.Add (db);
				}
			}
			return result.Msg;
		}

		private string lastFilterKey;

		public void ShowDownload (String filterKey)
		{
			lastFilterKey = filterKey;
			DownloadBooks.Clear ();
			foreach (DownloadBook item in All) {
				// A null or empty key shows every book. Otherwise the match is a case-sensitive
				// substring test on BookName.
				if (String.IsNullOrEmpty (filterKey) || item.BookName.Contains (filterKey)) {
					DownloadBooks.Add (item);
				}
			}
		}

		private List<DownloadSong> downloadSongs;

		private void InitDownloadSongList ()
		{
			downloadSongs.Clear ();
			// Reads the filtered DownloadBooks, not All, so only books visible under the current
			// filter are queued. A book with no local match from FindByName is skipped entirely.
			foreach (DownloadBook book in DownloadBooks) {
				Book b = Book.FindByName (book.BookName);
				if (b != null) {
					if (book.PChecked) {
						foreach (HymnSong song in b.Songs) {
							if (!string.IsNullOrEmpty (song.SongPath)) {
								FileInfo file = new FileInfo (song.SongPath);
								if (file.Exists) {
									// A file of the expected size counts as done. A file of any
									// other size is deleted and queued again.
									if (file.Length == song.FileSize)
										continue;
									else
										file.Delete ();
								}
							}
							DownloadSong ds = new DownloadSong ();
							ds.Song = song;
							ds.Tag = "p";
							ds.FilePath = song.DestImagePath;
							long timestamp = DateUtils.GetMyTimestamp ();
							// The URL token is four characters, taken from position 12 of the hash
							// of the timestamp, the salt text and the song id.
							string md5 = MD5.GetMd5String (String.Format ("{0}YOUR_URL_SALT{1}", timestamp, song.Id)).Substring (12, 4);
							ds.Url = String.Format ("download/song/{0}/{1}/{2}", song.Id, timestamp, md5);
							downloadSongs.Add (ds);
						}
					}
					if (book.GChecked) {
						foreach (HymnSong song in b.Songs) {
							// Songs without music are left out; one already on disk is skipped.
							string music = song.SearchMusicPath (true);
							if (!song.HasMP3 || File.Exists (music))
								continue;
							DownloadSong ds = new DownloadSong ();
							ds.Song = song;
							ds.Tag = "m";
							// The folder is the id divided by 1000 with integer division. For
							// example, GId 2345 is saved as music/2/2345.mp3.
							ds.FilePath = Path.Combine (Settings.RootPath, "music", (song.GId / 1000).ToString (), String.Format ("{0}.mp3", song.GId));
							long timestamp = DateUtils.GetMyTimestamp ();
							string md5 = MD5.GetMd5String (String.Format ("{0}YOUR_URL_SALT{1}", timestamp, song.GId)).Substring (12, 4);
							ds.Url = String.Format ("download/song_music/{0}/{1}/{2}", song.GId, timestamp, md5);
							downloadSongs.Add (ds);
						}
					}
					if (book.BChecked) {
						foreach (HymnSong song in b.Songs) {
							string music = song.SearchMusicPath (false);
							if (!song.HasMid || File.Exists (music))
								continue;
							DownloadSong ds = new DownloadSong ();
							ds.Song = song;
							ds.Tag = "b";
							// Same layout as the music path, keyed by BId: BId 1500 gives
							// music/1/1500.mp3.
							ds.FilePath = Path.Combine (Settings.RootPath, "music", (song.BId / 1000).ToString (), String.Format ("{0}.mp3", song.BId));
							long timestamp = DateUtils.GetMyTimestamp ();
							string md5 = MD5.GetMd5String (String.Format ("{0}YOUR_URL_SALT{1}", timestamp, song.BId)).Substring (12, 4);
							ds.Url = String.Format ("download/song_music/{0}/{1}/{2}", song.BId, timestamp, md5);
							downloadSongs.Add (ds);
						}
					}
				}
			}
		}

		private String Download (DownloadSong song)
		{
			String result = string.Empty;
			DownloadHost host = Hosts.Default.PDownloadHost;
			DateTime start = DateTime.Now;
			try {
				var request = NewRestRequest (song.Url);
				var client = new RestClient (host.Url);
				// Blocking call; the whole run is synchronous on the caller's thread.
				var response = client.Execute (request);
				// An error answer (404, 500) is not the file: "Fail" stops the run.
				if (!response.IsSuccessful)
					throw new Exception (String.Format ("下载失败 (Fail {0})：{1}", (int)response.StatusCode, song.Url));
				var bytes = response.RawBytes;
				// Speed is in KB per second. For example, 2048 bytes in 0.5 s gives 4.
				host.Speed = (bytes.Length / 1024d) / (DateTime.Now - start).TotalSeconds;
				result = FileUtils.Save (bytes, song.FilePath);
				// The tag chosen in InitDownloadSongList decides which song path records the saved
				// file.
				switch (song.Tag) {
				case "p":
					song.Song.SongPath = song.FilePath;
					break;
				case "b":
					song.Song.MidPath = song.FilePath;
					break;
				case "m":
					song.Song.MP3Path = song.FilePath;
					break;
				default:
					break;
				}
			} catch (Exception e) {
				// The error text, including the "Fail" text thrown above, is returned instead of
				// thrown, so the caller tests the returned string.
				result = e.Message;
				host.Speed = 0;
				LogUtils.Error ("Download", e);
			}
			return result;
		}

		/// <summary>
		/// 下载书本
		/// </summary>
		public void Download (Action<int, int, String> callback, Action<String> error)
		{
			InitDownloadSongList ();
			int n = downloadSongs.Count;
			IsDownloading = true;
			try {
				foreach (DownloadSong ds in downloadSongs) {
					if (Hosts.Default == null) {
						IsDownloading = false;
						if (error != null)
							error ("注意！程序未分配下载主机列表。");
						return;
					}
					DownloadHost host = Hosts.Default.PDownloadHost;
					if (string.IsNullOrEmpty (host.GroupName)) {
						// Prefixing "AA" and splitting on "AA" while dropping empty entries turns
						// "XAAY" into ["X","Y"]. Group 1 then selects "Y". An out-of-range Group
						// throws into the outer catch, which ends the run and reports the error.
						String[] groupNames = ("AA" + Hosts.Default.GroupNames).Split (new string[] { "AA" }, StringSplitOptions.RemoveEmptyEntries);
						// Group names are resolved once per host and cached in GroupName.
						host.GroupName = groupNames [host.Group];
					}
					String title = String.Format ("下载{1}：{0} {2}-{3} [{4} Kb/s ({5})] ", ds.Song.BookName, ds.Song.IsAddendum ? "(增补本)" : "", ds.Song.No, ds.Tag, (int)host.Speed, host.GroupName);
					if (callback != null)
						callback (downloadSongs.IndexOf (ds), n, title);
					try {
						var message = Download (ds);
						if (message.Contains ("Fail")) {
							IsDownloading = false;
							if (error != null)
								error (message);
							// Removes any partial file, so a later run does not skip it as already
							// present.
							FileUtils.DeleteFile (ds.FilePath);
							return;
						}
					} catch (Exception e) {
						LogUtils.Error ("下载", e);
					}
					// Lets outside code stop the run by clearing IsDownloading between files.
					if (!IsDownloading)
						return;
				}
				if (callback != null)
					callback (n, n, "下载完成...");
			} catch (Exception e) {
				if (error != null)
					error ("下载失败：" + e.Message);
			}
			// Reached after normal completion or the outer catch. The early returns clear the flag
			// themselves.
			IsDownloading = false;
		}
	}
}
