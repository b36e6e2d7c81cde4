using System.Collections.Generic;
using Newtonsoft.Json;

namespace RainClassroom
{
    /// <summary>
    /// The lesson's posts (投稿), newest first.
    /// </summary>
    public class PostManager
    {
        private readonly int lessonId;

        public List<PostInfo> PostList { get; private set; } = new List<PostInfo>();
        public bool ShowProfile { get; private set; }

        public PostManager(int lessonId)
        {
            this.lessonId = lessonId;
        }

        private class ListRet
        {
            public bool ShowProfile { get; set; }
            public List<PostInfo> Posts { get; set; }
            public int Num { get; set; }
        }

        /// <summary>
        /// Reloads the posts. Without postid every post counts as read; with it only that one.
        /// A failed call keeps the old list.
        /// </summary>
        public void GetPostList(int postid = -1)
        {
            CallRet ret = Utils.PostJSON("/api/lesson/post_list", new { lesson_id = lessonId, post_id = postid });
            if (!ret.OK)
            {
                return;
            }
            ListRet list = JsonConvert.DeserializeObject<ListRet>(ret.Response);
            ShowProfile = list.ShowProfile;
            PostList = list.Posts;
        }

        public void PostSend(int postid, bool issend)
        {
            int i = GetSelectedIndex(postid);
            if (i >= 0)
            {
                PostList[i].IsSend = issend;
            }
        }

        /// <summary>The index of the post in PostList, -1 when it is not there.</summary>
        public int GetSelectedIndex(int postid)
        {
            return PostList.FindIndex(p => p.ID == postid);
        }

        /// <summary>The number of posts not yet read (0 when the server can't be reached).</summary>
        public int GetUnreadPostNum()
        {
            CallRet ret = Utils.PostJSON("/api/lesson/post_unread", new { lesson_id = lessonId });
            return ret.OK ? JsonConvert.DeserializeObject<ListRet>(ret.Response).Num : 0;
        }
    }
}
