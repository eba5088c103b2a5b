namespace Hymn
{
    /// <summary>
    /// The file server's two switches as the transfer view sets them: kept for the next server
    /// started (HttpServer takes them in its constructor) and passed on to the last one made.
    /// </summary>
    public class TransferManager
    {
        public static TransferManager Shared { get; } = new TransferManager();

        private bool _acceptPost;
        private bool _ignoreWhenExists;

        internal HttpServer Server { get; set; }

        public bool AcceptPost
        {
            get => _acceptPost;
            set
            {
                _acceptPost = value;
                if (Server != null) Server.AcceptPost = value;
            }
        }

        public bool IgnoreWhenExists
        {
            get => _ignoreWhenExists;
            set
            {
                _ignoreWhenExists = value;
                if (Server != null) Server.IgnoreExist = value;
            }
        }
    }
}
