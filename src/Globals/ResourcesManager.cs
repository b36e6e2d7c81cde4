namespace RainClassroom
{
    /// <summary>
    /// The culture that the add-in's texts are in; sent to the server with each request.
    /// </summary>
    public static class ResourcesManager
    {
        public static string CurrentUsedCultureName { get; internal set; } = "zh-CN";
    }
}
