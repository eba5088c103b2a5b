namespace Hymn.Utils
{
    /// <summary>
    /// Pairs a display name with a value name, plus an arbitrary Tag object; holds no logic, so any
    /// member may be null.
    /// </summary>
    public class DataItem
    {
        //显示名称
        private string displayMenber;
        //值名称
        private string valueMenber;

        private object tag;
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayMenber
        {
            get { return displayMenber; }
            set { displayMenber = value; }
        }
        /// <summary>
        /// 值名称
        /// </summary>
        public string ValueMenber
        {
            get { return valueMenber; }
            set { valueMenber = value; }
        }

        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }
    }
}
