using Rain.Data;
using Xunit;

namespace RainClassroom.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void ZoomAndAngleSteps_StopOrWrapAtTheirEnds()
        {
            Assert.Equal(1.25, DoubleScale.GetNext(1));
            Assert.Equal(3, DoubleScale.GetNext(3));
            DoubleScale.Compare(3);
            Assert.True(DoubleScale.ReachMax);
            Assert.False(DoubleScale.ReachMin);
            Assert.Equal(0.5, DoubleScale.GetPrevious(0.5));
            DoubleScale.Compare(0.5);
            Assert.True(DoubleScale.ReachMin);
            Assert.False(DoubleScale.ReachMax);
            Assert.Equal(90, DoubleAngle.GetNext(0));
            Assert.Equal(0, DoubleAngle.GetNext(270));
        }

        [Fact]
        public void StatusClear_TurnsEveryFlagOffAndEmptiesTexts()
        {
            var vm = new SendConfirmVM
            {
                SendingText = "a", SendingTip = "b", ConfirmText = "c", ConfirmTip = "d",
                SendingVisible = true, FailedVisible = true, SuccessVisible = true, ConfirmVisible = true
            };
            int changes = 0;
            vm.PropertyChanged += (s, e) => changes++;

            vm.StatusClear();
            vm.StatusClear();

            Assert.Equal(8, changes);
            Assert.False(vm.SendingVisible || vm.FailedVisible || vm.SuccessVisible || vm.ConfirmVisible);
            Assert.True(string.IsNullOrEmpty(vm.SendingText + vm.SendingTip + vm.ConfirmText + vm.ConfirmTip));
        }

        [Fact]
        public void MenuItemText_FollowsSetLanguage()
        {
            var lho = new LanguageHelper();
            try
            {
                lho.SetLanguage("zh-CN");
                var item = new Rain.MenuItem("showpost", "menuitem_post", null, "showpost", true);
                Assert.Equal("投稿", item.Text);

                lho.SetLanguage("en-US");
                item.TKey = item.TKey;

                Assert.Equal("Posts", item.Text);
                Assert.Equal("en-US", ResourcesManager.CurrentUsedCultureName);
                Assert.Equal("en-US", lho.SelectedLanguage.CultureName);
            }
            finally
            {
                lho.SetLanguage("zh-CN");
            }
        }

        [Fact]
        public void GetMsgLableValue_InBothLanguages()
        {
            var lho = new LanguageHelper();
            try
            {
                lho.SetLanguage("zh-Hans");
                Assert.Equal("暂停", lho.GetMsgLableValue("pause"));
                Assert.Equal("确定把这条投稿发送给全班？", lho.GetMsgLableValue("sendpostconfirm", true));

                lho.SetLanguage("en");
                lho.SetLanguage("fr-FR");
                Assert.Equal("Pause", lho.GetMsgLableValue("pause"));
                Assert.Equal("Send this post to the whole class?", lho.GetMsgLableValue("sendpostconfirm", true));
                Assert.Equal("en", ResourcesManager.CurrentUsedCultureName);
            }
            finally
            {
                lho.SetLanguage("zh-CN");
            }
        }
    }
}
