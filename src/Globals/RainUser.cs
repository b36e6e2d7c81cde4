namespace RainClassroom
{
    /// <summary>
    /// The signed-in teacher.
    /// </summary>
    public class RainUser
    {
        public int UserID { get; set; }
        public string Auth { get; set; }
    }
}
