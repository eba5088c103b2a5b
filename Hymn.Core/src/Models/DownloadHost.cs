/*
 * Describes a download host by URL, group, type, ping time, error count and response time, and
 * keeps a rolling average of its latest five speed readings. Assigning Speed writes into a
 * five-slot ring and recomputes AVGSpeed over every slot.
 */
#region using


using System;

using Newtonsoft.Json;

#endregion

namespace Hymn.Models
{
    public class DownloadHost
    {
        #region Property

        public string Url { get; set; }
        public int Group { get; set; }
        public string GroupName { get; set; }
        public int Type { get; set; }
        public DateTime PingTime { get; set; }

        private double speed;

        public double Speed
        {
            get { return speed; }
            set
            {
                // Incremented before use, so the first reading lands in slot 1.
                speedCount++;
                int len = speeds.Length;
                speeds[speedCount%len] = value;

                double sum = 0;
                int index = 0;
                while (index < len)
                {
                    sum += speeds[index];
                    index++;
                }

                // Empty slots count as zero: after one reading of 10, AVGSpeed is 10/5 = 2.
                AVGSpeed = sum/len;
                speed = value;
            }
        }

        double[] speeds = new double[5];
        int speedCount = 0;

        public double AVGSpeed { get; private set; }
        public int ErrorCount { get; set; }
        public int ResponseTime { get; set; }

        #endregion

        #region Method

        public override string ToString()
        {
            return Url;
        }

        #endregion
    }
}
