namespace RainClassroom
{
    /// <summary>
    /// The lesson that the slide show runs in.
    /// </summary>
    public class RainLesson
    {
        public int ID { get; set; }
        public Rain.DanmuManager DM { get; private set; }

        public RainLesson(int id)
        {
            ID = id;
            DM = new Rain.DanmuManager();
        }
    }
}
