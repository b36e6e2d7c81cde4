namespace RainClassroom
{
    /// <summary>
    /// A student's item shown as text and picture: its text, picture address and author.
    /// </summary>
    public class PicTextInfo
    {
        public int ID { get; set; }
        public bool IsSend { get; set; }
        public string Content { get; set; }
        public string PicUrl { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// A student's post (投稿).
    /// </summary>
    public class PostInfo : PicTextInfo
    {
    }

    /// <summary>
    /// A student's reply to a short-answer problem.
    /// </summary>
    public class SubjQuesReplyInfo : PicTextInfo
    {
    }
}
