namespace Rain.Data
{
    /// <summary>Generic server reply: OK, or Status and Msg.</summary>
    public class RainRet
    {
        public bool OK { get; set; }
        public int Status { get; set; }
        public string Msg { get; set; }
    }
}

namespace RainClassroom.Data
{
    /// <summary>Server reply whose Data is a JSON object of its own.</summary>
    public class RainDataRet
    {
        public bool OK { get; set; }
        public object Data { get; set; }
    }

    public class BoardInfo
    {
        public int BoardID { get; set; }
    }
}

namespace Rain.Video
{
    /// <summary>Reply of /api/XTVideoInfo: the video's id and playable address.</summary>
    public class MOOCVideo
    {
        public int ID { get; set; }
        public string URL { get; set; }
    }
}
