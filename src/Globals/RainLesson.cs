using Newtonsoft.Json;

namespace RainClassroom
{
    /// <summary>
    /// The lesson that the slide show runs in.
    /// </summary>
    public class RainLesson
    {
        public int ID { get; set; }
        public bool DanmuOn { get; set; }
        public Rain.DanmuManager DM { get; private set; }
        public PostManager PM { get; private set; }
        public Rain.Problem.PieCResManager PCRM { get; set; }
        public QRCodeVM QRCVM { get; private set; }

        public RainLesson(int id)
        {
            ID = id;
            DM = new Rain.DanmuManager();
            PM = new PostManager(id);
            QRCVM = new QRCodeVM();
        }

        private class InfoRet
        {
            public bool DanmuOn { get; set; }
            public string InviteCode { get; set; }
            public string JoinUrl { get; set; }
        }

        /// <summary>
        /// Loads the lesson (comment switch, invite code, join address) from the server; null when
        /// it can't be had.
        /// </summary>
        public static RainLesson Load(int id)
        {
            CallRet ret = Utils.PostJSON("/api/lesson/info", new { lesson_id = id });
            if (!ret.OK)
            {
                return null;
            }
            InfoRet info = JsonConvert.DeserializeObject<InfoRet>(ret.Response);
            RainLesson lesson = new RainLesson(id) { DanmuOn = info.DanmuOn };
            lesson.QRCVM.InviteCode = info.InviteCode;
            lesson.QRCVM.JoinUrl = info.JoinUrl;
            return lesson;
        }
    }
}
