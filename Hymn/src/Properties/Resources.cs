namespace Hymn.Properties
{
    /// <summary>
    /// The program's message texts.
    /// </summary>
    public static class Resources
    {
        public const string AbortEdit = "放弃所做的修改？";
        public const string Prompt = "提示";
        public const string Downloading = "正在下载…";
        public const string TaskCanceled = "操作已取消";
        public const string HTTP_RequestException = "网络请求失败";
    }
}
