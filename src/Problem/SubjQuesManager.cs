/*
 * Keeps one short-answer problem's replies in an ObservableCollection that bindings can watch.
 * GetReplyList posts the lesson and problem ids and refills the list in place; GetReplyInfo
 * refreshes first and then picks one reply by id. SubjReplySend only changes the local IsSend
 * flags and does not call the server.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace RainClassroom.Problem
{
    /// <summary>
    /// The students' replies to one short-answer problem.
    /// </summary>
    public class SubjQuesManager
    {
        private readonly int lessonId;
        private readonly int problemId;

        public ObservableCollection<SubjQuesReplyInfo> ReplyList { get; } = new ObservableCollection<SubjQuesReplyInfo>();
        public SubjQuesReplyInfo ReplyItem { get; private set; }
        public bool ShowProfile { get; private set; }

        public SubjQuesManager(int lessonId, int problemId)
        {
            this.lessonId = lessonId;
            this.problemId = problemId;
        }

        private class ListRet
        {
            public bool ShowProfile { get; set; }
            public List<SubjQuesReplyInfo> Replies { get; set; }
        }

        /// <summary>Reloads ReplyList in place; a failed call keeps it.</summary>
        public void GetReplyList()
        {
            CallRet ret = Utils.PostJSON("/api/lesson/subjective_replies", new { lesson_id = lessonId, problem_id = problemId });
            if (!ret.OK)
            {
                return;
            }
            ListRet list = JsonConvert.DeserializeObject<ListRet>(ret.Response);
            ShowProfile = list.ShowProfile;
            // Clearing and re-adding keeps the same collection instance, so bound views stay
            // attached and get a change event for each step.
            ReplyList.Clear();
            foreach (SubjQuesReplyInfo r in list.Replies)
            {
                ReplyList.Add(r);
            }
        }

        /// <summary>Reloads the replies and sets ReplyItem to the one with this id (null if none).</summary>
        public void GetReplyInfo(int spid)
        {
            GetReplyList();
            ReplyItem = null;
            foreach (SubjQuesReplyInfo r in ReplyList)
            {
                // There is no break, so if ids repeat, the last match wins; if the refresh failed,
                // the search runs on the old list.
                if (r.ID == spid)
                {
                    ReplyItem = r;
                }
            }
        }

        public void SubjReplySend(int spid, bool issend)
        {
            foreach (SubjQuesReplyInfo r in ReplyList)
            {
                if (r.ID == spid)
                {
                    // Every reply with this id changes; an id not in the list changes nothing.
                    r.IsSend = issend;
                }
            }
        }
    }
}
