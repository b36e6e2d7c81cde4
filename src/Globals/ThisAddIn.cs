namespace RainClassroom.Globals
{
    /// <summary>
    /// The add-in's state during a slide show. Partial: the state, the UI members and the host members live in separate files; none keeps a WPF type in a field of this class, so the data classes load without WPF.
    /// </summary>
    public static partial class ThisAddIn
    {
        public static RainUser ActiveUser { get; set; }
        public static RainLesson ActiveLesson { get; set; }
        public static RainPresentation ActivePres { get; set; }
        public static RainMessager RainMessager { get; set; }
        public static ParticipationList Participations { get; set; }
    }
}
