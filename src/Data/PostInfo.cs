namespace RainClassroom
{
    /// <summary>
    /// A student's post (投稿): its text and picture address.
    /// </summary>
    public class PostInfo
    {
        public int ID { get; set; }
        public bool IsSend { get; set; }
        public string Content { get; set; }
        public string PicUrl { get; set; }
    }

    /// <summary>
    /// A student's reply to a short-answer problem: its text and picture address.
    /// </summary>
    public class SubjQuesReplyInfo
    {
        public int ID { get; set; }
        public bool IsSend { get; set; }
        public string Content { get; set; }
        public string PicUrl { get; set; }
    }
}
