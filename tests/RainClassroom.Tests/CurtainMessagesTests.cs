using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Rain.Drawing;
using Xunit;

namespace RainClassroom.Tests
{
    /// <summary>
    /// Each socket op must reach exactly one ICurtainCalls call with the message's fields as
    /// arguments.
    /// </summary>
    public class CurtainMessagesTests
    {
        /// <summary>Records each call as "Method arg arg ..." (dates as UTC "u").</summary>
        private class Curtain : ICurtainCalls
        {
            public List<string> Calls = new List<string>();
            private void Add(params object[] a) { Calls.Add(string.Join(" ", a)); }
            public void Shoot(string text) { Add("Shoot", text); }
            public void ShowDanmuStill(int lessonid, int danmuid, string danmu, int msgid) { Add("ShowDanmuStill", lessonid, danmuid, danmu, msgid); }
            public void ShowPost(int lessonid, int postid, bool showProfile) { Add("ShowPost", lessonid, postid, showProfile); }
            public void PostSend(int lessonid, int postid, bool issend) { Add("PostSend", lessonid, postid, issend); }
            public void SubjQuesReplySend(int lessonid, int spid, bool issend) { Add("SubjQuesReplySend", lessonid, spid, issend); }
            public void ShowSubjQuesReply(int lessonid, int spid, int msgid, bool showProfile) { Add("ShowSubjQuesReply", lessonid, spid, msgid, showProfile); }
            public void RollStop(int lessonid, int? msgid, int uid, long dt) { Add("RollStop", lessonid, msgid, uid, dt); }
            public void ShowRollCallStart(int lessonid, int? msgid) { Add("ShowRollCallStart", lessonid, msgid); }
            public void ShowRollCallReady(int num) { Add("ShowRollCallReady", num); }
            /// <summary>
            /// This recorder always reports the roll call as closed.
            /// </summary>
            public bool RollCallOpen { get { return false; } }
            public void SetProblemTime(bool isSend, DateTime? endTime, DateTime? startTime) { Add("SetProblemTime", isSend, endTime?.ToString("u"), startTime?.ToString("u")); }
            public void QuizSent() { Add("QuizSent"); }
            public void QuizCollected() { Add("QuizCollected"); }
            public void ShowAnswer(bool show) { Add("ShowAnswer", show); }
            public void ShowProfile(bool show) { Add("ShowProfile", show); }
            public void HideAll(bool wsSend) { Add("HideAll", wsSend); }
            public void DanmuSwitch(bool danmuOn) { Add("DanmuSwitch", danmuOn); }
            public void ShowLaserTip() { Add("ShowLaserTip"); }
            public void DoControlAction(string tag) { Add("DoControlAction", tag); }
            public void DrawStrokes(StrokeS data, double dev_width, double dev_height) { Add("DrawStrokes", data.action, data.collection.Count, dev_width, dev_height); }
        }

        /// <summary>
        /// Dates print as UTC "u": 09:05 at +08:00 becomes 01:05Z. A missing starttime prints as
        /// empty, which leaves the trailing space.
        /// </summary>
        [Theory]
        [InlineData("{op:'newdanmu',lessonid:1001,danmuid:125,text:'老师好'}", "Shoot 老师好")]
        [InlineData("{op:'showsubjreply',lessonid:1001,spid:7,msgid:9,showprofile:true}", "ShowSubjQuesReply 1001 7 9 True")]
        [InlineData("{op:'problemtime',issend:true,endtime:'2026-12-13T09:05:00+08:00'}", "SetProblemTime True 2026-12-13 01:05:00Z ")]
        [InlineData("{op:'strokes',action:'erase',collection:[{x:1,y:2,w:3,h:3}],dev_width:1024,dev_height:768}", "DrawStrokes erase 1 1024 768")]
        public void Message_ReachesItsCurtainCall(string message, string call)
        {
            Curtain curtain = new Curtain();

            // The recorder starts empty, so any extra or missing call fails the comparison.
            CurtainMessages.Dispatch(JObject.Parse(message), curtain);

            Assert.Equal(new[] { call }, curtain.Calls);
        }

        [Fact]
        public void DanmuSwitch_SetsTheLessonsSwitch()
        {
            Curtain curtain = new Curtain();
            // This is a new lesson without signing in, so only Dispatch sets DanmuOn here.
            Globals.ThisAddIn.ActiveLesson = new RainLesson(StubServer.LessonId);

            CurtainMessages.Dispatch(JObject.Parse("{op:'danmuswitch',on:true}"), curtain);

            Assert.True(Globals.ThisAddIn.ActiveLesson.DanmuOn);
            Assert.Equal(new[] { "DanmuSwitch True" }, curtain.Calls);
        }

        [Fact]
        public void PostSentFromTheSecondSocket_ReachesPostSend()
        {
            StubServer.SignIn();
            // The add-in's socket keeps the inbox; the phone's messages reach it through the
            // server.
            RainMessager addIn = StubServer.Connect(out BlockingCollection<JObject> inbox);
            RainMessager phone = StubServer.Connect(out _);
            // post 6003 is already sent in data.json, so the server's state stays as it was
            phone.Send(new { op = "sendpost", lessonid = StubServer.LessonId, postid = 6003 });
            JObject msg = StubServer.Await(inbox, "sendpost");
            // The message is already taken, so both sockets can close before dispatching.
            addIn.Close();
            phone.Close();
            Curtain curtain = new Curtain();

            CurtainMessages.Dispatch(msg, curtain);

            Assert.Equal(new[] { "PostSend 1001 6003 True" }, curtain.Calls);
        }
    }
}
