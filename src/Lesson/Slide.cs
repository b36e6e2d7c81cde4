namespace RainClassroom.Lesson
{
    /// <summary>
    /// A slide of the presentation: its ids, its doubt count (shown in the thumbnails) and its problem.
    /// </summary>
    public class Slide : Rain.Data.NotifyBase
    {
        private int _doubtCount;

        public int SlideID { get; set; }
        /// <summary>1-based.</summary>
        public int SlideIndex { get; set; }
        public RainClassroom.Problem.RainProblem Problem { get; set; }

        public int Doubt_Count
        {
            get { return _doubtCount; }
            set { Set(ref _doubtCount, value); }
        }
    }
}
