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
            ThisAddIn.ActiveUser = new RainUser { UserID = TeacherId, Auth = TeacherAuth };
            ThisAddIn.ActiveLesson = new RainLesson(LessonId);
        }
    }
}
