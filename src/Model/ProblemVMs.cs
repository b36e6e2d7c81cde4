/*
 * Holds the state of the problem views: a countdown, a paper result, the quiz library's folder
 * position and the zoom of a column chart. Every setter goes through NotifyBase.Set and notifies
 * only on a real change. Times arrive here as strings that are already formatted; no timer,
 * parsing or formatting happens in these classes. The only derived value is QuizVM.InFolder,
 * computed from FolderLevel.
 */
using System;

namespace Rain.Data
{
    /// <summary>
    /// 习题倒计时。
    /// </summary>
    public class CountDownVM : NotifyBase
    {
        /// <summary>
        /// False until set, so a problem counts as untimed by default.
        /// </summary>
        private bool hasLimit;
        private bool ended;
        private string cdTime;
        /// <summary>
        /// Set by the caller; it is not worked out from CDTime, so the two must be kept in step
        /// outside this class.
        /// </summary>
        private bool almostEnd;
        /// <summary>
        /// Independent of Ended: a problem can be both sent and ended.
        /// </summary>
        private bool isSend;

        public bool HasLimit
        {
            get { return hasLimit; }
            set { Set(ref hasLimit, value); }
        }

        public bool Ended
        {
            get { return ended; }
            set { Set(ref ended, value); }
        }

        /// <summary>
        /// "mm:ss" 或 "hh:mm:ss"。
        /// </summary>
        public string CDTime
        {
            get { return cdTime; }
            set { Set(ref cdTime, value); }
        }

        public bool AlmostEnd
        {
            get { return almostEnd; }
            set { Set(ref almostEnd, value); }
        }

        public bool IsSend
        {
            get { return isSend; }
            set { Set(ref isSend, value); }
        }
    }

    /// <summary>
    /// 试卷（问卷）结果。
    /// </summary>
    public class PaperResVM : NotifyBase
    {
        private bool isCollected;
        /// <summary>
        /// Holds DateTime.MinValue until assigned. It is stored apart from the PublishTime string,
        /// and nothing here keeps the two in agreement.
        /// </summary>
        private DateTime localPublishTime;
        private string cdTime;
        /// <summary>
        /// A free string; no format is enforced.
        /// </summary>
        private string duration;
        private bool hasResult;
        /// <summary>
        /// Kept apart from HasResult, and nothing here stops both from being true.
        /// </summary>
        private bool noTurnin;
        private string deadline;
        private string publishTime;
        /// <summary>
        /// Setting Failed does not clear HasResult or any other flag.
        /// </summary>
        private bool failed;

        public bool IsCollected
        {
            get { return isCollected; }
            set { Set(ref isCollected, value); }
        }

        public DateTime LocalPublishTime
        {
            get { return localPublishTime; }
            set { Set(ref localPublishTime, value); }
        }

        public string CDTime
        {
            get { return cdTime; }
            set { Set(ref cdTime, value); }
        }

        public string Duration
        {
            get { return duration; }
            set { Set(ref duration, value); }
        }

        public bool HasResult
        {
            get { return hasResult; }
            set { Set(ref hasResult, value); }
        }

        public bool NoTurnin
        {
            get { return noTurnin; }
            set { Set(ref noTurnin, value); }
        }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss"。
        /// </summary>
        public string Deadline
        {
            get { return deadline; }
            set { Set(ref deadline, value); }
        }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss"。
        /// </summary>
        public string PublishTime
        {
            get { return publishTime; }
            set { Set(ref publishTime, value); }
        }

        public bool Failed
        {
            get { return failed; }
            set { Set(ref failed, value); }
        }
    }

    /// <summary>
    /// 试卷库的目录层级。
    /// </summary>
    public class QuizVM : NotifyBase
    {
        /// <summary>
        /// Level 0 is the library root; each level down is one more.
        /// </summary>
        private int folderLevel;
        /// <summary>
        /// Not changed by FolderLevel; when moving between folders the caller must set both values.
        /// </summary>
        private int upperID;

        public int FolderLevel
        {
            get { return folderLevel; }
            set
            {
                if (Set(ref folderLevel, value))
                {
                    // InFolder is raised on every real level change, even from 1 to 2 where its
                    // value stays true; the extra notice is harmless.
                    OnPropertyChanged("InFolder");
                }
            }
        }

        /// <summary>
        /// 在子目录中（显示返回上级按钮）。
        /// </summary>
        public bool InFolder
        {
            // For example, level 0 gives false and 1 or more gives true; a negative level would
            // also give false.
            get { return folderLevel > 0; }
        }

        public int UpperID
        {
            get { return upperID; }
            set { Set(ref upperID, value); }
        }
    }

    /// <summary>
    /// 柱状图的放大与平移。
    /// </summary>
    public class ColumnVM : NotifyBase
    {
        private bool zoomed;
        /// <summary>
        /// 1 means unzoomed. No method here resets the scale or the translation, and setting Zoomed
        /// to false leaves them as they are.
        /// </summary>
        private double zoomScale = 1d;
        private double translateX;
        private double translateY;

        public bool Zoomed
        {
            get { return zoomed; }
            set { Set(ref zoomed, value); }
        }

        public double ZoomScale
        {
            get { return zoomScale; }
            set { Set(ref zoomScale, value); }
        }

        public double TranslateX
        {
            get { return translateX; }
            set { Set(ref translateX, value); }
        }

        public double TranslateY
        {
            get { return translateY; }
            set { Set(ref translateY, value); }
        }
    }
}
