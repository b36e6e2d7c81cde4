namespace RainClassroom.Globals
{
    /// <summary>
    /// The add-in's state during a slide show.
    /// </summary>
    public static class ThisAddIn
    {
        public static RainUser ActiveUser { get; set; }
        public static RainLesson ActiveLesson { get; set; }
    }
}
