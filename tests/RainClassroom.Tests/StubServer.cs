using System;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using RainClassroom.Globals;
using Xunit;

// The tests share the add-in's static state and the one stub server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RainClassroom.Tests
{
    /// <summary>The teacher and lesson of the stub server's data.json, as the add-in signs in.</summary>
    public static class StubServer
    {
        public const int TeacherId = 1;
        public const string TeacherAuth = "teacher-token-1";
        public const int LessonId = 1001;

        public static void SignIn()
        {
            Assert.True(RainUser.Load(TeacherId, TeacherAuth));
            ThisAddIn.ActiveLesson = RainLesson.Load(LessonId);
        }

        /// <summary>A socket of the lesson whose received messages queue up in inbox.</summary>
        public static RainMessager Connect(out BlockingCollection<JObject> inbox)
        {
            RainMessager m = new RainMessager(LessonId);
            BlockingCollection<JObject> box = new BlockingCollection<JObject>();
            m.MessageReceived += box.Add;
            Assert.True(m.Connect());
            inbox = box;
            return m;
        }

        /// <summary>The first message of inbox with this op within 5 s (null if none).</summary>
        public static JObject Await(BlockingCollection<JObject> inbox, string op)
        {
            JObject msg;
            while (inbox.TryTake(out msg, TimeSpan.FromSeconds(5)))
            {
                if ((string)msg["op"] == op)
                {
                    return msg;
                }
            }
            return null;
        }
    }
}
