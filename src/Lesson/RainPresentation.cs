using System.Collections.Generic;
using Newtonsoft.Json;

namespace RainClassroom
{
    /// <summary>
    /// The lesson's presentation as the server knows it: its slides and their problems.
    /// </summary>
    public class RainPresentation
    {
        public int PresentationID { get; set; }
        public List<Lesson.Slide> Slides { get; set; } = new List<Lesson.Slide>();

        /// <summary>Loads the presentation of the lesson; null when it can't be had.</summary>
        public static RainPresentation Load(int lessonId)
        {
            CallRet ret = Utils.PostJSON("/api/lesson/presentation", new { lesson_id = lessonId });
            return ret.OK ? JsonConvert.DeserializeObject<RainPresentation>(ret.Response) : null;
        }
    }
}
