/*
 * Checks lesson data served by the stub: posts and their unread count, the reply list of a
 * short-answer problem, roll-call order and the pause exchange, socket messages relayed between
 * two connections of a lesson, and doubt counts matched to slides. The server handles socket
 * messages asynchronously, so several tests wait on the inbox that StubServer.Connect fills or
 * poll with short sleeps. Sockets are closed before the final asserts or in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Data;
using Rain.Lesson;
using RainClassroom.Globals;
using RainClassroom.Problem;
using Xunit;

namespace RainClassroom.Tests
{
    /// <summary>Posts, short-answer replies, roll call and the lesson's socket.</summary>
    public class LessonDataTests
    {
        [Fact]
        public void Posts_LoadNewestFirstAndReportUnread()
        {
            StubServer.SignIn();
            PostManager pm = ThisAddIn.ActiveLesson.PM;
            // Before any list is loaded, two posts count as unread.
            Assert.Equal(2, pm.GetUnreadPostNum());

            // Loading with post id 6001 is expected to leave one post unread. A plain GetPostList
            // below leaves none.
            pm.GetPostList(6001);
            // Newest first: 6001 ends up at index 2, which GetSelectedIndex returns. An id not in
            // the list gives -1.
            Assert.Equal(new[] { 6003, 6002, 6001 }, pm.PostList.Select(p => p.ID));
            Assert.Equal(2, pm.GetSelectedIndex(6001));
            Assert.Equal(-1, pm.GetSelectedIndex(1));
            Assert.True(pm.ShowProfile);
            Assert.Equal("李明", pm.PostList[2].UserName);
            Assert.Equal(1, pm.GetUnreadPostNum());

            pm.GetPostList();
            Assert.Equal(0, pm.GetUnreadPostNum());
        }

        [Fact]
        public void Replies_LoadIntoTheBoundListAndOneIsMarkedSent()
        {
            StubServer.SignIn();
            SubjQuesManager sqm = new SubjQuesManager(StubServer.LessonId, 5005);
            // The reference is taken before the load to check that GetReplyList fills the existing
            // ObservableCollection instead of replacing it, so anything bound to ReplyList sees
            // the replies.
            ObservableCollection<SubjQuesReplyInfo> bound = sqm.ReplyList;
            sqm.GetReplyList();
            Assert.Same(bound, sqm.ReplyList);
            Assert.Equal(new[] { 6101, 6102, 6103 }, bound.Select(r => r.ID));

            // the add-in's "sendsproblem" message marks the reply sent on the server
            RainMessager messager = StubServer.Connect(out _);
            messager.Send(new { op = "sendsproblem", lessonid = StubServer.LessonId, replyid = 6102 });
            // Polls at most 50 times at 100 ms, about 5 s, refreshing ReplyItem until the server
            // has marked it sent.
            for (int i = 0; i < 50 && (sqm.ReplyItem == null || !sqm.ReplyItem.IsSend); i++)
            {
                Thread.Sleep(100);
                sqm.GetReplyInfo(6102);
            }
            messager.Close();
            Assert.Equal(6102, sqm.ReplyItem.ID);
            Assert.True(sqm.ReplyItem.IsSend);
            // Only the targeted reply changes; its neighbour 6101 stays unsent.
            Assert.False(bound.Single(r => r.ID == 6101).IsSend);
        }

        [Fact]
        public void RollCall_KeepsTheCalledOrderAndTheServerPicksOnPause()
        {
            StubServer.SignIn();
            ParticipationList list = ParticipationList.Load(StubServer.LessonId);
            // Five students; before this test calls anyone, 2003 is the only one already called.
            Assert.Equal(5, list.Count);
            Assert.Equal(new[] { 2003 }, list.GetCalledListTop(4).Select(s => s.UID));

            // Calls 2001, 2005 and 2003, then the unknown 9999. The asserts expect newest first,
            // the unknown id ignored, and 2003 listed once at the front even though it was already
            // called.
            list.RollCall(2001);
            list.RollCall(2005);
            list.RollCall(2003);
            list.RollCall(9999);
            Assert.Equal(new[] { 2003, 2005 }, list.GetCalledListTop(2).Select(s => s.UID));
            Assert.Equal(new[] { 2003, 2005, 2001 }, list.GetCalledListTop(4).Select(s => s.UID));
            StudentInfo card = list.GetNextCard();
            // Twenty draws in a row, each a different card object from the one before.
            for (int i = 0; i < 20; i++)
            {
                StudentInfo next = list.GetNextCard();
                Assert.NotSame(card, next);
                card = next;
            }

            // a pause is answered with the student the roll stops at; the pause is then recorded
            ThisAddIn.RainMessager = StubServer.Connect(out BlockingCollection<JObject> inbox);
            try
            {
                Rain.Data.SignInList.CallStarted(StubServer.LessonId);
                Rain.Data.SignInList.CallPause(StubServer.LessonId, RainProtocol.NewMsgID());
                JObject stop = StubServer.Await(inbox, "rollstop");
                int uid = (int)stop["uid"];
                // Records the pause with the uid and time from rollstop. After a short sleep, a
                // fresh load should list that student first.
                Rain.Data.SignInList.CallPaused(StubServer.LessonId, null, uid, (long)stop["dt"]);
                Thread.Sleep(300);
                Assert.Equal(uid, ParticipationList.Load(StubServer.LessonId).GetCalledListTop(1).Single().UID);
            }
            finally
            {
                ThisAddIn.RainMessager.Close();
                ThisAddIn.RainMessager = null;
            }
        }

        [Fact]
        public void Messager_ReachesTheOtherSocketOfTheLesson()
        {
            StubServer.SignIn();
            RainMessager addIn = StubServer.Connect(out _);
            RainMessager phone = StubServer.Connect(out BlockingCollection<JObject> inbox);
            // A fresh id; the asserts check that it and the post id arrive unchanged in the other
            // socket.
            int msgId = RainProtocol.NewMsgID();
            addIn.Send(new { op = "postshown", lessonid = StubServer.LessonId, postid = 6001, msgid = msgId });

            JObject msg = StubServer.Await(inbox, "postshown");
            addIn.Close();
            phone.Close();
            Assert.Equal(6001, (int)msg["postid"]);
            Assert.Equal(msgId, (int)msg["msgid"]);
        }

        [Fact]
        public void Thumbnails_TakeTheDoubtCountsBySlideId()
        {
            StubServer.SignIn();
            RainPresentation pres = RainPresentation.Load(StubServer.LessonId);
            // Counts are zeroed first, so the final assert passes only if the loop sets them.
            foreach (RainClassroom.Lesson.Slide slide in pres.Slides)
            {
                slide.Doubt_Count = 0;
            }

            // as the thumbnails' poll reads /api/show_teacher_ppt
            CallRet ret = Utils.PostJSON("/api/show_teacher_ppt", new { userID = ThisAddIn.ActiveUser.UserID, auth = ThisAddIn.ActiveUser.Auth, presentationID = pres.PresentationID });
            PresentationInfoRet pirRet = new PresentationInfoRet();
            JsonConvert.PopulateObject(ret.Response, pirRet);
            Assert.True(pirRet.OK);
            // Matched by slide id, not by position. Single fails if an id is missing among the
            // slides or appears more than once.
            foreach (LessonSlideInfo info in pirRet.LessonSlides)
            {
                pres.Slides.Single(s => s.SlideID == info.ID).Doubt_Count = info.Doubt_Count;
            }

            Assert.Equal(new[] { 0, 2, 0, 1, 0, 3, 0, 0 }, pres.Slides.Select(s => s.Doubt_Count));
        }
    }
}
