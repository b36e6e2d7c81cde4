using System;
using System.Linq;
using System.Threading;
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
            var pm = ThisAddIn.ActiveLesson.PM;
            Assert.Equal(2, pm.GetUnreadPostNum());

            pm.GetPostList(6001);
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
            var sqm = new SubjQuesManager(StubServer.LessonId, 5005);
            var bound = sqm.ReplyList;
            sqm.GetReplyList();
            Assert.Same(bound, sqm.ReplyList);
            Assert.Equal(new[] { 6101, 6102, 6103 }, bound.Select(r => r.ID));

            // the add-in's "sendsproblem" message marks the reply sent on the server
            var messager = StubServer.Connect(out _);
            messager.Send(new { op = "sendsproblem", lessonid = StubServer.LessonId, replyid = 6102 });
            for (int i = 0; i < 50 && (sqm.ReplyItem == null || !sqm.ReplyItem.IsSend); i++)
            {
                Thread.Sleep(100);
                sqm.GetReplyInfo(6102);
            }
            messager.Close();
            Assert.Equal(6102, sqm.ReplyItem.ID);
            Assert.True(sqm.ReplyItem.IsSend);
            Assert.False(bound.Single(r => r.ID == 6101).IsSend);
        }

        [Fact]
        public void RollCall_KeepsTheCalledOrderAndTheServerPicksOnPause()
        {
            StubServer.SignIn();
            var list = ParticipationList.Load(StubServer.LessonId);
            Assert.Equal(5, list.Count);
            Assert.Equal(new[] { 2003 }, list.GetCalledListTop(4).Select(s => s.UID));

            list.RollCall(2001);
            list.RollCall(2005);
            list.RollCall(2003);
            list.RollCall(9999);
            Assert.Equal(new[] { 2003, 2005 }, list.GetCalledListTop(2).Select(s => s.UID));
            Assert.Equal(new[] { 2003, 2005, 2001 }, list.GetCalledListTop(4).Select(s => s.UID));
            var card = list.GetNextCard();
            for (int i = 0; i < 20; i++)
            {
                var next = list.GetNextCard();
                Assert.NotSame(card, next);
                card = next;
            }

            // a pause is answered with the student the roll stops at; the pause is then recorded
            ThisAddIn.RainMessager = StubServer.Connect(out var inbox);
            try
            {
                Rain.Data.SignInList.CallStarted(StubServer.LessonId);
                Rain.Data.SignInList.CallPause(StubServer.LessonId, RainProtocol.NewMsgID());
                var stop = StubServer.Await(inbox, "rollstop");
                int uid = (int)stop["uid"];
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
            var addIn = StubServer.Connect(out _);
            var phone = StubServer.Connect(out var inbox);
            int msgId = RainProtocol.NewMsgID();
            addIn.Send(new { op = "postshown", lessonid = StubServer.LessonId, postid = 6001, msgid = msgId });

            var msg = StubServer.Await(inbox, "postshown");
            addIn.Close();
            phone.Close();
            Assert.Equal(6001, (int)msg["postid"]);
            Assert.Equal(msgId, (int)msg["msgid"]);
        }
    }
}
