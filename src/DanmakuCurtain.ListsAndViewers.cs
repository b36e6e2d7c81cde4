/*
 * Handles the clicks, list paging and picture viewers of the classroom activity bar: sliding the
 * bar out, stopping polling timers when their page hides, rebuilding the problem menu, browsing
 * the paper library, and sending papers, posts and replies. Sending is done in two steps: a click
 * fills SCVM, stores the action in SendMethod and calls ShowConfirm, and SendConfirm_Click later
 * runs whichever action was stored. Most item mouse-down handlers act only when the item's
 * ScaleTransform.ScaleX is above 1, which is how an enlarged, focused item is told apart from the
 * rest. The post and reply viewers share zoom, rotate and drag logic through the PicTextVM
 * instances PVM and SRVM. ptVM points at whichever of the two was last sent or dragged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using RainClassroom;
using RainClassroom.Lesson;

namespace Rain
{
    /// <summary>
    /// 课堂活动栏
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        #region 滑入滑出动画

        /// <summary>
        /// 滑出动画
        /// </summary>
        public void AnimateSlideOut()
        {
            // The cubic ease-out makes the shrink start fast and slow down as ScaleX nears 0 over
            // the 0.2 s run.
            CubicEase ease = new CubicEase();
            ease.EasingMode = EasingMode.EaseOut;
            // With FillBehavior.Stop, ScaleX returns to its base value once the animation ends
            // instead of holding 0, so the Completed handler must hide or switch away from the bar
            // itself.
            DoubleAnimation animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = ease
            };
            // The cleanup is marshalled through the add-in's Dispatcher.Invoke so that the parent
            // window call, HideThumbnail and slideshow activation run on that dispatcher's thread.
            // The steps run in a fixed order: notify the parent window, hide the thumbnail, stop
            // doubt polling, then give focus back to the slideshow window.
            animation.Completed += (s, a) =>
            {
                Globals.ThisAddIn.Dispatcher.Invoke(
                    new Action(
                    delegate
                    {
                        ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
                        HideThumbnail(true);
                        doubtsUpdateTimer.Change(-1, -1);
                        ActiveSlideShowWnd();
                    }));
            };
            // Only ScaleX is animated, so the bar collapses horizontally around the transform's
            // center while its height stays the same.
            slideScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
        }

        #endregion


        #region 所有页面状态转换

        /// <summary>
        /// 可见页面发生变化
        /// </summary>
        private void GridVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler is wired to IsVisibleChanged-style events, so NewValue is the boxed new
            // visibility flag of the sender grid.
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                VisibleElement = sender as UIElement;
            }
            else
            {
                VisibleElement = null;
                // Each polling timer is stopped only when its own grid is no longer visible.
                // Hiding one page therefore leaves the timers of a page that is still shown
                // running, and Change(-1, -1) disables a timer without disposing it.
                if (columnChartGrid.Visibility != Visibility.Visible)
                {
                    colChartUpdateTimer.Change(-1, -1);
                }

                if (slidesGrid.Visibility != Visibility.Visible)
                {
                    doubtsUpdateTimer.Change(-1, -1);
                }

                if (pieChartGrid.Visibility != Visibility.Visible)
                {
                    // paperQuizTimer is tied to the pie chart page as well, so both stop together
                    // when that page hides.
                    pieChartUpdateTimer.Change(-1, -1);
                    paperQuizTimer.Change(-1, -1);
                }

                if (paperGrid.Visibility != Visibility.Visible)
                {
                    quizListTimer.Change(-1, -1);
                }

                // The shared countdown keeps running through page changes while a problem slide
                // with a problem exists. It is stopped, and countTimerStarted reset, only when
                // there is no problem.
                if (ProblemSlide == null || ProblemSlide.Problem == null)
                {
                    countTimerStarted = false;
                    synCountDownTimer.Change(-1, -1);
                }
            }

            // This check runs on both show and hide, so any visibility change while paperGrid is
            // shown restarts quiz-list polling: first tick at once, then every 500 ms.
            if (paperGrid.Visibility == Visibility.Visible)
            {
                quizListTimer.Change(0, 500);
            }
        }

        #endregion



        #region 课堂活动与菜单控制

        /// <summary>
        /// 课堂活动页可见性变化事件
        /// </summary>
        private void ProblemCanvas_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                // The problem menu is rebuilt only when the current slide carries a problem, and
                // the first menu entry is then selected.
                if (ProblemSlide != null && ProblemSlide.Problem != null)
                {
                    SwitchProbMenu(ProblemSlide.Problem.IsSend);
                    menuList.SelectedIndex = 0;
                }
            }
            else
            {
                // On hide, only the problemMenus entries are removed from menuItems. Other menu
                // entries stay in place.
                for (int i = 0; i < problemMenus.Count; i++)
                {
                    if (menuItems.Contains(problemMenus[i]))
                        menuItems.Remove(problemMenus[i]);
                }
            }
            menuList.ItemsSource = menuItems;
        }

        /// <summary>
        /// 发送课堂活动打钩
        /// </summary>
        private void SendProblem_Checked(object sender, RoutedEventArgs e)
        {
            SwitchProbMenu(true);
            menuList.ItemsSource = menuItems;
        }

        /// <summary>
        /// 发送课堂活动不打钩
        /// </summary>
        private void SendProblem_Unchecked(object sender, RoutedEventArgs e)
        {
            SwitchProbMenu(false);
            menuList.ItemsSource = menuItems;
        }

        /// <summary>
        /// 清除菜单
        /// </summary>
        private void ClearProbMenu()
        {
            // This is the same removal as on hide. It strips every problemMenus entry that is
            // currently in menuItems, so SwitchProbMenu can re-add a fresh set without duplicates.
            for (int i = 0; i < problemMenus.Count; i++)
            {
                if (menuItems.Contains(problemMenus[i]))
                    menuItems.Remove(problemMenus[i]);
            }
        }

        /// <summary>
        /// 切换课堂活动菜单
        /// </summary>
        /// <param name="probSent">是否已发送</param>
        private void SwitchProbMenu(bool probSent)
        {
            // Both the inserted entries and sendProblemMenu are cleared first, so switching
            // repeatedly between sent and unsent never stacks entries.
            ClearProbMenu();
            sendProblemMenu.Clear();

            if (probSent)
            {
                // Index 0 is the unsent-state entry. Indexes 1 to 3 are for a sent problem: 1 is
                // always added, 2 only when CDVM.HasLimit is set, and 3 only while CDVM.Ended is
                // false. Any index above 3 matches no case and is skipped. Example: sent with
                // HasLimit false and Ended false gives [problemMenus[1], problemMenus[3]].
                for (int i = 1; i < problemMenus.Count; i++)
                {
                    switch (i)
                    {
                        case 1:
                            sendProblemMenu.Add(problemMenus[i]);
                            break;
                        case 2:
                            if (CDVM.HasLimit)
                                sendProblemMenu.Add(problemMenus[i]);
                            break;
                        case 3:
                            if (!CDVM.Ended)
                                sendProblemMenu.Add(problemMenus[i]);
                            break;
                    }
                }
            }
            else
            {
                sendProblemMenu.Add(problemMenus[0]);
            }

            // After ClearProbMenu none of these entries are present, so each is inserted at index
            // 0, 1, and so on in order. The problem entries then lead the menu, ahead of the other
            // items.
            for (int i = 0; i < sendProblemMenu.Count; i++)
            {
                if (!menuItems.Contains(sendProblemMenu[i]))
                    menuItems.Insert(i, sendProblemMenu[i]);
            }
        }

        #endregion



        #region 试卷库与发送

        /// <summary>
        /// 返回，隐藏当前页面
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // HideCurUIElement takes the flag by ref. Its result is not used by the back button.
            bool handled = false;
            HideCurUIElement(ref handled, true);
        }

        /// <summary>
        /// 试卷库的文件夹项
        /// </summary>
        private void PaperFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The item's Tag holds a nullable selection flag. Only a selected folder, with a list
            // selection present, opens; null or false does nothing.
            bool? isSelected = (bool?)((Grid)sender).Tag;
            if (isSelected == true && paperList.SelectedItem != null)
            {
                PaperFolderClick();
            }
        }

        /// <summary>
        /// 点击文件夹后的动作
        /// </summary>
        private void PaperFolderClick()
        {
            PaperQuizInfo pqInfo = (PaperQuizInfo)paperList.SelectedItem;
            // PM.UpdatePaperQuizDirectory is called with the folder's Direct_id before
            // PaperQuizList is rebound, so the list shows the entered folder's contents.
            Globals.ThisAddIn.ActiveUser.PM.UpdatePaperQuizDirectory(pqInfo.Direct_id);
            // UpperID remembers the folder just entered. BackPaperList_Click passes it to
            // BackPaperDirectory so that folder can be reselected in the parent list. FolderLevel
            // counts depth and is decremented there.
            QVM.UpperID = pqInfo.Direct_id;
            QVM.FolderLevel++;
            paperList.ItemsSource = Globals.ThisAddIn.ActiveUser.PM.PaperQuizList;
            sendCGrid.Visibility = Visibility.Collapsed;
            paperGrid.Visibility = Visibility.Visible;
            Globals.ThisAddIn.NTWinActivate(true);
            // A non-empty folder selects and scrolls to its first item and resumes polling. An
            // empty one shows folderEmpty instead of rootEmpty and focuses the back button so the
            // keyboard can leave.
            if (paperList.Items.Count > 0)
            {
                paperList.SelectedIndex = 0;
                paperList.ScrollIntoView(paperList.Items[paperList.SelectedIndex]);
                quizListTimer.Change(0, 500);
            }
            else
            {
                rootEmpty.Visibility = Visibility.Collapsed;
                folderEmpty.Visibility = Visibility.Visible;
                pqBackListBtn.Focus();
            }
        }

        /// <summary>
        /// 试卷库的试卷项
        /// </summary>
        private void PaperItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool? isSelected = (bool?)((Grid)sender).Tag;
            if (isSelected == true && paperList.SelectedItem != null)
            {
                PaperItemClick();
            }
        }

        /// <summary>
        /// 点击试卷后的动作
        /// </summary>
        private void PaperItemClick()
        {
            PaperQuizInfo pqInfo = (PaperQuizInfo)paperList.SelectedItem;
            // Papers go through the confirm dialog. Quizzes skip it and open the pie chart
            // directly, with PieChartInfo stored before ShowPieChart is called.
            if (pqInfo.IsPaper)
            {
                SCVM.StatusClear();
                // The prompt is the localized label followed by the title in 「」 brackets and a
                // trailing question mark.
                SCVM.ConfirmText = LHO.GetMsgLabelValue("sendconfirm", true) + "「" + pqInfo.Title + "」?";
                SCVM.ConfirmVisible = true;
                // SendMethod must be set before the dialog opens, because the confirm button only
                // calls whatever delegate is stored.
                SendMethod = SendPaper;
                ShowConfirm();
                sendCancelBtn.Focus();
            }
            else
            {
                PieChartInfo = pqInfo;
                ShowPieChart(pqInfo.Quiz_id);
            }
        }

        /// <summary>
        /// 返回上一文件夹
        /// </summary>
        /// <param name="id">文件夹ID</param>
        private void BackPaperDirectory(int id)
        {
            // Going up rebinds the list to PathList and looks for the entry that was left. Folders
            // match on Direct_id, papers on Paper_id and non-papers on Quiz_id. The first match
            // wins, and index 0 is used when nothing matches. Example: id 7 matching a folder at
            // position 3 selects index 3.
            QVM.FolderLevel--;
            paperList.ItemsSource = Globals.ThisAddIn.ActiveUser.PM.PathList;
            int idx = 0;

            for (int i = 0; i < Globals.ThisAddIn.ActiveUser.PM.PathList.Count; i++)
            {
                if ((Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsFolder
                    && id == Globals.ThisAddIn.ActiveUser.PM.PathList[i].Direct_id)
                    || (Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsPaper
                    && id == Globals.ThisAddIn.ActiveUser.PM.PathList[i].Paper_id)
                    || (!Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsPaper
                    && id == Globals.ThisAddIn.ActiveUser.PM.PathList[i].Quiz_id))
                {
                    idx = i;
                    break;
                }
            }

            paperList.SelectedIndex = idx;
            Globals.ThisAddIn.NTWinActivate(true);
            quizListTimer.Change(0, 500);
        }

        /// <summary>
        /// 点击返回文件夹的按钮
        /// </summary>
        private void BackPaperList_Click(object sender, RoutedEventArgs e)
        {
            BackPaperDirectory(QVM.UpperID);
        }

        /// <summary>
        /// 发送试卷前的确认
        /// </summary>
        private void SendConfirm_Click(object sender, RoutedEventArgs e)
        {
            // SendMethod runs whichever action was stored last: SendPaper, CollectPaper, SendPost
            // or SendSubjReply in this file. A click-to-send handler must therefore have run
            // first.
            SendMethod();
        }

        /// <summary>
        /// 取消发送
        /// </summary>
        private void SendCancel_Click(object sender, RoutedEventArgs e)
        {
            sendCGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 发送试卷
        /// </summary>
        private void SendPaper()
        {
            PaperQuizInfo pqInfo = (PaperQuizInfo)paperList.SelectedItem;
            // The selection is read again when confirm is pressed. A quiz entry sends nothing, and
            // the dialog stays as it was.
            if (pqInfo.IsPaper)
            {
                // Success here shows only the sending state. The success message comes later from
                // QuizSent.
                if (Globals.ThisAddIn.ActiveUser.PM.SendQuiz(ref pqInfo))
                {
                    SCVM.StatusClear();
                    SCVM.SendingVisible = true;
                    ShowConfirm();
                    quizListTimer.Change(0, 500);
                }
                else
                {
                    SCVM.StatusClear();
                    SCVM.FailedVisible = true;
                    ShowConfirm();
                    // popupTimer is started after failure and after success (in QuizSent), but not
                    // for the sending state. That state stays up until QuizSent replaces it.
                    popupTimer.Start();
                }
            }
        }

        /// <summary>
        /// 发送成功
        /// </summary>
        public void QuizSent()
        {
            // A late success only updates the dialog if it is still open. If the user has already
            // cancelled, nothing is shown.
            if (sendCGrid.Visibility == Visibility.Visible)
            {
                SCVM.StatusClear();
                SCVM.SuccessVisible = true;
                ShowConfirm();
                popupTimer.Start();
            }
        }

        #endregion



        #region 计时器选项与发送

        /// <summary>
        /// 计时器表项
        /// </summary>
        private void TimerOption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender grid sits inside a Viewbox whose LayoutTransform must be a
            // ScaleTransform. Only the enlarged option, with ScaleX above 1, acts, and any other
            // layout makes these casts throw.
            if (((ScaleTransform)((Viewbox)((Grid)sender).Parent).LayoutTransform).ScaleX > 1)
            {
                TimerOptionClick();
            }
        }

        /// <summary>
        /// 计时方式选项卡中的按钮点击
        /// </summary>
        private void TimerOptionClick()
        {
            // The as-cast leaves null when there is no ProblemTimerItem selection, and reading
            // NumScale then throws, so a timer option must be selected.
            ProblemTimerItem ptItem = timerList.SelectedItem as ProblemTimerItem;

            // SECOND sends Num as is and MINUTE multiplies it by IVAL; both set HasLimit. Any
            // other scale sends -1 and clears HasLimit, but only when the item is Sendable.
            // Example: a MINUTE item with Num 3 sends 3 * IVAL.
            switch (ptItem.NumScale)
            {
                case TimeScale.SECOND:
                    CDVM.HasLimit = true;
                    SendLimit(Convert.ToInt32(ptItem.Num));
                    break;
                case TimeScale.MINUTE:
                    CDVM.HasLimit = true;
                    SendLimit(Convert.ToInt32(ptItem.Num) * IVAL);
                    break;
                default:
                    if (ptItem.Sendable)
                    {
                        CDVM.HasLimit = false;
                        SendLimit(-1);
                    }
                    break;
            }

            // The timer page closes only for Sendable items. A timed item that isn't Sendable
            // still sends its limit, but the page stays open.
            if (ptItem.Sendable)
                problemGrid.Visibility = Visibility.Collapsed;
        }

        #endregion


        #region 课堂活动图片修改


        #region 缩略图


        /// <summary>
        /// 缩略图被点击
        /// </summary>
        private void Thumbnail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the timer options, here the ScaleTransform is the Grid's own LayoutTransform,
            // and ScaleX above 1 marks the focused thumbnail.
            if (((ScaleTransform)((Grid)sender).LayoutTransform).ScaleX > 1)
            {
                ThumbnailClick();
            }
        }

        /// <summary>
        /// 点击课件缩略图响应
        /// </summary>
        /// <returns>点击响应是否成功</returns>
        private bool ThumbnailClick()
        {
            // A positive window handle means a slideshow window exists. Without one, the click
            // does nothing and returns false, and the thumbnails stay shown.
            if (((NTWin)parentWin).SlideShowWndHandle > 0)
            {
                Slide slide = (Slide)slideList.SelectedItem;

                // The slideshow is asked to change slide only when the chosen slide differs from
                // the current one. The thumbnails are hidden in both cases.
                if (slide.SlideIndex != Globals.ThisAddIn.CurrentSlideIndex)
                {
                    Globals.ThisAddIn.SlideShowWnd_GotoSlide(slide.SlideIndex);
                }

                HideThumbnail(true);
                return true;
            }

            return false;
        }

        #endregion



        #region 老师端发布说明


        /// <summary>
        /// 发布列表项
        /// </summary>
        private void PostItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the Viewbox itself, whose LayoutTransform is checked for the enlarged
            // state.
            if (((ScaleTransform)((Viewbox)sender).LayoutTransform).ScaleX > 1)
            {
                PostItemClick();
            }
        }

        /// <summary>
        /// 点击发布列表项
        /// </summary>
        private void PostItemClick()
        {
            // The list is collapsed before ShowPost opens the post at the same selected index.
            postListGrid.Visibility = Visibility.Collapsed;
            ShowPost(postList.SelectedIndex);
        }

        #endregion



        #region 课堂问答


        /// <summary>
        /// 问答回复列表项
        /// </summary>
        private void RepoItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the enlarged reply item, whose Viewbox ScaleX is above 1, opens the reply
            // viewer.
            if (((ScaleTransform)((Viewbox)sender).LayoutTransform).ScaleX > 1)
            {
                ShowSubjQuesReply();
            }
        }

        #endregion


        #region 问卷结果


        /// <summary>
        /// 收集结果按钮被点击
        /// </summary>
        private void CollectPaper_Click(object sender, RoutedEventArgs e)
        {
            SCVM.StatusClear();
            SCVM.ConfirmText = LHO.GetMsgLabelValue("confirmcollect", true);
            SCVM.ConfirmTip = LHO.GetMsgLabelValue("confirmcollecttip", true);
            SCVM.ConfirmVisible = true;
            // The confirm dialog carries a tip line here besides the text, and CollectPaper runs
            // only after confirmation.
            SendMethod = CollectPaper;
            ShowConfirm();
            sendCancelBtn.Focus();
        }

        /// <summary>
        /// 发送结束问卷调查的消息
        /// </summary>
        private void CollectPaper()
        {
            // Nothing is posted unless the current lesson has a positive QuizID. The request sends
            // the user id, token, UI culture and that quiz id.
            if (Globals.ThisAddIn.ActiveLesson.PCRM.QuizID > 0)
            {
                RainUser user = Globals.ThisAddIn.ActiveUser;
                var ret = Utils.PostJSON(
                    "/api/quiz/quiz_finish_pc",
                    new
                    {
                        authorid = user.UserID,
                        token = user.Auth,
                        version = "1.3",
                        language = ResourcesManager.CurrentUsedCultureName,
                        quiz_id = Globals.ThisAddIn.ActiveLesson.PCRM.QuizID
                    },
                    100000, 0, 0);
                // On failure the dialog is left open as it was. On success it closes and
                // collectBtn is disabled, so results can't be collected twice.
                if (ret.OK)
                {
                    SCVM.StatusClear();
                    sendCGrid.Visibility = Visibility.Collapsed;
                    collectBtn.IsEnabled = false;
                }
            }
        }

        #endregion

        #endregion


        #region 列表项翻页及消息相关

        /// <summary>
        /// 列表项鼠标移动
        /// </summary>
        private void SubjReplyList_OnMouseMove(object sender, MouseEventArgs e)
        {
            // The navigation buttons are shown on mouse move only when the reply list has items.
            CVM.NavigateBtnVisible = subjReList.Items.Count > 0;
        }

        /// <summary>
        /// 上一个
        /// </summary>
        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            // At the first item the click does nothing. With no selection (-1) the list only
            // scrolls to its first item and nothing gets selected.
            if (CurList != null && CurList.SelectedIndex == 0)
                return;

            if (CurList != null && CurList.SelectedIndex > 0)
            {
                CurList.SelectedIndex--;
                ListBox lb = CurList as ListBox;
                lb.ScrollIntoView(lb.Items[lb.SelectedIndex]);
            }
            else if (CurList != null)
            {
                ListBox lb = CurList as ListBox;
                lb.ScrollIntoView(lb.Items[0]);
            }
        }

        /// <summary>
        /// 下一个
        /// </summary>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // For an empty list Count - 1 is -1 and equals the unselected index, so the method
            // returns here before any item access. With no selection in a non-empty list, it
            // scrolls to the last item without selecting it.
            if (CurList != null && CurList.SelectedIndex == CurList.Items.Count - 1)
                return;

            if (CurList != null && CurList.SelectedIndex < CurList.Items.Count - 1 && CurList.SelectedIndex >= 0)
            {
                CurList.SelectedIndex++;
                ListBox lb = CurList as ListBox;
                lb.ScrollIntoView(lb.Items[lb.SelectedIndex]);
            }
            else if (CurList != null)
            {
                ListBox lb = CurList as ListBox;
                lb.ScrollIntoView(lb.Items[lb.Items.Count - 1]);
            }
        }

        #endregion


        #region 发布说明


        #region 页面切换与界面状态

        #region 设置按钮状态

        /// <summary>
        /// 设置发布说明前后翻页按钮的启用禁用状态
        /// </summary>
        private void SetPostPNStatus()
        {
            // This method only disables buttons. They are re-enabled by the opposite paging
            // handler, so a one-item list ends up with both buttons disabled.
            if (postList.SelectedIndex == 0)
            {
                postToolDics["toolprevious"].IsEnabled = false;
            }
            if (postList.SelectedIndex == postList.Items.Count - 1)
            {
                postToolDics["toolnext"].IsEnabled = false;
            }
        }

        #endregion


        #region 前后翻页命令

        /// <summary>
        /// 发布说明的上一个
        /// </summary>
        private void PreviousPost_Click(object sender, RoutedEventArgs e)
        {
            if (postList.Items.Count > 0 && postList.SelectedIndex > 0)
                postList.SelectedIndex--;
            // Moving back always leaves an item after the current one, so Next is re-enabled
            // without any check.
            postToolDics["toolnext"].IsEnabled = true;
            SetPostItem(postList.SelectedItem as PostInfo);
            SetPostTools();
            postToolList.Focus();
            // The post id is read from PostList at the list's selected index, so postList and
            // PostList must stay in the same order.
            Globals.ThisAddIn.RainMessager.Send(new
            {
                op = "postshown",
                lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                postid = Globals.ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID,
                msgid = RainProtocol.NewMsgID()
            });
        }

        /// <summary>
        /// 发布说明的下一个
        /// </summary>
        private void NextPost_Click(object sender, RoutedEventArgs e)
        {
            if (postList.Items.Count > 0 && postList.SelectedIndex < postList.Items.Count - 1)
                postList.SelectedIndex++;
            // Moving forward always leaves an item before the current one, so Previous is
            // re-enabled without any check.
            postToolDics["toolprevious"].IsEnabled = true;
            SetPostItem(postList.SelectedItem as PostInfo);
            SetPostTools();
            postToolList.Focus();
            Globals.ThisAddIn.RainMessager.Send(new
            {
                op = "postshown",
                lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                postid = Globals.ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID,
                msgid = RainProtocol.NewMsgID()
            });
        }

        #endregion


        #region 滚动条及定位移动

        /// <summary>
        /// 发送项容器大小改变
        /// </summary>
        private void PostVb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the text is taller than its Viewbox, the bottom margin is reduced so the box
            // grows by the height the text would need. Example: text width 600 and box width 300
            // give scale 2; a box height of 200 becomes 400, so Bottom drops by 200.
            if (postTxtVb.ActualHeight < postTb.ActualHeight)
            {
                Thickness tk = postTxtVb.Margin;
                double scale = postTb.ActualWidth / postTxtVb.ActualWidth;
                double height = postTxtVb.ActualHeight * scale;
                tk.Bottom -= (height - postTxtVb.ActualHeight);
                postTxtVb.Margin = tk;
            }
        }

        /// <summary>
        /// 回复项容器大小改变
        /// </summary>
        private void SubjVb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This mirrors PostVb_SizeChanged for the reply text, growing subjTxtVb by the height
            // that the width ratio implies.
            if (subjTxtVb.ActualHeight < subjTb.ActualHeight)
            {
                Thickness tk = subjTxtVb.Margin;
                double scale = subjTb.ActualWidth / subjTxtVb.ActualWidth;
                double height = subjTxtVb.ActualHeight * scale;
                tk.Bottom -= (height - subjTxtVb.ActualHeight);
                subjTxtVb.Margin = tk;
            }
        }

        #endregion


        #region 内容切换

        /// <summary>
        /// 设置当前发布说明项的值
        /// </summary>
        /// <param name="item">要设置的发布说明项</param>
        private void SetPostItem(PostInfo item)
        {
            PVM.SetModel(item);
            // The margins are design values for a 1366×768 layout, scaled by the current width and
            // height. Example: a WidthScale of 1920 turns the left 60 into about 84.3. Setting
            // them here also undoes any earlier reduction made by PostVb_SizeChanged.
            postTxtVb.Margin = new Thickness(
                60d * CVM.WidthScale / 1366d,
                120d * CVM.HeightScale / 768d,
                146d * CVM.WidthScale / 1366d,
                88d * CVM.HeightScale / 768d);
        }

        #endregion


        #region 图文切换

        /// <summary>
        /// 点击显示图片
        /// </summary>
        private void ShowPostPic_Click(object sender, RoutedEventArgs e)
        {
            ShowPostPic(true);
        }

        /// <summary>
        /// 点击显示文字
        /// </summary>
        private void ShowPostText_Click(object sender, RoutedEventArgs e)
        {
            ShowPostPic(false);
        }

        /// <summary>
        /// 显示图片或文字
        /// </summary>
        private void ShowPostPic(bool showpic)
        {
            // The status is cleared before ShowPic changes, and the toolbar is rebuilt before
            // index 2 is selected, so the selection refers to the new tool set.
            ClearPostStatus();
            PVM.ShowPic = showpic;
            SetPostTools();
            postToolList.SelectedIndex = 2;
        }

        /// <summary>
        /// 清空状态
        /// </summary>
        private void ClearPostStatus()
        {
            PVM.ClearStatus();
        }

        #endregion


        #region 放大缩小

        /// <summary>
        /// 设置缩放相关状态
        /// </summary>
        private void SetPostZoomStatus()
        {
            // DoubleScale.Compare must run first, because ReachMax and ReachMin are read right
            // after it for the current zoom. Those two flags then drive both the view model and
            // the toolbar buttons.
            DoubleScale.Compare(PVM.ZoomScale);
            PVM.MaxScaleEnable = !DoubleScale.ReachMax;
            PVM.MinScaleEnable = !DoubleScale.ReachMin;
            postToolDics["toolenlarge"].IsEnabled = PVM.MaxScaleEnable;
            postToolDics["toolnarrow"].IsEnabled = PVM.MinScaleEnable;
            // Any pan is dropped on each zoom step, so the picture recenters.
            PVM.TranslateX = 0;
            PVM.TranslateY = 0;

            if (postTxtVb.ActualHeight < postTb.ActualHeight)
            {
                // If the text overflows, the view is shifted up by half of (top margin + box
                // height − HeightScale). Example: 120 + 700 − 768 = 52 gives TranslateY = −26.
                PVM.TranslateY = -(postTxtVb.Margin.Top + postTxtVb.ActualHeight - CVM.HeightScale) / 2;
            }
        }

        /// <summary>
        /// 放大
        /// </summary>
        private void PostEnlarge_Click(object sender, RoutedEventArgs e)
        {
            PVM.ZoomScale = DoubleScale.GetNext(PVM.ZoomScale);
            SetPostZoomStatus();
        }

        /// <summary>
        /// 缩小
        /// </summary>
        private void PostNarrow_Click(object sender, RoutedEventArgs e)
        {
            PVM.ZoomScale = DoubleScale.GetPrevious(PVM.ZoomScale);
            SetPostZoomStatus();
        }

        #endregion


        #region 旋转命令

        /// <summary>
        /// 旋转图片
        /// </summary>
        private void RotatePostPic_Click(object sender, RoutedEventArgs e)
        {
            // The pan is reset on rotation, because the drag axes in Image_MouseMove depend on the
            // angle.
            PVM.RotateAngle = DoubleAngle.GetNext(PVM.RotateAngle);
            PVM.TranslateX = 0;
            PVM.TranslateY = 0;
        }

        #endregion


        #region 发布命令

        /// <summary>
        /// 发送发布说明
        /// </summary>
        private void SendPost_Click(object sender, RoutedEventArgs e)
        {
            // The confirm dialog opens only while the post can still be sent; SendPost clears that
            // flag.
            if (PVM.SendEnable)
            {
                SCVM.StatusClear();
                SCVM.ConfirmText = LHO.GetMsgLabelValue("sendpostconfirm", true);
                SCVM.ConfirmVisible = true;
                SendMethod = SendPost;
                ShowConfirm();
                sendCancelBtn.Focus();
            }
        }

        /// <summary>
        /// 发送发布说明
        /// </summary>
        private void SendPost()
        {
            // The button and SendEnable are turned off before the message goes out, so a second
            // confirm can't send the same post again. ptVM is pointed at the post viewer.
            postToolDics["toolsendtoall"].IsEnabled = false;
            sendCGrid.Visibility = Visibility.Collapsed;
            ptVM = PVM;
            PVM.SendEnable = false;
            PostInfo post = postList.SelectedItem as PostInfo;
            if (post != null)
            {
                Globals.ThisAddIn.RainMessager.Send(new
                {
                    op = "sendpost",
                    lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                    postid = post.ID
                });
                // The post is marked as sent locally right after the message is queued, with no
                // wait for a reply.
                post.IsSend = true;
            }
        }

        #endregion

        #endregion

        #endregion


        #region 问答


        #region 页面切换与界面状态

        /// <summary>
        /// 显示计时器的选项
        /// </summary>
        private void ShowTimerOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowTimerOptions();
        }

        /// <summary>
        /// 结束问题
        /// </summary>
        private void EndProblem_Click(object sender, RoutedEventArgs e)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                // ProblemID is nullable, and .Value throws InvalidOperationException when it has
                // no value, so the problem must already have an id.
                EndProblemNow(ProblemSlide.Problem.ProblemID.Value);
            }
        }

        #endregion


        #region 图文切换

        /// <summary>
        /// 点击显示图片
        /// </summary>
        private void ShowReplyPic_Click(object sender, RoutedEventArgs e)
        {
            ShowReplyPic(true);
        }

        /// <summary>
        /// 点击显示文字
        /// </summary>
        private void ShowReplyText_Click(object sender, RoutedEventArgs e)
        {
            ShowReplyPic(false);
        }

        /// <summary>
        /// 清空状态
        /// </summary>
        private void ClearReplyStatus()
        {
            SRVM.ClearStatus();
        }

        /// <summary>
        /// 显示图片或文字
        /// </summary>
        private void ShowReplyPic(bool showpic)
        {
            ClearReplyStatus();
            SRVM.ShowPic = showpic;
            SetSubjTools();
            // After the rebuild the reply toolbar selects index 0, whereas the post toolbar
            // selects index 2.
            subjToolList.SelectedIndex = 0;
        }

        #endregion


        #region 放大缩小

        /// <summary>
        /// 设置缩放相关状态
        /// </summary>
        private void SetReplyZoomStatus()
        {
            // This mirrors SetPostZoomStatus for the reply viewer, with the same Compare-first
            // order and the same recentering rule.
            DoubleScale.Compare(SRVM.ZoomScale);
            SRVM.MaxScaleEnable = !DoubleScale.ReachMax;
            SRVM.MinScaleEnable = !DoubleScale.ReachMin;
            subjToolDics["toolenlarge"].IsEnabled = SRVM.MaxScaleEnable;
            subjToolDics["toolnarrow"].IsEnabled = SRVM.MinScaleEnable;
            SRVM.TranslateX = 0;
            SRVM.TranslateY = 0;

            if (subjTxtVb.ActualHeight < subjTb.ActualHeight)
            {
                SRVM.TranslateY = -(subjTxtVb.Margin.Top + subjTxtVb.ActualHeight - CVM.HeightScale) / 2;
            }
        }

        /// <summary>
        /// 放大
        /// </summary>
        private void ReplyEnlarge_Click(object sender, RoutedEventArgs e)
        {
            SRVM.ZoomScale = DoubleScale.GetNext(SRVM.ZoomScale);
            SetReplyZoomStatus();
        }

        /// <summary>
        /// 缩小
        /// </summary>
        private void ReplyNarrow_Click(object sender, RoutedEventArgs e)
        {
            SRVM.ZoomScale = DoubleScale.GetPrevious(SRVM.ZoomScale);
            SetReplyZoomStatus();
        }

        #endregion


        #region 旋转命令

        /// <summary>
        /// 旋转图片
        /// </summary>
        private void RotateReplyPic_Click(object sender, RoutedEventArgs e)
        {
            // The reply pan is reset for the same reason as for posts: dragging maps axes by
            // angle.
            SRVM.RotateAngle = DoubleAngle.GetNext(SRVM.RotateAngle);
            SRVM.TranslateX = 0;
            SRVM.TranslateY = 0;
        }

        #endregion


        #region 发布命令

        /// <summary>
        /// 发送问答回复
        /// </summary>
        private void SendSubjReply_Click(object sender, RoutedEventArgs e)
        {
            if (SRVM.SendEnable)
            {
                SCVM.StatusClear();
                SCVM.ConfirmText = LHO.GetMsgLabelValue("sendsubjreplyconfirm", true);
                SCVM.ConfirmVisible = true;
                SendMethod = SendSubjReply;
                ShowConfirm();
                sendCancelBtn.Focus();
            }
        }

        /// <summary>
        /// 发送回复
        /// </summary>
        private void SendSubjReply()
        {
            // As in SendPost, sending is disabled before the message goes out and ptVM is pointed
            // at the reply viewer.
            subjToolDics["toolsendtoall"].IsEnabled = false;
            sendCGrid.Visibility = Visibility.Collapsed;
            ptVM = SRVM;
            SRVM.SendEnable = false;
            // The reply comes from replyGrid's DataContext, not from a list selection. A null
            // DataContext sends nothing but still closes the dialog.
            SubjQuesReplyInfo reply = replyGrid.DataContext as SubjQuesReplyInfo;
            if (reply != null)
            {
                Globals.ThisAddIn.RainMessager.Send(new
                {
                    op = "sendsproblem",
                    lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                    replyid = reply.ID
                });
                reply.IsSend = true;
            }
        }

        #endregion

        #region Image控件图片拖动与滑动

        /// <summary>
        /// 鼠标按下
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Grid grid = ((Image)sender).Parent as Grid;
                // The start point is measured against the image's parent grid, the same grid that
                // Image_MouseMove measures against, so the deltas line up.
                startPoint = e.GetPosition(grid);
            }
        }

        /// <summary>
        /// 鼠标移动响应
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && startPoint != null)
            {
                Image img = sender as Image;
                Grid rg = img.Parent as Grid;
                curPoint = e.GetPosition(rg);
                // The view model comes from the grid's Tag, so one handler drives both the post
                // and the reply viewers.
                ptVM = rg.Tag as PicTextVM;
                double newX;
                double newY;
                double maxX;
                double minX;
                double maxY;
                double minY;
                double edge = 100d;
                // Screen deltas are divided by ZoomScale because TranslateX and TranslateY are
                // kept in unzoomed units. For the same reason, newX and newY multiply them by
                // ZoomScale before comparing against screen-space bounds.
                double changeX = (curPoint.Value.X - startPoint.Value.X) / ptVM.ZoomScale;
                double changeY = (curPoint.Value.Y - startPoint.Value.Y) / ptVM.ZoomScale;

                // The angle maps to a quarter turn: 0, 90, 180 and 270 give 0 to 3, and 450 gives
                // 1. A negative angle leaves a negative remainder that matches no case, so the
                // picture doesn't move.
                switch ((int)ptVM.RotateAngle / 90 % 4)
                {
                    case 0:
                        newX = ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        // The bounds let the zoomed image edge pass the grid edge by up to edge
                        // (100) pixels. Example: grid width 800, image width 400 and zoom 2 give
                        // minX = −|−400 + 400 + 100| = −100 and maxX = 100.
                        minX = -Math.Abs((-rg.ActualWidth / 2) + (img.ActualWidth / 2)
                            * ptVM.ZoomScale + edge);
                        maxX = Math.Abs((rg.ActualWidth / 2) - (img.ActualWidth / 2)
                            * ptVM.ZoomScale - edge);
                        minY = -Math.Abs((-rg.ActualHeight / 2) + (img.ActualHeight / 2)
                            * ptVM.ZoomScale + edge);
                        maxY = Math.Abs((rg.ActualHeight / 2) - (img.ActualHeight / 2)
                            * ptVM.ZoomScale - edge);
                        if (newX >= minX && newX <= maxX)
                            ptVM.TranslateX += changeX;
                        if (newY >= minY && newY <= maxY)
                            ptVM.TranslateY += changeY;
                        break;
                    // At 90° the image's width and height swap roles in the bounds. A horizontal
                    // drag moves TranslateY the opposite way, and a vertical drag moves
                    // TranslateX.
                    case 1:
                        newX = -ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        minX = -Math.Abs((-rg.ActualWidth / 2) + (img.ActualHeight / 2)
                            * ptVM.ZoomScale + edge);
                        maxX = Math.Abs((rg.ActualWidth / 2) - (img.ActualHeight / 2)
                            * ptVM.ZoomScale - edge);
                        minY = -Math.Abs((-rg.ActualHeight / 2) + (img.ActualWidth / 2)
                            * ptVM.ZoomScale + edge);
                        maxY = Math.Abs((rg.ActualHeight / 2) - (img.ActualWidth / 2)
                            * ptVM.ZoomScale - edge);
                        if (newX >= minX && newX <= maxX)
                            ptVM.TranslateY += -changeX;
                        if (newY >= minY && newY <= maxY)
                            ptVM.TranslateX += changeY;
                        break;
                    // At 180° the bounds match case 0, but both the projected offsets and the
                    // applied changes are negated.
                    case 2:
                        newX = -ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = -ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        minX = -Math.Abs((-rg.ActualWidth / 2) + (img.ActualWidth / 2)
                            * ptVM.ZoomScale + edge);
                        maxX = Math.Abs((rg.ActualWidth / 2) - (img.ActualWidth / 2)
                            * ptVM.ZoomScale - edge);
                        minY = -Math.Abs((-rg.ActualHeight / 2) + (img.ActualHeight / 2)
                            * ptVM.ZoomScale + edge);
                        maxY = Math.Abs((rg.ActualHeight / 2) - (img.ActualHeight / 2)
                            * ptVM.ZoomScale - edge);
                        if (newX >= minX && newX <= maxX)
                            ptVM.TranslateX += -changeX;
                        if (newY >= minY && newY <= maxY)
                            ptVM.TranslateY += -changeY;
                        break;
                    // At 270° the axes swap as at 90°, but with the signs reversed.
                    case 3:
                        newX = ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = -ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        minX = -Math.Abs((-rg.ActualWidth / 2) + (img.ActualHeight / 2)
                            * ptVM.ZoomScale + edge);
                        maxX = Math.Abs((rg.ActualWidth / 2) - (img.ActualHeight / 2)
                            * ptVM.ZoomScale - edge);
                        minY = -Math.Abs((-rg.ActualHeight / 2) + (img.ActualWidth / 2)
                            * ptVM.ZoomScale + edge);
                        maxY = Math.Abs((rg.ActualHeight / 2) - (img.ActualWidth / 2)
                            * ptVM.ZoomScale - edge);
                        if (newX >= minX && newX <= maxX)
                            ptVM.TranslateY += changeX;
                        if (newY >= minY && newY <= maxY)
                            ptVM.TranslateX += -changeY;
                        break;
                }
                // The start point advances on every move, so each step is incremental. Movement on
                // an axis that is out of bounds is dropped rather than saved up.
                startPoint = curPoint;
            }
        }

        /// <summary>
        /// 鼠标释放
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Clearing the start point ends the drag. Image_MouseMove ignores moves while it
                // is null.
                startPoint = null;
            }
        }

        /// <summary>
        /// 响应文字滚动条滚动
        /// </summary>
        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scroll events with no horizontal movement, such as vertical scrolling or a resize,
            // are ignored.
            if (e.HorizontalChange == 0d)
            {
                return;
            }

            if (CurList != null && CurList.FlowDirection == FlowDirection.LeftToRight)
            {
                ScrollViewer sv = sender as ScrollViewer;
                double offsetX = sv.HorizontalOffset;
                // The ScrollViewer's Tag holds one page width in the 1366-wide design layout,
                // scaled here to the current width.
                double listboxWidth = Convert.ToInt32(sv.Tag) * CVM.WidthScale / 1366d;
                // A jump larger than one page plus a 0.5 tolerance is pushed one more page in the
                // same direction. The follow-up event moves exactly one page, which is within the
                // tolerance, so it does not step again. Example: Tag 1000 at WidthScale 1366 gives
                // a page of 1000, and a change of 1001 adds 1000 more.
                if (e.HorizontalChange > (listboxWidth + 0.5))
                {
                    offsetX += listboxWidth;
                    sv.ScrollToHorizontalOffset(offsetX);
                }
                else if (e.HorizontalChange < -(listboxWidth + 0.5))
                {
                    offsetX -= listboxWidth;
                    sv.ScrollToHorizontalOffset(offsetX);
                }
            }
        }

        #endregion


        #region 工具条

        /// <summary>
        /// 列表项按下
        /// </summary>
        private void PostToolItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as Border;
            // The Border's RenderTransform must be a ScaleTransform. Only the enlarged item, with
            // ScaleX above 1, is eligible.
            double scale = ((ScaleTransform)item.RenderTransform).ScaleX;
            if (scale > 1)
            {
                ToolItem toolItem = postToolList.SelectedItem as ToolItem;
                // A command runs only when the selected ToolItem is enabled. The Border's Tag
                // string names the command passed to PostToolItemCmd.
                if (toolItem != null && toolItem.IsEnabled)
                {
                    PostToolItemCmd(item.Tag.ToString());
                }
            }
        }

        #endregion


        #endregion
    }
}
