using Newtonsoft.Json;

namespace RainClassroom
{
    /// <summary>
    /// The signed-in teacher: id, token, paper library and settings.
    /// </summary>
    public class RainUser
    {
        public int UserID { get; set; }
        public string Auth { get; set; }
        public PaperManager PM { get; } = new PaperManager();
        public PPTConfig PPT_Config_Data { get; set; } = new PPTConfig();

        private class InfoRet
        {
            public PPTConfig Settings { get; set; }
        }

        /// <summary>
        /// Makes the user with this id and token (signed in elsewhere) the active user and loads
        /// their settings from the server. False when the server refuses or can't be reached; the
        /// user then keeps the default settings.
        /// </summary>
        public static bool Load(int userId, string auth)
        {
            RainUser user = new RainUser { UserID = userId, Auth = auth };
            Globals.ThisAddIn.ActiveUser = user;
            CallRet ret = Utils.PostJSON("/api/user/info", new { user_id = userId, auth = auth });
            if (!ret.OK)
            {
                return false;
            }
            user.PPT_Config_Data = JsonConvert.DeserializeObject<InfoRet>(ret.Response).Settings;
            return true;
        }
    }

    /// <summary>
    /// The user's slide-show settings.
    /// </summary>
    public class PPTConfig
    {
        public bool problem_show_answer { get; set; }
        public bool show_user_profile { get; set; }
        public DanmuConfig DanmukuConfig { get; set; } = new DanmuConfig();
    }

    public class DanmuConfig
    {
        public double SpeedRatio { get; set; } = 1;
    }
}
