using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;
using RainClassroom;

namespace Rain.Data
{
    /// <summary>
    /// A student's roll-call card. The avatar is kept as its address.
    /// </summary>
    public class StudentInfo
    {
        public int UID { get; set; }
        public string Name { get; set; }
        /// <summary>Student number; may be empty.</summary>
        public string SID { get; set; }
        /// <summary>Absolute, or relative to the server's address; empty for none.</summary>
        public string Avatar { get; set; }

        public ImageSource AvatarImage
        {
            get { return ImageUtils.UrlToImageSource(Avatar); }
        }
    }

    /// <summary>
    /// The roll-call messages to the server (the server answers a pause with "rollstop").
    /// </summary>
    public static class SignInList
    {
        public static void CallStarted(int lessonId, int msgId = 0)
        {
            Send(new { op = "callstarted", lessonid = lessonId, msgid = msgId });
        }

        public static void CallPause(int lessonId, int msgId)
        {
            Send(new { op = "callpause", lessonid = lessonId, msgid = msgId });
        }

        /// <summary>The roll stopped at uid; dt is the stop time the server gave.</summary>
        public static void CallPaused(int lessonId, int? msgId, int uid, long dt)
        {
            Send(new { op = "callpaused", lessonid = lessonId, msgid = msgId, uid = uid, dt = dt });
        }

        private static void Send(object message)
        {
            RainMessager messager = RainClassroom.Globals.ThisAddIn.RainMessager;
            if (messager != null)
            {
                messager.Send(message);
            }
        }
    }
}

namespace RainClassroom
{
    using Rain.Data;

    /// <summary>
    /// The lesson's students for roll call, and those already called, newest first.
    /// </summary>
    public class ParticipationList
    {
        private List<StudentInfo> students = new List<StudentInfo>();
        private readonly List<StudentInfo> called = new List<StudentInfo>();
        private readonly Random random = new Random();
        private StudentInfo last;

        public int Count { get { return students.Count; } }

        // StudentInfo has a WPF getter, so JSON (which reflects over its methods) goes through Card.
        private class Card
        {
            public int UID { get; set; }
            public string Name { get; set; }
            public string SID { get; set; }
            public string Avatar { get; set; }
        }

        private class ListRet
        {
            public List<Card> Students { get; set; }
            public List<int> Called { get; set; }
        }

        /// <summary>Loads the lesson's students; empty when the server can't be reached.</summary>
        public static ParticipationList Load(int lessonId)
        {
            ParticipationList list = new ParticipationList();
            CallRet ret = Utils.PostJSON("/api/lesson/students", new { lesson_id = lessonId });
            if (ret.OK)
            {
                ListRet r = JsonConvert.DeserializeObject<ListRet>(ret.Response);
                list.students = r.Students.Select(c => new StudentInfo { UID = c.UID, Name = c.Name, SID = c.SID, Avatar = c.Avatar }).ToList();
                list.called.AddRange(r.Called.Select(list.GetCardByUID).Where(s => s != null));
            }
            return list;
        }

        /// <summary>A random card, never the one drawn just before (unless there is only one).</summary>
        public StudentInfo GetNextCard()
        {
            if (Count == 0)
            {
                return null;
            }
            StudentInfo next;
            do
            {
                next = students[random.Next(Count)];
            } while (next == last && Count > 1);
            last = next;
            return next;
        }

        /// <summary>Records the student as the latest called (once in the list).</summary>
        public void RollCall(int uid)
        {
            StudentInfo s = GetCardByUID(uid);
            if (s == null)
            {
                return;
            }
            called.Remove(s);
            called.Insert(0, s);
        }

        public StudentInfo GetCardByUID(int uid)
        {
            return students.Find(s => s.UID == uid);
        }

        public List<StudentInfo> GetCalledListTop(int n)
        {
            return called.Take(n).ToList();
        }
    }
}
