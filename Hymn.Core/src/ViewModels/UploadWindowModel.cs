/*
 * Wraps the server calls behind an upload screen. It lists the books a user may upload to, loads
 * that user's uploaded images for one book, and filters them locally. It also adds, replaces,
 * renames and deletes images, and uploads or deletes music. Every request carries
 * Global.LoginName. File uploads use a client built from Hosts.Default.UploadHost, while the other
 * calls pass null to ExecuteAsync. AllSongs holds the last loaded list and ShowSongs a filtered
 * view of it, so GetMyUploadImagesAsync must run before Refresh can show anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Hymn.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp.Serialization.Json;
using RestSharp;

namespace Hymn.ViewModels
{
	public class UploadWindowModel : BaseViewModel
	{
		public ObservableCollection<Book> Books
		{
			get; private set;
		} = new ObservableCollection<Book>();
		public ObservableCollection<HymnSong> AllSongs
		{
			get; private set;
		} = new ObservableCollection<HymnSong>();
		public ObservableCollection<HymnSong> ShowSongs
		{
			get; private set;
		} = new ObservableCollection<HymnSong>();
		public async Task<string> GetUploadBooksAsync()
		{
			// Cleared before the request, so a failed call leaves Books empty rather than showing
			// the previous list.
			Books.Clear();
			var request = NewRestRequest("api/CCM/GetUploadBooks", Method.GET);
			request.AddHeader("loginname", Global.LoginName);

			var result = await ExecuteAsync(request, null);
			// An empty Msg marks success; Result's text is then parsed as a JSON list of books,
			// and Msg is returned either way.
			if (string.IsNullOrEmpty(result.Msg))
			{
				var list = JsonConvert.DeserializeObject<List<Book>>(result.Result.ToString());
				foreach (var book in list)
				{
					Books.Add(book);
				}
			}
			return result.Msg;
		}

		public async Task<string> GetMyUploadImagesAsync(int bookId)
		{
			// Cleared first for the same reason as Books, so a failed load leaves AllSongs empty.
			AllSongs.Clear();
			var request = NewRestRequest("api/CCM/GetMyUploadImages", Method.GET);
			request.AddHeader("loginname", Global.LoginName);
			request.AddHeader("bookId", bookId.ToString());

			var result = await ExecuteAsync(request, null);
			if (string.IsNullOrEmpty(result.Msg))
			{
				var list = JsonConvert.DeserializeObject<List<HymnSong>>(result.Result.ToString());
				foreach (var song in list)
				{
					// Resolves BookName from the song's BookId before the song is added.
					song.BookName = Book.FindById(song.BookId).Name;
					AllSongs.Add(song);
				}
			}
			return result.Msg;
		}

		public void Refresh(string searchKey)
		{
			// Rebuilds ShowSongs from AllSongs each time, keeping AllSongs' order.
			ShowSongs.Clear();
			foreach (var song in AllSongs)
			{
				if (IsMatch(song, searchKey))
				{
					ShowSongs.Add(song);
				}
			}
		}
		bool IsMatch(HymnSong song, string searchKey)
		{
			// A null or empty key matches every song; otherwise it is a case-sensitive substring
			// test on Name or on the decimal No, so key "12" matches both No 12 and No 112.
			if (string.IsNullOrEmpty(searchKey) || song.Name.Contains(searchKey)
				|| song.No.ToString().Contains(searchKey))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 添加圖片
		/// </summary>
		public async Task<ActionResult> AddImage(Book book, string name, int no, string multiTag, bool isAddendum, byte[] bytes)
		{
			var request = NewRestRequest("api/CCM/AddImage", Method.POST);
			var parameters = new JObject();
			parameters.Add("loginname", Global.LoginName);
			parameters.Add("bookId", book.Id);
			parameters.Add("name", name);

			// For the book named "回應", no, multiTag and isAddendum are left out of the JSON, and
			// the no parameter is ignored.
			if (!book.Name.Equals("回應"))
			{
				parameters.Add("no", no);
				parameters.Add("multiTag", multiTag);
				parameters.Add("isAddendum", isAddendum ? 1 : 0);
			}
			// The parameters travel as a header after JsonToStr converts the JSON text, not as a
			// request body.
			request.AddHeader("jsonparam", JsonToStrConvertext.JsonToStr(parameters.ToString()));
			request.AddFile("file", bytes, $"{name}.jpg", "image/jpeg");
			return await ExecuteAsync(request, new RestClient(Hosts.Default.UploadHost));
		}

		public async Task<ActionResult> Upload(HymnSong song, byte[] bytes)
		{
			var request = NewRestRequest("api/CCM/UploadImage", Method.POST);
			request.AddHeader("loginname", Global.LoginName);
			request.AddHeader("imageId", song.Id.ToString());
			request.AddFile("file", bytes, song.Name + ".jpg", "image/jpeg");
			return await ExecuteAsync(request, new RestClient(Hosts.Default.UploadHost));
		}

		public ActionResult Rename(int imageId, string name)
		{
			var request = NewRestRequest("api/CCM/RenameImage", Method.POST);
			request.AddHeader("loginname", Global.LoginName);
			// Only Id and Name are set on the HymnSong sent as the JSON body.
			request.AddJsonBody(new HymnSong { Id = imageId, Name = name });
			// Unlike the other calls, this one runs synchronously through Execute.
			return Execute(request, null);
		}

		public async Task<ActionResult> DeleteMyImage(int imageId)
		{
			var request = NewRestRequest("api/CCM/DeleteMyImage", Method.POST);
			request.AddHeader("loginname", Global.LoginName);
			request.AddHeader("imageId", imageId.ToString());
			return await ExecuteAsync(request, null);
		}

		/// <summary>
		/// 上傳音樂
		/// </summary>
		public async Task<ActionResult> UploadMusic(HymnSong song, int type, byte[] bytes)
		{
			var request = NewRestRequest("api/CCM/UploadMusic", Method.POST);
			request.AddHeader("loginname", Global.LoginName);
			request.AddHeader("musicId", song.Id.ToString());
			// The type number is sent as header text alongside musicId.
			request.AddHeader("type", type.ToString());
			request.AddFile("file", bytes, song.Name + ".mp3", "audio/mp3");
			return await ExecuteAsync(request, new RestClient(Hosts.Default.UploadHost));
		}
		/// <summary>
		/// 刪除音樂
		/// </summary>
		public async Task<ActionResult> DeleteMyMusic(int musicId)
		{
			var request = NewRestRequest("api/CCM/DeleteMyMusic", Method.POST);
			request.AddHeader("loginname", Global.LoginName);
			request.AddHeader("musicId", musicId.ToString());
			return await ExecuteAsync(request, null);
		}
	}
}
