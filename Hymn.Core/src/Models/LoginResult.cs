using System;

namespace Hymn.Models
{
    /// <summary>
    /// Account of the signed-in user. Clone gives a copy whose scalar and string fields can be
    /// reassigned without touching the original.
    /// </summary>
    public class LoginResult
        : ICloneable
    {
        /// <summary>
        /// 用戶Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 登輸號
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// 密碼
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 用戶名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// qq
        /// </summary>
        public string QQ { get; set; }

        /// <summary>
        /// 電話
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// 電郵
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 餘額
        /// </summary>
        public float Money { get; set; }

        /// <summary>
        /// qq的數字系統id
        /// </summary>
        public string QQId { get; set; }

        /// <summary>
        /// Shallow copy via MemberwiseClone: every property is a value type or an immutable string,
        /// so the copy shares no mutable state with the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
