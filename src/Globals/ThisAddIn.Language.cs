namespace RainClassroom.Globals
{
    public static partial class ThisAddIn
    {
        /// <summary>
        /// The user's chosen UI language; SelectedLanguage.CultureName is handed to the view's LanguageHelper.
        /// </summary>
        public static Rain.Data.LanguageHelper LanguageHelperObj { get; } = new Rain.Data.LanguageHelper();
    }
}
