namespace RainClassroom.Globals
{
    public static partial class ThisAddIn
    {
        /// <summary>
        /// 用户选择的界面语言；SelectedLanguage.CultureName 交给界面的 LanguageHelper。
        /// </summary>
        public static Rain.Data.LanguageHelper LanguageHelperObj { get; } = new Rain.Data.LanguageHelper();
    }
}
