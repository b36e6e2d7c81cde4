using System.Linq;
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
            var dm = ThisAddIn.ActiveLesson.DM;
            dm.AddDanmu(1, "stale");

            dm.GetDanmuList();

            // data.json holds 25 comments (ids 100..124): three pages of ten, each kept once
            Assert.Equal(25, dm.DanmuCollection.Count);
            Assert.Equal(Enumerable.Range(100, 25), dm.DanmuList.Select(p => p.Key).OrderBy(k => k));
            Assert.Equal("老师好", dm.DanmuCollection[100]);
        }

        [Fact]
        public void UnreachableServer_FailsQuietly()
        {
            StubServer.SignIn();
            string url = Utils.ServerUrl;
            Utils.ServerUrl = "http://127.0.0.1:1";
            try
            {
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
