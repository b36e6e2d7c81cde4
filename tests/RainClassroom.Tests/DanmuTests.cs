/*
 * Exercises the lesson's comment list against the stub server: fetching it in pages, a comment
 * sent while comments are switched off, and a server that cannot be reached. Each test first calls
 * StubServer.SignIn, which loads the teacher and replaces ThisAddIn.ActiveLesson with the loaded
 * lesson.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rain;
using RainClassroom.Globals;
using Xunit;

namespace RainClassroom.Tests
{
    public class DanmuTests
    {
        [Fact]
        public void GetDanmuList_PagesThroughEveryComment()
        {
            StubServer.SignIn();
            DanmuManager dm = ThisAddIn.ActiveLesson.DM;
            // A local comment added before the fetch. The count of 25 below holds only if
            // GetDanmuList drops it, so this checks that the list is replaced, not appended to.
            dm.AddDanmu(1, "stale");

            dm.GetDanmuList();

            // data.json holds 25 comments (ids 100..124): three pages of ten, each kept once
            Assert.Equal(25, dm.DanmuCollection.Count);
            // The sorted keys must equal 100..124 exactly, so a page kept twice or a page skipped
            // fails here.
            Assert.Equal(Enumerable.Range(100, 25), dm.DanmuList.Select(p => p.Key).OrderBy(k => k));
            Assert.Equal("老师好", dm.DanmuCollection[100]);
        }

        [Fact]
        public void NewDanmu_WhileCommentsOff_IsNeitherRelayedNorListed()
        {
            StubServer.SignIn();
            // Two sockets of one lesson: what the phone sends is expected to arrive in the inbox
            // of the second socket.
            RainMessager phone = StubServer.Connect(out _);
            RainMessager addIn = StubServer.Connect(out BlockingCollection<JObject> inbox);
            phone.Send(new { op = "danmuswitch", lessonid = StubServer.LessonId, on = false });
            phone.Send(new { op = "newdanmu", lessonid = StubServer.LessonId, uid = 2001, text = "comments off" });
            phone.Send(new { op = "danmuswitch", lessonid = StubServer.LessonId, on = true });

            // the next message after the switch off is the switch back on, not the comment
            Assert.False((bool)StubServer.Await(inbox, "danmuswitch")["on"]);
            JObject next;
            // Waits up to 5 s for the message after the switch-off. Because the three sends are in
            // a fixed order, this single take shows whether the comment was relayed.
            Assert.True(inbox.TryTake(out next, TimeSpan.FromSeconds(5)));
            phone.Close();
            addIn.Close();
            Assert.Equal("danmuswitch", (string)next["op"]);
            // Refetching covers what the server stored, not only what it relayed.
            ThisAddIn.ActiveLesson.DM.GetDanmuList();
            Assert.DoesNotContain("comments off", ThisAddIn.ActiveLesson.DM.DanmuCollection.Values);
        }

        [Fact]
        public void UnreachableServer_FailsQuietly()
        {
            StubServer.SignIn();
            string url = Utils.ServerUrl;
            // Points the shared static URL at a loopback port where nothing answers. The finally
            // block restores it so later tests reach the stub again.
            Utils.ServerUrl = "http://127.0.0.1:1";
            try
            {
                // The failed post is reported through OK, and the test expects GetDanmuList to
                // finish with the collection left empty.
                Assert.False(Utils.PostJSON("/api/lesson/danmu_list", new { lesson_id = StubServer.LessonId }).OK);
                ThisAddIn.ActiveLesson.DM.GetDanmuList();
                Assert.Empty(ThisAddIn.ActiveLesson.DM.DanmuCollection);
            }
            finally
            {
                Utils.ServerUrl = url;
            }
        }
    }
}
