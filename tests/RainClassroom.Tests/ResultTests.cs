/*
 * Checks result views fed by the stub server: option counts of a problem before and after it is
 * unlocked, the error state kept after a 401, browsing the paper library and sending a paper as a
 * quiz, and a quiz result before and after it is finished. Unlock builds the
 * /api/lesson_unlock_problem body from the signed-in teacher and one fixed slide of the lesson.
 */
using System;
using System.Linq;
using Rain.Data;
using Rain.Problem;
using RainClassroom.Globals;
using RainClassroom.Problem;
using Newtonsoft.Json;
using Xunit;

namespace RainClassroom.Tests
{
    /// <summary>Problem results, the paper library and quiz results.</summary>
    public class ResultTests
    {
        /// <summary>
        /// Unlock body for slide 4002, page 2 of presentation 3001. The limit is seconds of answer
        /// time, as the 60 s span asserted below shows.
        /// </summary>
        static object Unlock(int problemId, int limit)
        {
            RainUser user = ThisAddIn.ActiveUser;
            return new { uid = user.UserID, auth = user.Auth, protocol_ver = "1.3", lang = ResourcesManager.CurrentUsedCultureName, lesson_id = StubServer.LessonId, ppt_id = 3001, ppt_page = 2, ppt_page_id = 4002, problem_id = problemId, limit = limit };
        }

        [Fact]
        public void ProblemResult_CountedOnceUnlocked_401Kept()
        {
            StubServer.SignIn();
            ColCResManager rm = new ColCResManager();
            rm.GetProblemResult(5001, "MultipleChoice");
            Assert.True(rm.RetOK);
            // Before the unlock, every option's count is 0.
            Assert.All(rm.Collection, c => Assert.Equal(0, c.Value));

            CallRet call = Utils.PostJSON("/api/lesson_unlock_problem", Unlock(5001, 60), 100 * 1000);
            Assert.True(JsonConvert.DeserializeObject<RainRet>(call.Response).OK);
            RainProblem problem = RainPresentation.Load(StubServer.LessonId).Slides.Single(s => s.SlideID == 4002).Problem;
            Assert.True(problem.IsSend);
            Assert.Equal(TimeSpan.FromSeconds(60), problem.EndTime - problem.StartTime);
            // Unlocking the same problem again, with limit -1, is expected to return status 201.
            Assert.Equal(201, JsonConvert.DeserializeObject<RainRet>(Utils.PostJSON("/api/lesson_unlock_problem", Unlock(5001, -1)).Response).Status);

            rm.GetProblemResult(5001, "MultipleChoice");
            // After the unlock, the answers count as A 1, B 2, C 0, D 1. CompareCol holds B, and
            // RequestStatus stays -1.
            Assert.Equal(new[] { "A:1", "B:2", "C:0", "D:1" }, rm.Collection.Select(c => c.Key + ":" + c.Value));
            Assert.Equal(new[] { "B" }, rm.CompareCol);
            Assert.Equal(-1, rm.RequestStatus);

            // A call with an expired token records 401. The next call, with the valid token
            // restored, still reports 401 and RetOK false, so the failure is kept until
            // ResumeErrorRecord clears it.
            ThisAddIn.ActiveUser.Auth = "expired";
            rm.GetProblemResult(5001, "MultipleChoice");
            ThisAddIn.ActiveUser.Auth = StubServer.TeacherAuth;
            rm.GetProblemResult(5001, "MultipleChoice");
            Assert.Equal(401, rm.RequestStatus);
            Assert.False(rm.RetOK);
            rm.ResumeErrorRecord();
            rm.GetProblemResult(5001, "MultipleChoice");
            Assert.True(rm.RetOK);
        }

        [Fact]
        public void PaperLibrary_EntersAFolderAndSendsAPaper()
        {
            StubServer.SignIn();
            PaperManager pm = ThisAddIn.ActiveUser.PM;
            pm.GetPaperQuizDirectory();
            Assert.Equal(new[] { 11, 12 }, pm.PathList.Where(p => p.IsFolder).Select(p => p.Direct_id));

            pm.UpdatePaperQuizDirectory(11);
            PaperQuizInfo info = pm.PaperQuizList.Single(p => p.IsPaper && p.Paper_id == 8003);
            // SendQuiz takes the entry by ref and changes it in place. It is no longer a paper or
            // collected, and the same object moves to the front of the list.
            Assert.True(pm.SendQuiz(ref info));
            Assert.False(info.IsPaper || info.IsCollected);
            Assert.Same(info, pm.PaperQuizList[0]);

            pm.UpdatePaperQuizDirectory(11);
            // Reloading folder 11 finds the sent quiz by its new Quiz_id, with a local publish
            // time within the last minute.
            PaperQuizInfo quiz = pm.PaperQuizList.Single(p => p.Quiz_id == info.Quiz_id);
            Assert.Equal("第三章小测", quiz.Title);
            Assert.True((DateTime.Now - quiz.LocalPublishTime).TotalMinutes < 1);
        }

        [Fact]
        public void QuizResult_ClosesAfterQuizFinish()
        {
            StubServer.SignIn();
            PieCResManager pc = new PieCResManager { QuizID = 9001 };
            pc.GetQuizResult();
            Assert.False(pc.IsQuizFinished);
            // While the quiz is open, the per-option values read 1, 0, 1, 0, 1.
            Assert.Equal(new[] { 1, 0, 1, 0, 1 }, pc.Collection.Select(c => c.Value));
            Assert.Equal(new DateTime(2026, 12, 13, 9, 5, 0), pc.LocalPublishTime);

            RainUser user = ThisAddIn.ActiveUser;
            Assert.True(Utils.PostJSON("/api/quiz/quiz_finish_pc", new { authorid = user.UserID, token = user.Auth, version = "1.3", language = "zh-CN", quiz_id = 9001 }, 100000, 0, 0).OK);
            pc.GetQuizResult();
            Assert.True(pc.IsQuizFinished);
            Assert.False(pc.Failed);
            // Deadline is a string in yyyy-MM-dd HH:mm:ss form and must fall after the publish
            // time.
            Assert.True(DateTime.ParseExact(pc.Deadline, "yyyy-MM-dd HH:mm:ss", null) > pc.LocalPublishTime);
        }
    }
}
