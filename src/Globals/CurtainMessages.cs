using System;
using Newtonsoft.Json.Linq;
using RainClassroom.Globals;

namespace RainClassroom
{
    /// <summary>
    /// The curtain's methods that the teacher's phone drives through the server. DanmakuCurtain
    /// implements it; the mapping below needs no WPF.
    /// </summary>
    public interface ICurtainCalls
    {
        void Shoot(string text);
        void ShowDanmuStill(int lessonid, int danmuid, string danmu, int msgid);
        void ShowPost(int lessonid, int postid, bool showProfile);
        void PostSend(int lessonid, int postid, bool issend);
        void SubjQuesReplySend(int lessonid, int spid, bool issend);
        void ShowSubjQuesReply(int lessonid, int spid, int msgid, bool showProfile);
        void RollStop(int lessonid, int? msgid, int uid, long dt);
        void ShowRollCallStart(int lessonid, int? msgid);
        void ShowRollCallReady(int num);
        bool RollCallOpen { get; }
        void SetProblemTime(bool isSend, DateTime? endTime, DateTime? startTime);
        void QuizSent();
        void QuizCollected();
        void ShowAnswer(bool show);
        void ShowProfile(bool show);
        void HideAll(bool wsSend);
        void DanmuSwitch(bool danmuOn);
        void ShowLaserTip();
        void DoControlAction(string tag);
        void DrawStrokes(Rain.Drawing.StrokeS data, double dev_width, double dev_height);
    }

    /// <summary>
    /// Maps a received message ("op" and its fields) to its curtain call. The ops without a
    /// lessonid field are for the active lesson; times are UTC; unknown ops are ignored.
    /// </summary>
    public static class CurtainMessages
    {
        public static void Dispatch(JObject m, ICurtainCalls curtain)
        {
            switch ((string)m["op"])
            {
                case "newdanmu":
                    curtain.Shoot((string)m["text"]);
                    break;
                case "showdanmu":
                    curtain.ShowDanmuStill((int)m["lessonid"], (int)m["danmuid"], (string)m["text"], (int)m["msgid"]);
                    break;
                case "showpost":
                    curtain.ShowPost((int)m["lessonid"], (int)m["postid"], (bool)m["showprofile"]);
                    break;
                // A post or reply sent to the class, by the phone or by the add-in (SendPost, SendSubjReply).
                case "sendpost":
                    curtain.PostSend(ThisAddIn.ActiveLesson.ID, (int)m["postid"], true);
                    break;
                case "sendsproblem":
                    curtain.SubjQuesReplySend(ThisAddIn.ActiveLesson.ID, (int)m["replyid"], true);
                    break;
                case "showsubjreply":
                    curtain.ShowSubjQuesReply((int)m["lessonid"], (int)m["spid"], (int)m["msgid"], (bool)m["showprofile"]);
                    break;
                case "rollstop":
                    curtain.RollStop(ThisAddIn.ActiveLesson.ID, (int?)m["msgid"], (int)m["uid"], (long?)m["dt"] ?? 0);
                    break;
                case "rollcallstart":
                    // The roll-call panel is opened first when it isn't open; with nobody in class it stays on the not-ready panel.
                    if (!curtain.RollCallOpen)
                    {
                        curtain.ShowRollCallReady(ThisAddIn.Participations.Count);
                    }
                    if (ThisAddIn.Participations.Count > 0)
                    {
                        curtain.ShowRollCallStart((int)m["lessonid"], (int?)m["msgid"]);
                    }
                    break;
                case "problemtime":
                    curtain.SetProblemTime((bool)m["issend"], ((DateTime?)m["endtime"])?.ToUniversalTime(), ((DateTime?)m["starttime"])?.ToUniversalTime());
                    break;
                case "quizsent":
                    curtain.QuizSent();
                    break;
                case "quizcollected":
                    curtain.QuizCollected();
                    break;
                case "showanswer":
                    curtain.ShowAnswer((bool)m["show"]);
                    break;
                case "showprofile":
                    curtain.ShowProfile((bool)m["show"]);
                    break;
                case "hideall":
                    // The phone asked for it, so no close notice goes back.
                    curtain.HideAll(false);
                    break;
                case "danmuswitch":
                    ThisAddIn.ActiveLesson.DanmuOn = (bool)m["on"];
                    curtain.DanmuSwitch((bool)m["on"]);
                    break;
                case "lasertip":
                    curtain.ShowLaserTip();
                    break;
                case "controlaction":
                    curtain.DoControlAction((string)m["action"]);
                    break;
                case "strokes":
                    curtain.DrawStrokes(m.ToObject<Rain.Drawing.StrokeS>(), (double)m["dev_width"], (double)m["dev_height"]);
                    break;
            }
        }
    }
}
