/*
 * Keeps the user's favourite hymns and the collections they are sorted into, and fills the
 * observable lists that a view binds to. The favourites live in one static list that every
 * instance shares. GetFavoriteImages or Reload refills that list, and ShowFavorite turns the
 * entries for one collection and one filter into HymnSong items in FavoriteSource. SetFavorite and
 * DeleteCollection change the list only after their server call succeeds. Collections after the
 * two local entries come from the server or from a saved JSON setting. Each server call counts as
 * successful when ActionResult.Msg is empty, and the fetch and collection methods return that Msg
 * to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.Utils;
using Newtonsoft.Json;
using RestSharp;

namespace Hymn.ViewModels
{
    /// <summary>
    /// 最爱
    /// </summary>
    public class FavoriteViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so every FavoriteViewModel reads and changes the same favourites. Clearing or
        /// sorting it in one instance affects all the others.
        /// </summary>
        private static List<FavoriteImage> mFavoriteImages = new List<FavoriteImage>();

        //最爱Image Collection
        public ObservableCollection<ImageCollection> ImageCollections { get; private set; }
        
        //最爱Source
        public ObservableCollection<HymnSong> FavoriteSource { get; private set; }

        //推薦Source
        public ObservableCollection<Recommended> RecommendedSource { get; private set; }

        //最热門Source
        public ObservableCollection<ImageCore> HottestSource { get; private set; }

        /// <summary>
        /// Holds the last filter passed to ShowFavorite, so a later GetFavoriteImages can apply it
        /// again.
        /// </summary>
        private string mFilterKey;

        public FavoriteViewModel()
        {
            // The two local collections stay first: Id -1 shows all favourites, Id 0 those in no collection.
            ImageCollections = new ObservableCollection<ImageCollection>
            {
                new ImageCollection { Id = -1, Name = "全部" },
                new ImageCollection { Id = 0, Name = "未分类" }
            };
            FavoriteSource = new ObservableCollection<HymnSong>();
            RecommendedSource = new ObservableCollection<Recommended>();
            HottestSource = new ObservableCollection<ImageCore>();
        }

        /// <summary>
        /// Restores the collections first and then the favourites from two user settings. An empty
        /// or missing setting leaves that part as it is.
        /// </summary>
        private void LoadSettings()
        {
            string s = OptionHelper.ReadString(OptionHelper.SEC_USER_SETTING, "FavoriteImageCollection", "");
            if (!string.IsNullOrEmpty(s))
            {
                LoadImageCollections(s);
            }
            s = OptionHelper.ReadString(OptionHelper.SEC_USER_SETTING, "FavoriteImages", "");
            if (!string.IsNullOrEmpty(s))
            {
                LoadImages(s);
            }
        }

        private void LoadImageCollections(string s)
        {
            try
            {
                // Walks backwards from the end and stops at index 2, so the "all" and
                // "unclassified" entries stay at the front. If the JSON then fails to parse, the
                // error is logged and only those two entries remain.
                for (int i = ImageCollections.Count - 1; i >= 2; i--)
                {
                    ImageCollections.RemoveAt(i);
                }
                List<ImageCollection> list = JsonConvert.DeserializeObject<List<ImageCollection>>(s);
                foreach (ImageCollection ic in list)
                {
                    ImageCollections.Add(ic);
                }
            }
            catch (Exception ex)
            {
                LogUtils.Error("LoadImageCollections", ex);
            }
        }
        private void LoadImages(string s)
        {
            try
            {
                // The shared list is emptied before parsing. A parse failure therefore leaves it
                // empty or partly filled, and the exception is only logged.
                mFavoriteImages.Clear();
                List<FavoriteImage> list = JsonConvert.DeserializeObject<List<FavoriteImage>>(s);
                foreach (FavoriteImage fi in list)
                {
                    if (string.IsNullOrEmpty(fi.ImageCode))
                    {
                        mFavoriteImages.Add(fi);
                        continue;
                    }
                    // An ImageCode with exactly two parts, such as "BookA|12", sets BookName to
                    // "BookA". Codes with any other number of parts keep the BookName from the
                    // JSON.
                    string[] arr = fi.ImageCode.Split('|');
                    if (arr.Length == 2)
                    {
                        fi.BookName = arr[0];
                    }
                    mFavoriteImages.Add(fi);
                }
            }
            catch (Exception ex)
            {
                LogUtils.Error("LoadImages", ex);
            }
        }

        private async void CheckImageCollections()
        {
            // Without a login name nothing is removed or fetched, so the collection list stays
            // unchanged.
            if (string.IsNullOrEmpty(Global.LoginName)) return;
            // Drops only server collections (Id above 0) before refetching, keeping the local -1
            // and 0 entries. It counts down so RemoveAt does not skip items.
            for (int i = ImageCollections.Count - 1; i >= 0; i--)
            {
                if (ImageCollections[i].Id > 0)
                {
                    ImageCollections.RemoveAt(i);
                }
            }
            RestRequest request = NewRestRequest("api/listicde", Method.GET);
            request.AddHeader("LoginName", Global.LoginName);
            // The method is async void, so Reload goes on at once. The server collections arrive
            // in ImageCollections whenever this request completes.
            ActionResult r = await ExecuteAsync(request, null);
            if (string.IsNullOrEmpty(r.Msg))
            {
                List<ImageCollection> list = JsonConvert.DeserializeObject<List<ImageCollection>>(r.Result.ToString());
                foreach (ImageCollection ic in list)
                {
                    ImageCollections.Add(ic);
                }
            }
        }

        public void GetFavoriteImages(ImageCollection imageCollection)
        {
            // Clear empties the list on its first pass, so the loop body runs at most once.
            while (mFavoriteImages.Count > 0)
            {
                mFavoriteImages.Clear();
            }

            var list = FavoriteImage.Load();
            foreach (FavoriteImage fi in list)
            {
                mFavoriteImages.Add(fi);
            }
            // Reuses the last filter text stored in mFilterKey, so reloading keeps the user's
            // current filter.
            ShowFavorite(imageCollection, mFilterKey);
        }

        public void ShowFavorite(ImageCollection ic, string filterKey)
        {
            // The filter is stored even when ic is null, so it still applies on the next reload.
            mFilterKey = filterKey;

            if (ic == null)
            {
                return;
            }

            FavoriteSource.Clear();
            // Any non-zero order setting sorts the shared list in place, newest LocalTime first.
            // This also changes the order FindFavorite searches. Zero keeps the stored order.
            if (Settings.FavoriteOrder != 0)
            {
                mFavoriteImages.Sort((a, b) => b.LocalTime - a.LocalTime);
            }
            foreach (FavoriteImage favorite in mFavoriteImages)
            {
                // Id -1 matches every favourite. Any other Id, including 0, matches only
                // favourites with that CollectionId.
                if (ic.Id != -1)
                {
                    if (favorite.CollectionId != ic.Id) continue;
                }
                // Favourites whose book is not known locally are left out of the display but stay
                // in the list.
                if (Book.FindByName(favorite.BookName) == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(filterKey))
                {
                    // A substring match on the name, which is case-sensitive under
                    // string.Contains.
                    if (!favorite.Name.Contains(filterKey)) continue;
                }
                var song = new HymnSong();
                song.Id = favorite.ImageId;
                song.Name = favorite.Name;
                song.GId = favorite.GId;
                song.BId = favorite.BId;
                song.BookName = favorite.BookName;
                song.No = favorite.NO;
                song.MultiTag = favorite.MultiTag;
                song.IsAddendum = favorite.IsAddendum == 1;
                FavoriteSource.Add(song);
            }
        }
        
        //获取推薦Source
        public async Task<string> GetRecommended()
        {
            // Fetches only once: while the list has items, it returns "" without a request. An
            // empty or fully filtered result means the next call asks the server again.
            if (RecommendedSource.Count > 0) return "";
            RestRequest request = NewRestRequest("api/GetRecommended", Method.GET);
            ActionResult r = await ExecuteAsync(request, null);
            if (string.IsNullOrEmpty(r.Msg))
            {
                List<Recommended> list = JsonConvert.DeserializeObject<List<Recommended>>(r.Result.ToString());
                foreach (var recommended in list)
                {
                    if (Book.FindByName(recommended.BookName) == null) continue;
                    RecommendedSource.Add(recommended);
                }
            }
            return r.Msg;
        }

        //获取热门Source
        public async Task<string> GetHottest()
        {
            // Uses the same fetch-once rule as GetRecommended, and drops images whose book cannot
            // be found locally.
            if (HottestSource.Count > 0) return "";
            RestRequest request = NewRestRequest("api/GetHottest", Method.GET);
            ActionResult r = await ExecuteAsync(request, null);
            if (string.IsNullOrEmpty(r.Msg))
            {
                List<ImageCore> list = JsonConvert.DeserializeObject<List<ImageCore>>(r.Result.ToString());
                foreach (ImageCore image in list)
                {
                    if (Book.FindByName(image.BookName) == null) continue;
                    HottestSource.Add(image);
                }
            }
            return r.Msg;
        }

        public void Reload()
        {
            while (mFavoriteImages.Count > 0) mFavoriteImages.Clear();
            CheckImageCollections();
            // The callback uses ImageCollections[0], which is the "all" entry while the two local
            // collections stay first. It is unrelated to the CheckImageCollections request started
            // just before, which may still be running.
            Personal.Default.CheckImagesOnline(0, (s) => { this.GetFavoriteImages(this.ImageCollections[0]); });
        }

        public bool IsFavorite(HymnSong song)
        {
            return FindFavorite(song) != null;
        }

        public FavoriteImage FindFavorite(HymnSong song)
        {
            foreach (FavoriteImage favorite in mFavoriteImages)
            {
                // A song without a positive Id is matched by its ImageCode. Otherwise it is
                // matched by ImageId. The first match in list order wins.
                if (song.Id <= 0)
                {
                    if (song.ImageCode.Equals(favorite.ImageCode))
                    {
                        return favorite;
                    }
                }
                else
                {
                    if (favorite.ImageId == song.Id)
                    {
                        return favorite;
                    }
                }
            }
            return null;
        }

        public async Task<string> SetFavorite(HymnSong song, ImageCollection ic)
        {
            string ret = "";
            if (IsFavorite(song))
            {
                // If the server refuses, the method returns "" and nothing changes locally. A
                // caller gets "" both on failure and whenever no message is shown.
                if (!await Personal.Default.DeleteFavorite(song)) return "";
                var fi = FindFavorite(song);
                mFavoriteImages.Remove(fi);
                // Removes the song from the visible list as well, so the current view updates
                // without another ShowFavorite.
                FavoriteSource.Remove(song);
                ret = $"{song.Name} 已到移除!";
            }
            else
            {
                int collectionId = 0;
                // Only a real server collection (Id above 0) is passed on. A null, "all" or
                // "unclassified" selection is stored as 0.
                if (ic != null && ic.Id > 0) collectionId = ic.Id;
                if (!await Personal.Default.AddFavorite(song, collectionId)) return "";

                var fi = new FavoriteImage();
                fi.ImageId = song.Id;
                fi.Name = song.Name;
                fi.BookName = song.BookName;
                fi.NO = song.No;
                fi.MultiTag = song.MultiTag;
                fi.IsAddendum = song.IsAddendum ? 1:0;
                fi.GId = song.GId;
                fi.BId = song.BId;
                // A song with a server Id is found by ImageId later, so its ImageCode is stored
                // empty. Songs without an Id keep their code, which FindFavorite then matches on.
                fi.ImageCode = song.Id > 0 ? "" : song.ImageCode;
                // As stored: "all" (-1) puts it in no collection.
                fi.CollectionId = collectionId;
                mFavoriteImages.Add(fi);
                FavoriteSource.Add(song);
                ret = $"{song.Name} 已加入最爱!";
            }
            return ret;
        }

        public async Task<string> UpdateCollection(ImageCollection collection)
        {
            // The login name travels inside the JSON body here, while the other requests send it
            // as a header.
            collection.LoginName = Global.LoginName;
            RestRequest request = NewRestRequest("api/updateicd", Method.POST);
            request.AddJsonBody(collection);
            ActionResult r = await ExecuteAsync(request, null);
            if (string.IsNullOrEmpty(r.Msg))
            {
                ImageCollection ic = JsonConvert.DeserializeObject<ImageCollection>(r.Result.ToString());
                // Id 0 marks a new collection. The server's reply supplies the real Id, and the
                // object is then appended.
                if (collection.Id == 0)
                {
                    collection.Id = ic.Id;
                    ImageCollections.Add(collection);
                }
                else
                {
                    // An edit copies Name and Remark onto the entry already in the list and calls
                    // Refresh on it, in case it is a different instance from the one passed in.
                    foreach (ImageCollection existing in ImageCollections)
                    {
                        if (existing.Id != collection.Id) continue;
                        existing.Name = collection.Name;
                        existing.Remark = collection.Remark;
                        existing.Refresh();
                        break;
                    }
                }
            }
            return r.Msg;
        }

        #region ImageCollectionWindow
        /// <summary>
        /// What ImageCollection.StoreDataAsync stores a new collection through (UpdateCollection).
        /// </summary>
        public FavoriteViewModel Token => this;

        /// <summary>
        /// StoreDataAsync's UpdateCollection has added the new collection already.
        /// </summary>
        public void AddItem(ImageCollection collection)
        {
            // The Contains check prevents a second copy when UpdateCollection has already appended
            // this instance.
            if (!ImageCollections.Contains(collection)) ImageCollections.Add(collection);
        }

        /// <summary>
        /// The window does not wait: a failure is only logged.
        /// </summary>
        public async void UpdateItem(ImageCollection collection)
        {
            string msg = await UpdateCollection(collection);
            if (!string.IsNullOrEmpty(msg)) LogUtils.Warn("UpdateItem: " + msg);
        }
        #endregion

        public async Task<string> DeleteCollection(ImageCollection ic)
        {
            RestRequest request = NewRestRequest("api/delicd", Method.POST);
            request.AddHeader("LoginName", Global.LoginName);
            request.AddHeader("CollectionId", ic.Id.ToString());
            ActionResult r = await ExecuteAsync(request, null);
            if (string.IsNullOrEmpty(r.Msg))
            {
                // Runs only after the server deletes the collection. It counts down so RemoveAt
                // does not skip entries. FavoriteSource is not rebuilt here.
                for (int i = mFavoriteImages.Count - 1; i >= 0; i--)
                {
                    if (mFavoriteImages[i].CollectionId == ic.Id)
                    {
                        mFavoriteImages.RemoveAt(i);
                    }
                }
                ImageCollections.Remove(ic);
            }
            return r.Msg;
        }
    }
}
