using System.Collections.Generic;
using Newtonsoft.Json;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// One page of the lesson's comments, newest first.
    /// </summary>
    public class DanmuRet
    {
        public int Rest_num { get; private set; }

        private class Page
        {
            public List<DanmuInfo> Danmus { get; set; }
            public int Rest_num { get; set; }
        }

        /// <summary>
        /// Asks for the num newest comments with an id below fromId. Rest_num becomes the count
        /// of older comments left (0 when the call fails).
        /// </summary>
        public List<DanmuInfo> GetDanmuList(int fromId, int num)
        {
            Rest_num = 0;
            RainUser user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            CallRet ret = Utils.PostJSON("/api/lesson/danmu_list", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                lesson_id = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                from_id = fromId,
                num = num
            });
            if (!ret.OK)
            {
                return new List<DanmuInfo>();
            }
            Page page = JsonConvert.DeserializeObject<Page>(ret.Response);
            Rest_num = page.Rest_num;
            return page.Danmus;
        }
    }
}
