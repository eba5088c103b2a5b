/*
 * Fetches every song list from a REST endpoint into AllLists and exposes a filtered copy in
 * SongLists. GetSongListAsync clears and refills AllLists, then calls Refresh with an empty key so
 * all lists show. Upload posts a JPEG cover for one list and stores the returned image id on it.
 */
using Newtonsoft.Json;
using RestSharp;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
namespace Hymn.ViewModels
{
	public class FrontCoverViewModel : BaseViewModel
	{
		public List<Models.SongList> AllLists { get; private set; }
		public ObservableCollection<Models.SongList> SongLists { get; private set; }

		public FrontCoverViewModel()
		{
			AllLists = new List<Models.SongList>();
			SongLists = new ObservableCollection<Models.SongList>();
		}

		public async Task<string> GetSongListAsync()
		{
			AllLists.Clear();
			var restRequest = NewRestRequest("SongListApi/GetAll", Method.GET);
			restRequest.AddHeader("Authorization", Global.LoginName);
			var result = await ExecuteAsync(restRequest, null);
			// An empty Msg means success. On failure AllLists stays empty, but Refresh still runs
			// and so clears SongLists.
			if (string.IsNullOrEmpty(result.Msg))
			{
				foreach (var item in JsonConvert.DeserializeObject<List<Models.SongList>>(result.Result.ToString()))
				{
					AllLists.Add(item);
				}
			}
			Refresh("");
			return result.Msg;
		}

		public void Refresh(string searchKey)
		{
			SongLists.Clear();
			foreach (var songList in AllLists)
			{
				// Matching is a case-sensitive substring test on Name. An empty or null key keeps
				// every list.
				if (string.IsNullOrEmpty(searchKey) || songList.Name.Contains(searchKey))
				{
					SongLists.Add(songList);
				}
			}
		}

		public async Task<ActionResult> Upload(Models.SongList songList, byte[] bytes)
		{
			var restRequest = NewRestRequest($"SongListApi/UploadCover/{songList.Id}", Method.POST);
			restRequest.AddFile("file", bytes, songList.Name + ".jpg", "image/jpeg");
			restRequest.AddHeader("Authorization", Global.LoginName);
			var result = await ExecuteAsync(restRequest, null);
			if (string.IsNullOrEmpty(result.Msg))
			{
				// int.Parse throws if the result text is not an integer.
				songList.ImageId = int.Parse(result.Result.ToString());
			}
			return result;
		}
	}
}
