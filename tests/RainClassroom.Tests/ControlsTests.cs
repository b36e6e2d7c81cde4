using System.IO;
using System.Net;
using RainClassroom.Globals;
using RainClassroom.Pot;
using Xunit;

namespace RainClassroom.Tests
{
    /// <summary>The logic of the overlay's windows that loads without WPF: roll-call pace, pen messages, live, comment switch and screenshot sharing.</summary>
    public class ControlsTests
    {
        [Fact]
        public void RollCall_KeepsPaceUntilSlowedDownThenStops()
        {
            // Up to 540 Next keeps the pace it is given; from 600 it returns -1, which stops the
            // roll.
            Assert.Equal(60, RollPace.Next(60));
            Assert.Equal(540, RollPace.Next(540));
            Assert.Equal(-1, RollPace.Next(600));
            Assert.Equal(-1, RollPace.Next(660));
        }

        [Fact]
        public void PenMessage_ReadAsTdpOrDrawData()
        {
            PotServer.TDP tdp = Assert.IsType<PotServer.TDP>(PotHelper.ReadMessage("{\"dev_width\":800,\"dev_height\":600,\"frames\":[[{\"pt\":{\"x\":1,\"y\":2,\"w\":3,\"h\":3},\"t\":0},{\"pt\":{\"x\":5.5,\"y\":6,\"w\":3,\"h\":3},\"t\":1}]]}"));
            Assert.Equal(800, tdp.dev_width);
            Assert.Equal(5.5, tdp.frames[0][1].pt.x);
            Assert.Equal(1, tdp.frames[0][1].t);
            // The null entry in data_points is kept, so the list counts 2.
            PotServer.DrawData data = Assert.IsType<PotServer.DrawData>(PotHelper.ReadMessage("{\"dev_width\":10,\"dev_height\":20,\"data_points\":[{\"pt\":{\"x\":7,\"y\":8,\"w\":0,\"h\":0},\"t\":0},null]}"));
            Assert.Equal(2, data.data_points.Count);
            Assert.Equal(8, data.data_points[0].pt.y);
            // A message with neither frames nor data_points, and cut-off JSON, both read as null
            // rather than throwing.
            Assert.Null(PotHelper.ReadMessage("{\"op\":\"strokes\"}"));
            Assert.Null(PotHelper.ReadMessage("{\"frames\":[[{"));
        }

        [Fact]
        public void TurnOnDanmu_SwitchesOnServerAndLesson()
        {
            StubServer.SignIn();
            ThisAddIn.TurnOnDanmu(false);
            Assert.False(ThisAddIn.ActiveLesson.DanmuOn);
            ThisAddIn.TurnOnDanmu(true);
            Assert.True(ThisAddIn.ActiveLesson.DanmuOn);

            // Refused by the server: the lesson keeps its state
            ThisAddIn.ActiveUser.Auth = "wrong";
            ThisAddIn.TurnOnDanmu(false);
            Assert.True(ThisAddIn.ActiveLesson.DanmuOn);
        }

        [Fact]
        public void Live_PermissionAudioAndStop_TwoLivesInARow()
        {
            StubServer.SignIn();
            LiveSession live = new LiveSession();
            Assert.True(live.CheckPermission());
            // Two rounds check that Start works again after Stop on the same session.
            for (int i = 0; i < 2; i++)
            {
                live.Start();
                live.Enqueue(new byte[32000]);
                live.Enqueue(new byte[100]);
                Assert.True(live.Stop());
            }

            // A lesson id the server does not know takes the live permission away.
            ThisAddIn.ActiveLesson = new RainLesson(999);
            Assert.False(live.CheckPermission());
        }

        [Fact]
        public void Screenshot_UploadedAndShared_IsServedBack()
        {
            StubServer.SignIn();
            string path = Path.Combine(Utils.GetTemporaryDirectory(), "screenshot-test.jpg");
            // JPEG start and end markers (FF D8, FF D9) around a few bytes; the download must
            // return exactly these bytes.
            byte[] picture = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            File.WriteAllBytes(path, picture);

            string url = Utils.UploadImage(path);

            using (WebClient client = new WebClient())
            {
                Assert.Equal(picture, client.DownloadData(url));
            }
            // The shared Url is the one the upload returned.
            Assert.True(Utils.PostJSON("/api/lesson/file_sharing/share_screenshot", new { UserID = ThisAddIn.ActiveUser.UserID, Auth = ThisAddIn.ActiveUser.Auth, LessonId = StubServer.LessonId, Url = url }).OK);
        }
    }
}
