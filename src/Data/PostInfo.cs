namespace RainClassroom
{
    /// <summary>
    /// A student's post (投稿): its text, picture address and author.
    /// </summary>
    public class PostInfo
    {
        public int ID { get; set; }
        public bool IsSend { get; set; }
        public string Content { get; set; }
        public string PicUrl { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// A student's reply to a short-answer problem: its text, picture address and author.
    /// </summary>
    public class SubjQuesReplyInfo
    {
        public int ID { get; set; }
        public bool IsSend { get; set; }
        public string Content { get; set; }
        public string PicUrl { get; set; }
        public string UserName { get; set; }
    }
}
