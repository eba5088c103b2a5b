/*
 * Holds an ordered list of value and display pairs. It also exposes the member names "ValueMenber"
 * and "DisplayMenber" as strings, so a list-bound control can be pointed at DataSource with them.
 */
using System;
using System.Collections.Generic;

namespace Hymn.Utils
{
    public class DataItemCollection
    {
        private List<DataItem> items = new List<DataItem>();

        public void Add(DataItem item)
        {
            this.items.Add(item);
        }

        public void Add(String valueMenber, String displayMenber)
        {
            items.Add(new DataItem { ValueMenber = valueMenber, DisplayMenber = displayMenber });
        }

        /// <summary>
        /// Scans the items in order with ordinal string equality on ValueMenber. A null key matches
        /// items whose ValueMenber is null.
        /// </summary>
        public Boolean ContainKey(string key)
        {
            var count = this.Count;
            for(var i=0;i<count;i++)
            {
                if (this.items[i].ValueMenber == key)
                    return true;
            }
            return false;
        }

        public int Count { get => items.Count; }

        public DataItem this[int index] {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Count-1.
            get => items[index];
        }

        /// <summary>
        /// Returns the live list, so changes made through it also change this collection.
        /// </summary>
        public List<DataItem> DataSource { get => items; }

        public string DisplayMenber { get => "DisplayMenber";  }

        public string ValueMenber { get => "ValueMenber"; }


    }
}
