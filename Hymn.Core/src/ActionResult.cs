namespace Hymn
{
    /// <summary>
    /// 将Action的返回
    /// </summary>
    public class ActionResult
    {
        public const string RETCODE_UNKONWN = "-1";

        /// <summary>
        /// 返回代码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 返回结果
        /// 允许为空
        /// </summary>
        public object Result { get; set; }

        // The names the program's views use: success is an empty Msg.
        public string ErrorMessage => Msg;
        public string Response => Result?.ToString();
        public static implicit operator bool(ActionResult r) => string.IsNullOrEmpty(r.Msg);
    }
}
