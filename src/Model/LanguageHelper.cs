/*
 * Holds the current interface language and serves texts by key from RainData.Properties.Resources.
 * SetLanguage sets the resources' English flag, stores the culture name in ResourcesManager,
 * replaces SelectedLanguage when the name differs, and then raises "Item[]" so every indexer
 * binding reads its text again. The indexer and GetMsgLabelValue use the same Resources.GetString,
 * so both follow the switch.
 */
using RainClassroom;

namespace Rain.Data
{
    /// <summary>
    /// 界面语言（中文/英文）。XAML 资源 "LanguageHelper" 和 ThisAddIn.LanguageHelperObj；
    /// XAML 可用 {Binding [key], Source={StaticResource LanguageHelper}} 取文字。
    /// </summary>
    public class LanguageHelper : NotifyBase
    {
        /// <summary>
        /// Starts from ResourcesManager.CurrentUsedCultureName as it stands at construction; this
        /// name is not checked against the four names SetLanguage accepts.
        /// </summary>
        private LanguageInfo selectedLanguage = new LanguageInfo(ResourcesManager.CurrentUsedCultureName);

        public LanguageInfo SelectedLanguage
        {
            get { return selectedLanguage; }
            private set { Set(ref selectedLanguage, value); }
        }

        /// <summary>
        /// 某个键在当前语言中的文字。
        /// </summary>
        public string this[string key]
        {
            get { return RainData.Properties.Resources.GetString(key); }
        }

        /// <summary>
        /// 切换到中文（zh-CN、zh-Hans）或英文（en、en-US）；其他名称不改变语言。
        /// </summary>
        public void SetLanguage(string cultureName)
        {
            if (cultureName == "zh-CN" || cultureName == "zh-Hans")
            {
                RainData.Properties.Resources.English = false;
            }
            else if (cultureName == "en-US" || cultureName == "en")
            {
                RainData.Properties.Resources.English = true;
            }
            else
            {
                // Any other name, such as "en-GB", returns before anything is written, so the
                // stored culture, SelectedLanguage and the bindings all keep the old language.
                return;
            }
            ResourcesManager.CurrentUsedCultureName = cultureName;
            // Names are compared, not languages: going from "en-US" to "en" still creates a new
            // LanguageInfo.
            if (selectedLanguage.CultureName != cultureName)
            {
                SelectedLanguage = new LanguageInfo(cultureName);
            }
            // "Item[]" is the property name WPF watches for indexer bindings; it is raised even
            // when the language did not change, so every [key] text is read again.
            OnPropertyChanged("Item[]");
        }

        public string GetMsgLabelValue(string key)
        {
            return GetMsgLabelValue(key, false);
        }

        /// <summary>
        /// 文字（label）或提示信息（msg：确认框中的整句提问）在当前语言中的值。
        /// </summary>
        /// <param name="isMsg">true：取提示信息 "msg_&lt;key&gt;"</param>
        public string GetMsgLabelValue(string key, bool isMsg)
        {
            // For example, key "delete" with isMsg true reads "msg_delete"; with isMsg false it
            // reads "delete".
            return RainData.Properties.Resources.GetString(isMsg ? "msg_" + key : key);
        }
    }

    public class LanguageInfo
    {
        public LanguageInfo(string cultureName)
        {
            CultureName = cultureName;
        }

        public string CultureName { get; private set; }
    }
}
