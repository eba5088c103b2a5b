using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Directory = Hymn.Models.TransferModel.Directory;

namespace Hymn
{
    public enum ClientType { Client, Server }
}

namespace Hymn.ViewModels
{
    /// <summary>
    /// What the LAN transfer view binds and calls. Items shows All, which Connect (another machine's
    /// listing) or ListFiles (this machine's data folder) fills.
    /// </summary>
    public partial class TransferViewModel : PropertyChangedBase
    {
        private ObservableCollection<Item> _items = new ObservableCollection<Item>();
        private object _selectedItem;
        private string _serverHost, _ip, _serverMessage, _startStopContent = "启动服务";

        public TransferViewModel()
        {
            CurrentPort = OptionHelper.ReadInt(nameof(TransferViewModel), nameof(CurrentPort), HttpServer.DefaultPort);
            ClientTree = new Directory(new DirectoryInfo(ClientRoot), true);
            RemoteTree = RemoteRoot = CurrentTree = Directory.FromJToken(null);
        }

        public ObservableCollection<Item> Items
        {
            get => _items;
            private set { _items = value; OnPropertyChanged(); }
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set { _selectedItem = value; OnPropertyChanged(); }
        }

        public string ServerHost
        {
            get => _serverHost;
            set { _serverHost = value; OnPropertyChanged(); }
        }

        public string IP
        {
            get => _ip;
            set { _ip = value; OnPropertyChanged(); }
        }

        public string ServerMessage
        {
            get => _serverMessage;
            set { _serverMessage = value; OnPropertyChanged(); }
        }

        public string StartStopContent
        {
            get => _startStopContent;
            set { _startStopContent = value; OnPropertyChanged(); }
        }

        // The server's switches live in TransferManager, which hands them to the server.
        public bool AcceptPost
        {
            get => TransferManager.Shared.AcceptPost;
            set { TransferManager.Shared.AcceptPost = value; OnPropertyChanged(); }
        }

        public bool IgnoreWhenExists
        {
            get => TransferManager.Shared.IgnoreWhenExists;
            set { TransferManager.Shared.IgnoreWhenExists = value; OnPropertyChanged(); }
        }

        public int CurrentPort { get; set; }
        public int ServerPort { get; set; } = HttpServer.DefaultPort;
        public string CurrentHost { get; set; }
        public string ClientRoot => HttpServer.Root;
        public Directory ClientTree { get; set; }
        public Directory RemoteTree { get; set; }
        public Directory RemoteRoot { get; set; }
        public Directory CurrentTree { get; set; }
        // The folders from the root down to the one shown; SetButtons draws them.
        public List<string> LineItems { get; } = new List<string>();
        public bool Busy { get; private set; }
        public Comparison<object> Compare { get; set; }
        // A Visibility in the WPF build; object keeps this net10.0 library free of WPF types.
        public object RootPanelVisibility { get; set; }
        public double RootPanelWidth { get; set; }
        public ClientType ClientType => CurrentHost == null ? ClientType.Server : ClientType.Client;

        /// <summary>
        /// Lists the folder shown: another machine's once a host is given (download mode), else this one's.
        /// </summary>
        public async Task LoadData()
        {
            Busy = true;
            bool remote = !string.IsNullOrEmpty(ServerHost) && !Settings.Default.Transfer_Upload;
            if (CurrentTree == null) CurrentTree = Directory.FromJToken(null);
            var tree = remote ? CurrentTree : ClientTree;
            var list = await Task.Run(() => remote
                ? Connect($"http://{ServerHost}:{ServerPort}/{tree.HttpName}")
                : ListFiles(Path.Combine(ClientRoot, tree.LocalPath))) ?? new List<Item>();
            if (remote)
            {
                CurrentHost = ServerHost;
                RemoteTree = RemoteRoot = CurrentTree;
            }
            foreach (var item in list) item.IsDownload = remote;
            if (Compare != null) list.Sort((a, b) => Compare(a, b));
            Items = new ObservableCollection<Item>(list);
            LineItems.Clear();
            LineItems.AddRange(tree.LocalPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
            Busy = false;
        }

        /// <summary>
        /// Drops the selected line; true when it was still waiting or running.
        /// </summary>
        public bool RemoveItem()
        {
            if (!(SelectedItem is Item item)) return false;
            Items.Remove(item);
            SelectedItem = null;
            return !item.Downloaded;
        }

        public void Save()
        {
            OptionHelper.WriteInt(nameof(TransferViewModel), nameof(CurrentPort), CurrentPort);
        }

        public partial class Item : PropertyChangedBase
        {
            private bool _downloaded;

            public bool Downloaded
            {
                get => _downloaded;
                set { _downloaded = value; OnPropertyChanged(); }
            }

            public bool IsDownload { get; set; }
            public bool CouldDel { get; set; }
            // HttpServer.GetInfo's type of a folder.
            public bool IsDirectory => Type == "folder";
            // Path is relative to the data folder and starts with '/'.
            public string RHttpPath => Path;
            public string LocalPath => Path.TrimStart('/');
            public string LocalDirectory => System.IO.Path.GetDirectoryName(LocalPath) ?? "";
        }
    }
}
