/*
 * Timer callbacks, keyboard navigation and placement helpers for the classroom overlay control.
 * One-shot UI timers stop themselves on their first tick. Polling timers disable themselves with
 * Change(-1, -1) on entry and re-arm only while their data is still wanted, so a slow request
 * never overlaps the next one. The column-chart, pie-chart and placement code start the countdown
 * and elapsed-time timers, and countTimerStarted keeps the countdown from being started twice.
 * Arrow and Enter keys first go to the list of the visible panel in VisibleElement/CurList, and
 * otherwise move focus between a small set of buttons.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Newtonsoft.Json;
using Rain.Data;
using RainClassroom;
using RainClassroom.Problem;
using Keys = System.Windows.Forms.Keys;
using RainGlobals = RainClassroom.Globals;

namespace Rain
{
    /// <summary>
    /// Interaction logic for DanmakuCurtain.xaml
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin, IComponentConnector, IStyleConnector
    {
        #region 寄存可选项内容需要滚动
        /// <summary>
        /// One-shot tick that scrolls the selected item of the current list into view. The bounds
        /// check skips the scroll when nothing is selected (index -1) or the index is past the end
        /// of the items.
        /// </summary>
        private void DelayScrollTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes this a single delayed action rather than a repeating one.
            delayScrollTimer.Stop();
            if (CurList != null)
            {
                // CurList is cast because only a ListBox has ScrollIntoView; any other selector
                // type does nothing here.
                ListBox listBox = CurList as ListBox;
                if (listBox != null && listBox.SelectedIndex >= 0 && listBox.SelectedIndex < listBox.Items.Count)
                {
                    listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
                }
            }
        }

        #endregion

        #region 寄存激光文本提示
        /// <summary>
        /// One-shot tick that collapses the laser tip panel once its display time has passed.
        /// </summary>
        private void LaserTipTimer_Tick(object sender, EventArgs e)
        {
            laserTipTimer.Stop();
            this.tipGrid.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion

        #region 寄存开始收交答案按钮延迟可用计时器
        /// <summary>
        /// Once the start delay has passed, turns sending back on in the view model and re-enables
        /// the "toolsendtoall" entry in both the post tool list and the subjective tool list.
        /// </summary>
        private void BtnEnableTimer_Tick(object sender, EventArgs e)
        {
            BtnEnableTimer.Stop();
            ptVM.SendEnable = true;
            // Both dictionaries must contain the "toolsendtoall" key, or the indexer throws.
            this.postToolDics["toolsendtoall"].IsEnabled = true;
            this.subjToolDics["toolsendtoall"].IsEnabled = true;
        }
        #endregion

        #region 寄存点名面板计时器
        /// <summary>
        /// When the roll-call delay ends, re-enables the roll button, shows the roll-call tip and
        /// starts a second timer that will hide it again.
        /// </summary>
        private void RollCallTimer_Tick(object sender, EventArgs e)
        {
            RollCallTimer.Stop();
            // If the button is already enabled, no tip is shown and the tip timer is not started.
            if (!this.rollBtn.IsEnabled)
            {
                this.rollBtn.IsEnabled = true;
                this.RCTipGrid.Visibility = System.Windows.Visibility.Visible;
                RollCallTipTimer.Start();
            }
        }

        /// <summary>
        /// Second half of the roll-call tip pair: it hides the tip that RollCallTimer_Tick made
        /// visible.
        /// </summary>
        private void RollCallTipTimer_Tick(object sender, EventArgs e)
        {
            RollCallTipTimer.Stop();
            this.RCTipGrid.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion

        #region 延时Mask屏幕计时器定时器
        /// <summary>
        /// Starts screen capture after a delay, using the interval IVAL and the size saved in
        /// lastSize.
        /// </summary>
        private void DelayMaskTimer_Tick(object sender, EventArgs e)
        {
            delayMaskTimer.Stop();
            screenCapture.StartCapture(IVAL, lastSize);
        }
        #endregion

        #region 触发板书同步的计时器
        /// <summary>
        /// Sends a "boardnav" message for the current page, so board sync runs once per arming of
        /// the timer instead of on every change.
        /// </summary>
        private void InkSyncTimer_Tick(object sender, EventArgs e)
        {
            inkSyncTimer.Stop();
            // The page number is kept in curPage.Tag, and Convert.ToInt32 turns it into the
            // slideNum sent to the server.
            int slide_num = System.Convert.ToInt32(curPage.Tag);
            RainGlobals.ThisAddIn.RainMessager.Send(new { op = "boardnav", lessonID = RainGlobals.ThisAddIn.ActiveLesson.ID, slideNum = slide_num });
        }
        #endregion

        #region 实时更新问题解答面板的计时器
        /// <summary>
        /// Polls the server for the doubt count of each slide in the active presentation and copies
        /// the counts onto the matching local slides.
        /// </summary>
        private void DoubtsUpdate_Tick(object sender)
        {
            // Change(-1, -1) disables the timer, so a slow request cannot overlap the next tick.
            this.doubtsUpdateTimer.Change(-1, -1);

            // With no active presentation the timer is left disabled, so polling only resumes when
            // something else re-arms it.
            if (RainGlobals.ThisAddIn.ActivePres != null)
            {
                RainUser user = RainGlobals.ThisAddIn.ActiveUser;

                CallRet postRet = Utils.PostJSON("/api/show_teacher_ppt",
                    new
                    {
                        userID = user.UserID,
                        auth = user.Auth,
                        ver = "1.3",
                        lang = ResourcesManager.CurrentUsedCultureName,
                        presentationID = RainGlobals.ThisAddIn.ActivePres.PresentationID,
                    });
                // A failed request skips the update, but the timer is still re-armed below.
                if (postRet.OK)
                {
                    this.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // Any parse or update error is swallowed, so a bad response only means
                            // one missed refresh.
                            try
                            {
                                Rain.Lesson.PresentationInfoRet pirRet = new Lesson.PresentationInfoRet();
                                // PopulateObject fills the pre-made result object from the JSON
                                // text instead of creating a new one.
                                JsonConvert.PopulateObject(postRet.Response, pirRet);
                                if (pirRet.OK && pirRet.LessonSlides != null)
                                {
                                    this.Dispatcher.Invoke(
                                        new Action(() =>
                                        {
                                            // Nested match: each server slide is looked up in
                                            // slides by SlideID, and only the first local slide
                                            // with that ID gets the count. Server slides with no
                                            // local match are ignored.
                                            for (int i = 0; i < pirRet.LessonSlides.Count; i++)
                                            {
                                                for (int j = 0; j < slides.Count; j++)
                                                {
                                                    if (slides[j].SlideID == pirRet.LessonSlides[i].ID)
                                                    {
                                                        slides[j].Doubt_Count = pirRet.LessonSlides[i].Doubt_Count;
                                                        break;
                                                    }
                                                }
                                            }
                                        }));
                                }
                            }
                            catch
                            {
                            }
                        }));
                }

                // Re-arms polling every 3000 ms, whether the request worked or not.
                this.doubtsUpdateTimer.Change(3000, 3000);
            }
        }
        #endregion

        #region 同步本地计时器
        /// <summary>
        /// For every quiz in both PathList and PaperQuizList that is neither a paper nor collected,
        /// writes the elapsed time since its local publish time into CDTime.
        /// </summary>
        private void QuizListTimer_Tick(object sender)
        {
            for (int i = 0; i < RainGlobals.ThisAddIn.ActiveUser.PM.PathList.Count; i++)
            {
                if (!RainGlobals.ThisAddIn.ActiveUser.PM.PathList[i].IsPaper && !RainGlobals.ThisAddIn.ActiveUser.PM.PathList[i].IsCollected)
                {
                    TimeSpan delta = DateTime.Now - RainGlobals.ThisAddIn.ActiveUser.PM.PathList[i].LocalPublishTime;
                    // Skips entries whose publish time is still in the future, so CDTime never
                    // shows a negative time.
                    if (delta.TotalMilliseconds > 0)
                    {
                        RainGlobals.ThisAddIn.ActiveUser.PM.PathList[i].CDTime = GetFormatTimeString(delta);
                    }
                }
            }
            for (int i = 0; i < RainGlobals.ThisAddIn.ActiveUser.PM.PaperQuizList.Count; i++)
            {
                if (!RainGlobals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].IsPaper && !RainGlobals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].IsCollected)
                {
                    TimeSpan delta = DateTime.Now - RainGlobals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].LocalPublishTime;
                    if (delta.TotalMilliseconds > 0)
                    {
                        RainGlobals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].CDTime = GetFormatTimeString(delta);
                    }
                }
            }
        }
        /// <summary>
        /// Counts up elapsed time for the paper quiz in PRVM until it is collected, then writes the
        /// final duration and disables itself.
        /// </summary>
        private void PaperQuizTimer_Tick(object sender)
        {
            if (!this.PRVM.IsCollected)
            {
                // Example: LocalPublishTime 2 minutes 5 seconds ago gives CDTime "02:05".
                TimeSpan delta = DateTime.Now - this.PRVM.LocalPublishTime;
                if (delta.TotalMilliseconds > 0)
                {
                    this.PRVM.CDTime = GetFormatTimeString(delta);
                }
            }
            else
            {
                // After collection, Duration is measured from local publish time to now, not to
                // the server deadline.
                TimeSpan delta = DateTime.Now - this.PRVM.LocalPublishTime;
                this.PRVM.Duration = GetFormatDuration(delta);

                paperQuizTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Countdown tick. countTimerStarted is set on the first tick and cleared when
        /// SetTimeLimitContent reports true, which callers treat as the time limit having ended.
        /// While the flag is set, the other methods do not start this timer again.
        /// </summary>
        private void SynCountDown_Tick(object sender)
        {
            if (!countTimerStarted)
            {
                countTimerStarted = true;
            }

            if (SetTimeLimitContent())
            {
                // Disables the countdown and clears the flag, so a later SetCtrlPosition,
                // SetProblemTime or column-chart tick can start it again.
                synCountDownTimer.Change(-1, -1);
                countTimerStarted = false;
            }
        }
        private void ColChartUpdate_Tick(object sender)
        {
            // The timer stops itself on entry. It is re-armed at the end only if the chart is
            // still shown for the same problem, the countdown has not ended and the request was not
            // rejected with 401.
            this.colChartUpdateTimer.Change(-1, -1);

            // Runs only with an active presentation and a problem slide whose problem has a result
            // manager (RM). Otherwise the timer stays disabled.
            if (RainGlobals.ThisAddIn.ActivePres != null && ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.RM != null)
            {
                RainProblem problem = ProblemSlide.Problem;

                // Refreshes the time-limit display and keeps the result, which decides both the
                // countdown start and the re-arm at the end.
                bool ended = SetTimeLimitContent();

                // Starts the countdown right away with 500 ms ticks if time remains and no
                // countdown is running.
                if (!ended && !countTimerStarted)
                {
                    synCountDownTimer.Change(0, 500);
                }

                // Fetches the latest answer result into problem.RM, which the checks and UI update
                // below then read.
                problem.RM.GetProblemResult((int)problem.ProblemID, ProblemSlide.Problem.Type);

                // The chart's visibility is read through the Dispatcher. The results are shown
                // only if the chart is still visible and the current problem is still the one the
                // result manager fetched, so a late result for a problem that has since changed is
                // dropped.
                if (Dispatcher.Invoke(() => columnChartGrid.Visibility) == Visibility.Visible && ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.ProblemID == problem.RM.ProblemID)
                {
                    this.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // The loading indicator stays up until a fetch succeeds.
                            if (problem.RM.RetOK)
                            {
                                this.colChartLoading.Visibility = Visibility.Hidden;
                            }

                            this.colChart.IsComColVisible = problem.RM.MultiAnswer;
                            if (problem.RM.ShowAnswer)
                            {
                                this.colChart.DescriptVisible = Visibility.Visible;
                            }
                            else
                            {
                                this.colChart.DescriptVisible = Visibility.Collapsed;
                            }
                            this.colChart.CompareColumn = problem.RM.CompareCol;
                            // The chart's button panel shows only when the chart is zoomed.
                            this.colChart.BtnPanelVisible = ColVM.Zoomed;
                            colChart.ShowData(problem.RM.Collection);
                        }));

                    if (!ended && problem.RM.RequestStatus != (int)HttpStatusCode.Unauthorized)//不是未授权
                    {
                        this.colChartUpdateTimer.Change(3000, 3000);
                    }
                }
            }
        }
        /// <summary>
        /// Polls the paper quiz result for the active lesson, copies it into PRVM on the UI thread
        /// and re-arms every 3000 ms until the quiz is finished.
        /// </summary>
        private void PieChartUpdate_Tick(object sender)
        {
            pieChartUpdateTimer.Change(-1, -1);

            if (RainGlobals.ThisAddIn.ActiveLesson != null)
            {
                // Fills the lesson's PCRM with the latest result. Everything below reads from
                // PCRM.
                RainGlobals.ThisAddIn.ActiveLesson.PCRM.GetQuizResult();

                this.Dispatcher.Invoke(
                         new Action(() =>
                         {
                             PRVM.HasResult = RainGlobals.ThisAddIn.ActiveLesson.PCRM.HasScore;
                             PRVM.NoTurnin = RainGlobals.ThisAddIn.ActiveLesson.PCRM.NoTurnin;
                             PRVM.IsCollected = RainGlobals.ThisAddIn.ActiveLesson.PCRM.IsQuizFinished;
                             PRVM.Deadline = RainGlobals.ThisAddIn.ActiveLesson.PCRM.Deadline;
                             PRVM.PublishTime = RainGlobals.ThisAddIn.ActiveLesson.PCRM.PublishTime;
                             PRVM.LocalPublishTime = RainGlobals.ThisAddIn.ActiveLesson.PCRM.LocalPublishTime;
                             PRVM.Failed = RainGlobals.ThisAddIn.ActiveLesson.PCRM.Failed;

                             // A collected quiz shows its total duration, taken from the server's
                             // deadline and publish time. An open quiz starts the 500 ms
                             // elapsed-time timer instead.
                             if (PRVM.IsCollected)
                             {
                                 PRVM.CDTime = "";
                                 // Both times must be in "yyyy-MM-dd HH:mm:ss" form, or ParseExact
                                 // throws. Example: a deadline 40 minutes 10 seconds after the
                                 // publish time gives 40 unit_mm 10 unit_ss.
                                 TimeSpan ts = DateTime.ParseExact(PRVM.Deadline, "yyyy-MM-dd HH:mm:ss", null) - DateTime.ParseExact(PRVM.PublishTime, "yyyy-MM-dd HH:mm:ss", null);
                                 PRVM.Duration = GetFormatDuration(ts);
                             }
                             else
                             {
                                 paperQuizTimer.Change(0, 500);
                             }

                             this.pieChart.Data = RainGlobals.ThisAddIn.ActiveLesson.PCRM.Collection;
                             // The collect button stays enabled only while the quiz is still open.
                             this.collectBtn.IsEnabled = !RainGlobals.ThisAddIn.ActiveLesson.PCRM.IsQuizFinished;

                             // Focus goes to the collect button only when the send-confirm panel
                             // is not covering it.
                             if (collectBtn.IsEnabled && sendCGrid.Visibility != Visibility.Visible)
                             {
                                 collectBtn.Focus();
                             }

                             if (sendCGrid.Visibility == Visibility.Visible)
                             {
                                 ShowConfirm();
                             }
                         }));

                // Any request status other than -1 activates the message window.
                if (RainGlobals.ThisAddIn.ActiveLesson.PCRM.RequestStatus != -1)
                {
                    RainGlobals.ThisAddIn.MessageWinActive();
                }

                // Polling stops once the quiz is finished or the server answers 401 Unauthorized.
                if (!RainGlobals.ThisAddIn.ActiveLesson.PCRM.IsQuizFinished && RainGlobals.ThisAddIn.ActiveLesson.PCRM.RequestStatus != (int)HttpStatusCode.Unauthorized)//不是未授权
                {
                    pieChartUpdateTimer.Change(3000, 3000);
                }
            }
        }

        /// <summary>
        /// Formats a duration with localized unit labels. At an hour or more it shows hours and
        /// minutes, rounding up the minute when the seconds are 30 or more. Below an hour it shows
        /// minutes and seconds. Example: 1h 5m 40s gives 1 unit_hh 6 unit_mm. Only the Hours,
        /// Minutes and Seconds parts are read, so whole days are not shown.
        /// </summary>
        private string GetFormatDuration(TimeSpan delta)
        {
            string formatString = "";

            if (delta.Hours > 0)
            {
                int minutes = delta.Minutes;
                if (delta.Seconds >= 30)
                {
                    minutes += 1;
                }
                formatString = string.Format("{0}{1}{2}{3}", delta.Hours, LHO.GetMsgLabelValue("unit_hh"), minutes, LHO.GetMsgLabelValue("unit_mm"));
            }
            else
            {
                formatString = string.Format("{0}{1}{2}{3}", delta.Minutes, LHO.GetMsgLabelValue("unit_mm"), delta.Seconds, LHO.GetMsgLabelValue("unit_ss"));
            }
            return formatString;
        }
        /// <summary>
        /// Formats elapsed time as a clock: "HH:mm:ss" when the hours part is above zero, otherwise
        /// "mm:ss". Example: 1h 2m 3s gives "01:02:03", and 5m 7s gives "05:07".
        /// </summary>
        private string GetFormatTimeString(TimeSpan delta)
        {
            string formatString = "";
            if (delta.Hours > 0)
            {
                formatString = string.Format("{0:D2}:{1:D2}:{2:D2}", delta.Hours, delta.Minutes, delta.Seconds);
            }
            else
            {
                formatString = string.Format("{0:D2}:{1:D2}", delta.Minutes, delta.Seconds);
            }

            return formatString;
        }

        /// <summary>
        /// True while the slide thumbnail panel is visible.
        /// </summary>
        public bool ThumbnailShown
        {
            get
            {
                return slidesGrid.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Thumbnail actions are allowed only when no panel is open or the open panel is the
        /// thumbnail panel itself.
        /// </summary>
        public bool CanThumbnailAct()
        {
            if (VisibleElement == null || VisibleElement == slidesGrid)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The slide window may be activated when no panel is open, or when the column chart is
        /// shown zoomed.
        /// </summary>
        public bool CanActiveSlideWnd()
        {
            if (VisibleElement == null || (this.columnChartGrid.Visibility == Visibility.Visible && ColVM.Zoomed == true))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 显示目标面板，隐藏其他面板
        /// <summary>
        /// Hides every visible child of container except the given element. For each hidden Grid
        /// with a Tag, it sends a closed-mask message carrying that tag.
        /// </summary>
        private void HideUIExcept(UIElement grid)
        {
            // IndexOf returns -1 when grid is not a child, and then no child is spared.
            int j = this.container.Children.IndexOf(grid);
            // Only children from index 1 up to the second-to-last are checked, so the first and
            // last children are never hidden here.
            for (int i = 1; i > 0 && i < this.container.Children.Count - 1; i++)
            {
                if (container.Children[i].Visibility != System.Windows.Visibility.Collapsed && i != j)
                {
                    // Hidden rather than Collapsed keeps the layout space. Checks that test for
                    // Visible then treat these panels as closed.
                    container.Children[i].Visibility = System.Windows.Visibility.Hidden;
                    Grid g = container.Children[i] as Grid;
                    if (g != null && g.Tag != null)
                    {
                        RainProtocol.WSSend_ClosedMask(RainGlobals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), g.Tag.ToString());
                    }
                }
            }
        }
        #endregion

        #region 寄存方向键和回车键事件
        /// <summary>
        /// 方向键和回车键（有副作用，改写handled）
        /// </summary>
        /// <param name="key"></param>
        /// <param name="handled"></param>
        internal void DoKeyDown(Keys key, ref bool handled)
        {
            // First branch: a panel is open and has a current list, so the arrow keys move the
            // selection.
            if (!handled && VisibleElement != null && VisibleElement.Visibility != Visibility.Collapsed && CurList != null)
            {
                // Masking with Keys.KeyCode removes modifier bits, so a key pressed together with
                // Shift, Ctrl or Alt fails this test and is ignored.
                if ((key & Keys.KeyCode) == key)
                {
                    switch (key)
                    {
                        case Keys.Right:
                        case Keys.Down:
                            // While the send-confirm dialog is showing, Right/Down moves focus to
                            // Cancel instead of changing the list.
                            if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                            {
                                sendCancelBtn.Focus();
                                handled = true;
                                return;
                            }

                            // Non-menu lists stop at the last item. The key is still marked
                            // handled, so it goes no further.
                            if (CurList.SelectedIndex == CurList.Items.Count - 1 && CurList != menuList)
                            {
                                handled = true;
                                return;
                            }

                            // Only the menu can reach this line from its last item, and it wraps
                            // to 0. Example: a 4-item menu at index 3 moves to 0.
                            CurList.SelectedIndex = CurList.SelectedIndex < CurList.Items.Count - 1 ? CurList.SelectedIndex + 1 : 0;
                            handled = true;

                            break;
                        case Keys.Left:
                        case Keys.Up:
                            if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                            {
                                sendConfirmBtn.Focus();
                                handled = true;
                                return;
                            }

                            // Non-menu lists stop at the first item, as they do at the last.
                            if (CurList.SelectedIndex == 0 && CurList != menuList)
                            {
                                handled = true;
                                return;
                            }

                            // The menu wraps from the top to its last item.
                            if (CurList.SelectedIndex == 0 && (CurList == menuList || CurList == timerList))
                            {
                                CurList.SelectedIndex = CurList.Items.Count - 1;
                            }
                            else
                            {
                                // Moves up one item. Index 1 goes to 0 through the ": 0" branch.
                                CurList.SelectedIndex = CurList.SelectedIndex > 1 ? CurList.SelectedIndex - 1 : 0;
                            }

                            handled = true;
                            break;
                        case Keys.Return:
                            DoEnter(ref handled);
                            break;
                    }

                    // After a handled key, the newly selected item is scrolled into view if it is
                    // still a valid index of a ListBox on a visible panel.
                    ListBox listBox = CurList as ListBox;
                    if (handled && VisibleElement != null && VisibleElement.Visibility != Visibility.Collapsed && listBox != null && listBox.SelectedIndex >= 0 && listBox.SelectedIndex < listBox.Items.Count)
                    {
                        listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
                    }
                }
            }
            else if (!handled && (key & Keys.KeyCode) == key)
            {
                switch (key)
                {
                    case Keys.Right:
                    case Keys.Down:
                        if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                        {
                            sendCancelBtn.Focus();
                            handled = true;
                            break;
                        }

                        // On the unzoomed column chart, Right/Down focuses the scale button, and
                        // Left/Up below focuses the show-answer button.
                        if (columnChartGrid.Visibility == Visibility.Visible && !ColVM.Zoomed)
                        {
                            colScaleBtn.Focus();
                            handled = true;
                            break;
                        }

                        break;
                    case Keys.Left:
                    case Keys.Up:
                        if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                        {
                            sendConfirmBtn.Focus();
                            handled = true;
                            break;
                        }

                        if (columnChartGrid.Visibility == Visibility.Visible && !ColVM.Zoomed)
                        {
                            showAnsBtn.Focus();
                            handled = true;
                            break;
                        }

                        break;
                    case Keys.Return:
                        DoEnter(ref handled);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Adapts a WPF key event to the Windows Forms Keys overload. Right is sent as Down and
        /// Left as Up, so each pair acts the same.
        /// </summary>
        internal void DoKeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                bool handled = false;
                switch (e.Key)
                {
                    case Key.Right:
                    case Key.Down:
                        DoKeyDown(Keys.Down, ref handled);
                        break;
                    case Key.Left:
                    case Key.Up:
                        DoKeyDown(Keys.Up, ref handled);
                        break;

                    case Key.Return:
                        DoKeyDown(Keys.Return, ref handled);
                        break;
                    default:
                        break;
                }
                // e.Handled is only ever set to true here, never cleared.
                if (handled)
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Carries out Enter for whichever panel is visible. The checks run in a fixed order, so
        /// the send-confirm dialog, the thumbnails and the menu take priority over the panels
        /// checked after them.
        /// </summary>
        internal void DoEnter(ref bool handled)
        {
            // The confirm dialog is handled first. Enter confirms if the confirm button has focus,
            // otherwise it closes the dialog, and the method then returns before any panel logic.
            if (sendCGrid.Visibility == Visibility.Visible)
            {
                if (sendConfirmBtn.IsFocused)
                {
                    SendConfirm_Click(null, null);
                }
                else
                {
                    sendCGrid.Visibility = Visibility.Collapsed;
                }
                return;
            }

            if (slidesGrid.Visibility == Visibility.Visible)
            {
                // For thumbnails, handled is whatever ThumbnailClick reports.
                handled = ThumbnailClick();
                return;
            }

            if (menuGrid.Visibility == Visibility.Visible)
            {
                selectedMenu = menuList.SelectedItem as MenuItem;
                if (selectedMenu != null)
                {
                    // The menu is collapsed before its command runs, so a command that opens
                    // another panel is not covered by the menu.
                    menuGrid.Visibility = Visibility.Collapsed;
                    ExeMenuCommand(selectedMenu);

                    handled = true;
                }
            }
            else if (postGrid.Visibility == Visibility.Visible)
            {
                ToolItem selectedItem = postToolList.SelectedItem as ToolItem;
                // Runs the command keyed by the selected tool's TKey. The cast result is used
                // without a null check, so a tool must be selected.
                PostToolItemCmd(selectedItem.TKey);
                handled = true;
            }
            else if (this.subjQuesReplyGrid.Visibility == Visibility.Visible)
            {
                ToolItem selectedItem = subjToolList.SelectedItem as ToolItem;
                SubjToolItemCmd(selectedItem.TKey);

                handled = true;
            }
            else if (danmuListGrid.Visibility == Visibility.Visible)
            {
                // In an empty danmu list, Enter closes the panel. Otherwise it acts on the
                // selected item, if there is one.
                if (danmuList.Items.Count == 0)
                {
                    HideCurUIElement(ref handled, true);
                }
                else if (danmuList.SelectedItem != null)
                {
                    DanmuItemClick();
                    handled = true;
                }
            }
            else if (callGrid.Visibility == Visibility.Visible)
            {
                // Roll call has three states: ready starts a session, rolling toggles the roll
                // button and runs its click handler, and not-ready closes the roll-call panel.
                if (ReadyPanel.Visibility == Visibility.Visible)
                {
                    ShowRollCallStart(RainGlobals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
                    handled = true;
                }
                else if (RollingGrid.Visibility == Visibility.Visible)
                {
                    //开始screen点名
                    rollBtn.IsChecked = !rollBtn.IsChecked;
                    StartRolling_Click(rollBtn, null);
                    handled = true;
                }
                else if (NotReadyPanel.Visibility == Visibility.Visible)
                {
                    HideRollCall(true, true);
                    handled = true;
                }
            }
            else if (paperGrid.Visibility == Visibility.Visible)
            {
                if (sendCGrid.Visibility == Visibility.Visible)
                {
                    if (sendConfirmBtn.IsFocused)
                    {
                        SendPaper();
                    }

                    sendCGrid.Visibility = Visibility.Collapsed;

                    return;
                }

                // In an empty paper list, Enter goes back to the parent folder when the
                // empty-folder note is shown, and otherwise closes the panel.
                if (paperList.Items.Count == 0)
                {
                    if (folderEmpty.Visibility == Visibility.Visible)
                    {
                        BackPaperDirectory(QVM.UpperID);

                        handled = true;
                    }
                    else
                    {
                        HideCurUIElement(ref handled, true);
                    }
                }
                else
                {
                    if (paperList.SelectedItem != null)
                    {
                        // A selected folder is opened, and any other selected entry runs the paper
                        // item action.
                        if ((paperList.SelectedItem as PaperQuizInfo).IsFolder)
                        {
                            PaperFolderClick();
                        }
                        else
                        {
                            PaperItemClick();
                        }

                        handled = true;
                    }
                }
            }
            else if (this.postListGrid.Visibility == Visibility.Visible)
            {
                if (postList.Items.Count == 0)
                {
                    HideCurUIElement(ref handled, true);
                }
                else if (postList.SelectedItem != null)
                {
                    PostItemClick();
                    handled = true;
                }
            }
            else if (problemGrid.Visibility == Visibility.Visible)
            {
                if (timerList.SelectedItem != null)
                {
                    TimerOptionClick();
                    handled = true;
                }
            }
            else if (pieChartGrid.Visibility == Visibility.Visible)
            {
                if (collectBtn.IsEnabled)
                {
                    CollectPaper_Click(collectBtn, null);
                    handled = true;
                }
            }
            else if (subjReListGrid.Visibility == Visibility.Visible)
            {
                if (subjReList.Items.Count == 0)
                {
                    HideCurUIElement(ref handled, true);
                }
                else if (subjReList.SelectedItem != null)
                {
                    ShowSubjQuesReply();
                    handled = true;
                }
            }
            else if (columnChartGrid.Visibility == Visibility.Visible)
            {
                // On the unzoomed chart, Enter runs show-answer if that button is visible and
                // focused, then moves focus to the scale button. In every other case it zooms the
                // chart. On the zoomed chart, Enter clears the zoom and refocuses the scale
                // button.
                if (!ColVM.Zoomed)
                {
                    if (showAnsBtn.Visibility == Visibility.Visible && showAnsBtn.IsFocused)
                    {
                        ShowAnswer_Click(null, null);
                        colScaleBtn.Focus();
                        handled = true;
                    }
                    else
                    {
                        ScaleColumnChart_Click(null, null);
                        handled = true;
                    }
                }
                else
                {
                    ClearColumnScaleStatus();
                    colScaleBtn.Focus();
                    handled = true;
                }
            }
        }

        /// <summary>
        /// 面板打开时焦点初始位置
        /// </summary>
        internal void SetFocus()
        {
            // Empty lists get focus on their back button, so Enter and the arrows have a target
            // when there is nothing to select.
            if (this.danmuListGrid.Visibility == Visibility.Visible)
            {
                if (danmuList.Items.Count == 0)
                {
                    dBackBtn.Focus();
                }
            }
            else if (this.callGrid.Visibility == Visibility.Visible)
            {
                if (ReadyPanel.Visibility == Visibility.Visible)
                {
                    ReadyBtn.Focus();
                }
                else if (RollingGrid.Visibility == Visibility.Visible)
                {
                    rollBtn.Focus();
                }
                else if (NotReadyPanel.Visibility == Visibility.Visible)
                {
                    BackBtn.Focus();
                }
            }
            else if (paperGrid.Visibility == Visibility.Visible)
            {
                if (paperList.Items.Count == 0)
                {
                    // Inside a subfolder (FolderLevel above 0), the back-to-list button gets
                    // focus. At the top level, the panel's back button does.
                    if (QVM.FolderLevel > 0)
                    {
                        pqBackListBtn.Focus();
                    }
                    else
                    {
                        pqBackBtn.Focus();
                    }
                }
            }
            else if (this.postListGrid.Visibility == Visibility.Visible)
            {
                if (postList.Items.Count == 0)
                {
                    pBackBtn.Focus();
                }
            }
            else if (pieChartGrid.Visibility == Visibility.Visible)
            {
                if (collectBtn.IsEnabled)
                {
                    collectBtn.Focus();
                }
            }
            else if (columnChartGrid.Visibility == Visibility.Visible)
            {
                if (!ColVM.Zoomed)
                {
                    colScaleBtn.Focus();
                }
                else
                {
                    colChart.SetScaleFocus();
                }
            }
        }

        #endregion

        #region 点名
        /// <summary>
        /// Shows the next student card in the roll-call animation. When slowDown is set, each roll
        /// adds IVAL to interval, so after three rolls interval has grown by 3 × IVAL.
        /// </summary>
        public void RollOne()
        {
            SetCallCard(RainGlobals.ThisAddIn.Participations.GetNextCard());
            if (slowDown)
            {
                interval = interval + IVAL;
            }
        }

        /// <summary>
        /// Ends rolling on the chosen student csi: it shows the result label and card, re-enables
        /// the roll button, records the call and reports the pause.
        /// </summary>
        public void SetCallStop()
        {
            tip.Text = LHO.GetMsgLabelValue("theone");
            SetCallCard(csi);

            rollBtn.IsEnabled = true;

            RainGlobals.ThisAddIn.Participations.RollCall(csi.UID);

            // 遥控器按下以后，停止点名
            if (msgID.HasValue)
            {
                // The message ID is passed through when the pause came with one, and null is sent
                // otherwise.
                SignInList.CallPaused(RainGlobals.ThisAddIn.ActiveLesson.ID, msgID, csi.UID, DT);
            }
            else
            {
                SignInList.CallPaused(RainGlobals.ThisAddIn.ActiveLesson.ID, null, csi.UID, DT);
            }
        }

        /// <summary>
        /// Fills the roll-call card from a student. An empty or null SID blanks the ID text, so the
        /// previous student's ID does not stay on screen.
        /// </summary>
        public void SetCallCard(StudentInfo si)
        {
            this.iconImg.Source = si.AvatarImage;
            this.nameBlk.Text = si.Name;
            if (!string.IsNullOrEmpty(si.SID))
            {
                this.idBlk.Text = si.SID;
            }
            else
            {
                this.idBlk.Text = "";
            }
        }

        #endregion

        #region 弹幕
        /// <summary>
        /// Shows one bullet-comment message. The manager is created on first use with the curtain
        /// and two callbacks for the window handle and speed ratio, then reused.
        /// </summary>
        public void Shoot(string text)
        {
            if (dm == null)
            {
                dm = new DanmakuManager(curtain, true, GetHWnd, GetSpeedRatio);
            }
            dm.Shoot(text);

            // While a panel is visible, the NT window is activated after the message is shown.
            if (VisibleElement != null && VisibleElement.Visibility == Visibility.Visible)
            {
                RainGlobals.ThisAddIn.NTWinActivate(true);
            }
        }

        /// <summary>
        /// Supplies the user's configured speed ratio to the danmaku manager.
        /// </summary>
        private double GetSpeedRatio()
        {
            return RainGlobals.ThisAddIn.ActiveUser.PPT_Config_Data.DanmukuConfig.SpeedRatio;
        }
        /// <summary>
        /// Supplies the add-in's window handle to the danmaku manager.
        /// </summary>
        private Int32 GetHWnd()
        {
            return RainGlobals.ThisAddIn.GetWndHandle();
        }
        #endregion

        #region 设置发送图标的位置
        /// <summary>
        /// Places the send button and countdown over a problem slide by mapping slide coordinates
        /// to window coordinates, then starts the countdown if it is needed.
        /// </summary>
        public void SetCtrlPosition(RainClassroom.Lesson.Slide slide, double slideWidth, double slideHeight)
        {
            // X and Y scale separately. Example: slide width 960 and PPTWidth 1920 give ratio 2,
            // so a Submit left of 100 becomes 200 + PPTLeft − parentWin.Left.
            double ratio = CVM.PPTWidth / slideWidth;
            double ratioY = CVM.PPTHeight / slideHeight;
            double x = 0;
            double y = 0;
            double w = 0;
            double h = 0;
            // With no Submit shape, the button gets zero size at (0, 0).
            if (slide.Problem.Submit != null)
            {
                x = slide.Problem.Submit.Left * ratio + CVM.PPTLeft - this.parentWin.Left;
                y = slide.Problem.Submit.Top * ratioY + CVM.PPTTop - this.parentWin.Top;
                w = slide.Problem.Submit.Width * ratio;
                h = slide.Problem.Submit.Height * ratioY;
            }

            // ProblemSlide is replaced only when the slide ID changes, so the same slide keeps its
            // existing object.
            if (ProblemSlide == null || ProblemSlide.SlideID != slide.SlideID)
            {
                ProblemSlide = slide;
            }

            this.sendViewbox.Width = w;
            this.sendViewbox.Height = h;
            Canvas.SetLeft(sendViewbox, x);
            Canvas.SetTop(sendViewbox, y);
            SetBtnVisible(true);

            // The countdown is 40 slide units tall and placed 5 units below the slide's top edge.
            this.countingViewbox.Height = 40 * ratioY;
            double ctop = CVM.PPTTop - this.parentWin.Top + 5 * ratioY;

            Canvas.SetRight(countingViewbox, 10 + CVM.PPTRight);
            Canvas.SetTop(countingViewbox, ctop);

            // Starts the 500 ms countdown immediately if time remains and no countdown is already
            // running.
            if (!SetTimeLimitContent() && !countTimerStarted)
            {
                synCountDownTimer.Change(0, 500);
            }
            SwitchSendStatus();
        }
        /// <summary>
        /// Shows or hides the overlay canvas, send button and countdown together. Hiding uses
        /// Hidden, so the layout space is kept. Focus moves to the canvas only on show.
        /// </summary>
        public void SetBtnVisible(bool state)
        {
            if (state)
            {
                this.moocCanvas.Visibility = Visibility.Visible;
                this.sendViewbox.Visibility = Visibility.Visible;
                this.sendBtn.Visibility = Visibility.Visible;
                this.countingViewbox.Visibility = Visibility.Visible;
                this.moocCanvas.Focus();
            }
            else
            {
                this.moocCanvas.Visibility = Visibility.Hidden;
                this.sendViewbox.Visibility = Visibility.Hidden;
                this.sendBtn.Visibility = Visibility.Hidden;
                this.countingViewbox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Applies a new send state and time window to the current problem. EndTime is always
        /// overwritten, even with null, while StartTime changes only when a value is given.
        /// </summary>
        public void SetProblemTime(bool isSend, DateTime? endTime, DateTime? startTime)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                ProblemSlide.Problem.IsSend = isSend;
                CDVM.IsSend = isSend;
                this.SwitchSendStatus();
                // Clears the status view model and closes any open send-confirm dialog, because
                // the send state has just changed.
                SCVM.StatusClear();
                if (sendCGrid.Visibility == Visibility.Visible)
                {
                    this.sendCGrid.Visibility = Visibility.Collapsed;
                }

                ProblemSlide.Problem.EndTime = endTime;
                if (startTime != null)
                {
                    ProblemSlide.Problem.StartTime = startTime;
                }

                // If time remains, the countdown starts after a 500 ms delay unless it is already
                // running, and column-chart polling starts immediately every 3000 ms while the
                // chart is visible.
                if (!SetTimeLimitContent())
                {
                    if (!countTimerStarted)
                    {
                        synCountDownTimer.Change(500, 500);
                    }
                    if (!CDVM.Ended && this.columnChartGrid.Visibility == Visibility.Visible)
                    {
                        colChartUpdateTimer.Change(0, 3000);
                    }
                }
            }
        }

        #endregion

        #region MOOC

        /// <summary>
        /// Positions a circular play button over a video shape on the slide, using the same
        /// slide-to-window mapping as SetCtrlPosition.
        /// </summary>
        internal void MOOCPlayBtns_Show(int btnIndex, Rain.Data.Lesson.Shape shape, double slideWidth, double slideHeight)
        {
            double ratio = CVM.PPTWidth / slideWidth;
            double ratioY = CVM.PPTHeight / slideHeight;

            double x = 0;
            double y = 0;
            double w = 0;
            double h = 0;

            x = shape.Left * ratio + CVM.PPTLeft - this.parentWin.Left;
            y = shape.Top * ratioY + CVM.PPTTop - this.parentWin.Top;
            w = shape.Width * ratio;
            h = shape.Height * ratioY;

            Button moocPlayBtn = null;

            // Buttons are reused by index. When btnIndex is not below the list count, a new button
            // is created, added to the canvas and appended to the end of the list.
            if (MOOCPlayBtns.Count > btnIndex)
            {
                moocPlayBtn = MOOCPlayBtns[btnIndex];
            }
            else
            {
                moocPlayBtn = new Button();
                moocPlayBtn.Style = this.Resources["PlainBtnStyle"] as Style;
                moocPlayBtn.Background = Rain.Data.ImageUtils.BitmapToImageBrush(RainData.Properties.Resources.VideoBack_Shape);
                moocPlayBtn.Click += new RoutedEventHandler(MOOCPlayBtn_Click);
                moocPlayBtn.Cursor = Cursors.Hand;
                moocCanvas.Children.Add(moocPlayBtn);
                MOOCPlayBtns.Add(moocPlayBtn);
            }

            // The shape's URL is stored in Tag, where the click handler can read it.
            moocPlayBtn.Tag = shape.URL;
            moocPlayBtn.Width = w;
            moocPlayBtn.Height = h;
            Canvas.SetLeft(moocPlayBtn, x);
            Canvas.SetTop(moocPlayBtn, y);
            double radius = w / 8.8; //不同缩放比例需要时时更换
            // The ellipse clip limits drawing and hit testing to a centered circle. Example: width
            // 88 gives radius 10, so only a 20-unit circle in the middle shows and takes clicks.
            moocPlayBtn.Clip = new EllipseGeometry(new Point(w / 2, h / 2), radius, radius);

            moocCanvas.Visibility = Visibility.Visible;
            moocPlayBtn.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
