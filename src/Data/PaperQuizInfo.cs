using System;
using System.Globalization;

namespace RainClassroom
{
    /// <summary>
    /// An entry of the paper library: a folder, a paper, or a quiz sent from a paper.
    /// </summary>
    public class PaperQuizInfo : Rain.Data.NotifyBase
    {
        private string _cdTime;

        public bool IsFolder { get; set; }
        public bool IsPaper { get; set; }
        public bool IsCollected { get; set; }
        public int Direct_id { get; set; }
        public int Paper_id { get; set; }
        public int Quiz_id { get; set; }
        public string Title { get; set; }
        /// <summary>The server's publish time of a quiz, "yyyy-MM-dd HH:mm:ss".</summary>
        public string PublishTime { get; set; }

        public DateTime LocalPublishTime
        {
            get
            {
                DateTime t;
                return DateTime.TryParseExact(PublishTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : DateTime.Now;
            }
        }

        /// <summary>Time since the quiz was sent, as the list shows it.</summary>
        public string CDTime
        {
            get { return _cdTime; }
            set { Set(ref _cdTime, value); }
        }
    }
}
