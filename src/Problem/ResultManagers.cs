using System;
using System.Collections.Generic;
using System.Globalization;
using RainClassroom;
using Newtonsoft.Json;

namespace Rain.Problem
{
    /// <summary>
    /// The counted answers of a problem, for the column chart. RequestStatus is -1 while no
    /// failure is recorded, else the HTTP status of the failed call (0: unreachable); a 401 is
    /// kept, and no more calls are made, until ResumeErrorRecord.
    /// </summary>
    public class ColCResManager
    {
        public int? ProblemID { get; private set; }
        public bool RetOK { get; private set; }
        public bool MultiAnswer { get; private set; }
        public bool ShowAnswer { get; set; }
        /// <summary>Option (or fill-blank answer) to count, in display order.</summary>
        public List<KeyValuePair<string, int>> Collection { get; private set; } = new List<KeyValuePair<string, int>>();
        /// <summary>The correct answer keys.</summary>
        public List<string> CompareCol { get; private set; } = new List<string>();
        public int RequestStatus { get; private set; } = -1;

        private class ResultRet
        {
            public List<KeyValuePair<string, int>> Collection { get; set; }
            public List<string> CompareCol { get; set; }
        }

        /// <summary>Asks for the counts; a failed call keeps the last ones.</summary>
        public void GetProblemResult(int problemId, string type)
        {
            ProblemID = problemId;
            MultiAnswer = type == "MultipleChoiceMA";
            RetOK = false;
            if (RequestStatus == 401)
            {
                return;
            }
            CallRet ret = Utils.PostJSON("/api/lesson/problem_result", new { problem_id = problemId });
            RequestStatus = ret.OK ? -1 : ret.Status;
            if (!ret.OK)
            {
                return;
            }
            ResultRet r = JsonConvert.DeserializeObject<ResultRet>(ret.Response);
            Collection = r.Collection;
            CompareCol = r.CompareCol;
            RetOK = true;
        }

        public void ResumeErrorRecord()
        {
            RequestStatus = -1;
        }
    }

    /// <summary>
    /// The result of a quiz sent from a paper, for the pie chart. RequestStatus as in ColCResManager.
    /// </summary>
    public class PieCResManager
    {
        public int QuizID { get; set; }
        public bool HasScore { get; private set; }
        public bool NoTurnin { get; private set; }
        public bool IsQuizFinished { get; private set; }
        /// <summary>"yyyy-MM-dd HH:mm:ss"; empty while the quiz is open.</summary>
        public string Deadline { get; private set; }
        /// <summary>"yyyy-MM-dd HH:mm:ss".</summary>
        public string PublishTime { get; private set; }
        public DateTime LocalPublishTime { get; private set; }
        public bool Failed { get; private set; }
        /// <summary>Score band to number of students.</summary>
        public List<KeyValuePair<string, int>> Collection { get; private set; } = new List<KeyValuePair<string, int>>();
        public int RequestStatus { get; private set; } = -1;

        private class ResultRet
        {
            public bool HasScore { get; set; }
            public bool NoTurnin { get; set; }
            public bool IsFinished { get; set; }
            public string Deadline { get; set; }
            public string PublishTime { get; set; }
            public List<KeyValuePair<string, int>> Collection { get; set; }
        }

        public void GetQuizResult()
        {
            Failed = true;
            if (RequestStatus == 401)
            {
                return;
            }
            CallRet ret = Utils.PostJSON("/api/quiz/quiz_result", new { quiz_id = QuizID });
            RequestStatus = ret.OK ? -1 : ret.Status;
            if (!ret.OK)
            {
                return;
            }
            ResultRet r = JsonConvert.DeserializeObject<ResultRet>(ret.Response);
            HasScore = r.HasScore;
            NoTurnin = r.NoTurnin;
            IsQuizFinished = r.IsFinished;
            Deadline = r.Deadline;
            PublishTime = r.PublishTime;
            LocalPublishTime = DateTime.ParseExact(r.PublishTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Collection = r.Collection;
            Failed = false;
        }

        public void ResumeErrorRecord()
        {
            RequestStatus = -1;
            Failed = false;
        }
    }
}
