/*
 * Checks that menu and message texts follow LanguageHelper.SetLanguage, and that an unsupported
 * culture keeps the previous language. The finally block restores zh-CN for later tests, which
 * share this static state.
 */
using Rain.Data;
using Xunit;

namespace RainClassroom.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void Texts_FollowSetLanguage()
        {
            LanguageHelper lho = new LanguageHelper();
            try
            {
                lho.SetLanguage("zh-CN");
                Rain.MenuItem item = new Rain.MenuItem("showpost", "menuitem_post", null, "showpost", true);
                Assert.Equal("投稿", item.Text);
                Assert.Equal("确定把这条投稿发送给全班？", lho.GetMsgLabelValue("sendpostconfirm", true));

                lho.SetLanguage("en");
                // fr-FR after en is expected to leave en in use. Reassigning TKey to itself makes
                // the item read its text again in the current language.
                lho.SetLanguage("fr-FR");
                item.TKey = item.TKey;

                Assert.Equal("Posts", item.Text);
                Assert.Equal("Pause", lho.GetMsgLabelValue("pause"));
                Assert.Equal("en", ResourcesManager.CurrentUsedCultureName);
            }
            finally
            {
                lho.SetLanguage("zh-CN");
            }
        }
    }
}
