/*
 * Two data holders, each keeping its values in private fields behind get/set properties with no
 * checks or conversions, so any value, including null strings, is stored and returned unchanged.
 * AppConfig is a plain class with no serialization attributes. AppMessage is a data contract whose
 * serialized member names are fixed by DataMember attributes rather than by its C# property names.
 * Every accessor in both classes is marked NoInlining, so the JIT keeps each one as a real method
 * call instead of folding it into its caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Hymn.Models
{
    /// <summary>
    /// Holds one key/value entry together with integer ids, an update time and an integer
    /// timestamp; nothing in the class links UpdateTime to Timestamp, so callers must keep them
    /// consistent themselves.
    /// </summary>
    public class AppConfig
    {
        private int _id;
        private int _appId;
        private string _key;
        private string _value;
        /// <summary>
        /// Defaults to DateTime.MinValue until it is set, because it is a struct field with no
        /// initializer.
        /// </summary>
        private System.DateTime _updateTime;
        private int _timestamp;
        public int Id
        {
            // NoInlining applies only to this accessor, so each getter and setter below carries
            // its own copy of the attribute.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._id;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._id = value;
            }
        }
        public int AppId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._appId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._appId = value;
            }
        }
        public string Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._key;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._key = value;
            }
        }
        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._value = value;
            }
        }
        public DateTime UpdateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._updateTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._updateTime = value;
            }
        }
        public int Timestamp
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._timestamp;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._timestamp = value;
            }
        }
    }

    /// <summary>
    /// The DataContract attribute makes serialization opt-in, so only the six DataMember-marked
    /// properties are read or written, and the private backing fields are never serialized
    /// directly.
    /// </summary>
    [DataContract]
    public class AppMessage
    {
        private string _id;
        private bool _isEnabled;
        private string _title;
        private string _url;
        private string _button;
        private string _msg;
        /// <summary>
        /// The serialized name "id" differs from the property name Id, so renaming the property is
        /// harmless, but changing Name breaks compatibility with data already stored or sent under
        /// the old name.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._id;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._id = value;
            }
        }
        /// <summary>
        /// Appears as "enabled" rather than "isEnabled" in serialized form; when the member is
        /// absent from the input, the value stays false, the bool default.
        /// </summary>
        [DataMember(Name = "enabled")]
        public bool IsEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._isEnabled;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._isEnabled = value;
            }
        }
        [DataMember(Name = "title")]
        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._title;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._title = value;
            }
        }
        [DataMember(Name = "url")]
        public string Url
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._url;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._url = value;
            }
        }
        [DataMember(Name = "button")]
        public string Button
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._button;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._button = value;
            }
        }
        /// <summary>
        /// Serialized as "msg", the same short form as the property name.
        /// </summary>
        [DataMember(Name = "msg")]
        public string Msg
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._msg;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._msg = value;
            }
        }
    }
}
