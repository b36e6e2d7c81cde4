/*
 * Drives the panels of a slide-show overlay: playing a linked video from a canvas button, sending
 * a problem with a time limit and then extending or ending it, and showing or hiding result
 * charts, roll call, danmu, post and paper lists. Most Show methods hide the other panels through
 * HideUIExcept, make their grid visible, record it in VisibleElement and CurList, and bring the
 * window forward. Hide methods hide the grid, may call ResetPointerType, and may report the close
 * to the server. Network results come back to the UI thread through Dispatcher.Invoke, which
 * updates CDVM, SCVM and sendBtn. ProblemSlide, these view models and several timers are shared
 * across the methods.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Rain;
using Rain.Data;
using Rain.Problem;
using System.Net.Sockets;

using RainClassroom;
using Newtonsoft.Json;

namespace Rain
{
    public partial class DanmakuCurtain : UserControl, IWin
    {
        private void MOOCPlayBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FrameworkElement;
            var url = btn.Tag as string;

            if (url.StartsWith("rain://xtvideo/id/"))
            {
                url = url.Substring(18);
                int video_id = 0;
                if (!int.TryParse(url, out video_id))
                {
                    return;
                }

                var videoRet = Utils.GetJSON("/api/" + string.Format("XTVideoInfo?id={0}", video_id), 10 * 1000);
                string errorMsg = null;
                if (videoRet.OK)
                {
                    var json = videoRet.Response;
                    if (!string.IsNullOrEmpty(json))
                    {
                        try
                        {
                            var xtVideo = JsonConvert.DeserializeObject<global::Rain.Video.MOOCVideo>(json);
                            // The reply counts as found only if it echoes the requested id and
                            // carries a non-empty URL; otherwise the not-found message is set.
                            if (xtVideo.ID == video_id && !string.IsNullOrEmpty(xtVideo.URL))
                            {
                                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        // The player rectangle matches the button's screen area.
                                        // Its two canvas corners are mapped to screen points, and
                                        // the size is their difference. Example: if the window
                                        // maps canvas (0,0) to screen (200,100) with no scaling, a
                                        // 40 by 30 button at canvas (100,50) gives the rectangle
                                        // (300,150,40,30).
                                        var pos1 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn), Canvas.GetTop(btn)));
                                        var pos2 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn) + btn.Width, Canvas.GetTop(btn) + btn.Height));

                                        Globals.ThisAddIn.ShowMediaPlayer(xtVideo, new System.Drawing.Rectangle((int)pos1.X, (int)pos1.Y, (int)(pos2.X - pos1.X), (int)(pos2.Y - pos1.Y)));
                                    }
                                    catch { }
                                }));
                            }
                            else
                            {
                                errorMsg = "未找到视频";
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse failure shows the full exception text as the message.
                            errorMsg = ex.ToString();
                        }
                    }
                    else
                    {
                        errorMsg = "未得到结果";
                    }
                }
                else
                {
                    errorMsg = "连接失败";
                }

                // errorMsg stays null only on the success path, so the message box appears only
                // after a failure.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(errorMsg, RainData.Properties.Resources.String_GENERAL_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }));
                }
            }

        }

        /// <summary>
        /// Replays a click on the first moocCanvas child whose Tag equals the given string, then
        /// stops. If no child matches, nothing happens.
        /// </summary>
        internal void DoControlAction(string tag)
        {
            foreach (var uie in moocCanvas.Children)
            {
                var fe = uie as FrameworkElement;
                if (string.Equals(fe.Tag as string, tag))
                {
                    MOOCPlayBtn_Click(fe, new RoutedEventArgs());
                    return;
                }
            }
        }

        /// <summary>
        /// Sets every visible play button to Hidden, which keeps its layout space. Each button has
        /// its own try block, so an error on one does not stop the rest.
        /// </summary>
        internal void MOOCPlayBtns_HideAll()
        {
            try
            {
                if (MOOCPlayBtns != null)
                {
                    if (MOOCPlayBtns.Count > 0)
                    {
                        for (var i = 0; i < MOOCPlayBtns.Count; i++)
                        {
                            try
                            {
                                if (MOOCPlayBtns[i].Visibility == Visibility.Visible)
                                {
                                    MOOCPlayBtns[i].Visibility = Visibility.Hidden;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The menu may open only while no panel is recorded in VisibleElement.
        /// </summary>
        internal bool CanMenuActive { get { return VisibleElement == null; } }

        /// <summary>
        /// Updates the countdown view model for the current problem and returns true only when a
        /// set end time has passed. End and start times are compared with UtcNow, so they must be
        /// UTC. If the problem has neither time, nothing changes and the result is false.
        /// </summary>
        internal bool SetTimeLimitContent()
        {
            var ended = false;
            if (ProblemSlide != null)
            {
                if (ProblemSlide.Problem != null)
                {
                    var p = ProblemSlide.Problem;
                    if (p.EndTime.HasValue)
                    {
                        CDVM.HasLimit = true;
                        // Remaining time is the end time minus now. Example: 8.5 s left gives
                        // AlmostEnd true, 25 s gives false, and 0 or less takes the ended branch.
                        // That branch leaves CDTime at its last value.
                        TimeSpan ts = p.EndTime.Value - DateTime.UtcNow;
                        if (ts.TotalMilliseconds > 0)
                        {
                            CDVM.Ended = ended = false;
                            CDVM.CDTime = GetFormatTimeString(ts);
                            if (ts.TotalSeconds <= 10)
                            {
                                CDVM.AlmostEnd = true;
                            }
                            else
                            {
                                CDVM.AlmostEnd = false;
                            }
                        }
                        else
                        {
                            // Dispatcher.Invoke waits for the delegate to finish, so ended is
                            // already true when the method returns.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    CDVM.Ended = ended = true;
                                }
                                catch
                                {
                                }
                            }));
                        }
                    }
                    else
                    {
                        // With no end time, the display counts up the time since the start. The
                        // limit and end flags are cleared so no countdown styling shows.
                        if (p.StartTime.HasValue)
                        {
                            CDVM.HasLimit = false;
                            CDVM.AlmostEnd = false;
                            CDVM.Ended = false;
                            TimeSpan ts = DateTime.UtcNow - p.StartTime.Value;
                            if (ts.TotalMilliseconds > 0)
                            {
                                CDVM.CDTime = GetFormatTimeString(ts);
                            }
                        }
                    }
                }
            }

            return ended;
        }

        /// <summary>
        /// Does nothing unless a problem is on the slide. If the problem has not been sent, it
        /// calls ShowTimerOptions so a limit can be chosen first. If it has, it opens the results
        /// that suit its type. Problem types not listed here do nothing.
        /// </summary>
        internal void Send()
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                if (!ProblemSlide.Problem.IsSend)
                {
                    ShowTimerOptions();
                }
                else
                {
                    if (ProblemSlide.Problem.Type == "MultipleChoice" || ProblemSlide.Problem.Type == "MultipleChoiceMA" || ProblemSlide.Problem.Type == "Polling" || ProblemSlide.Problem.Type == "AnonymousPolling" || ProblemSlide.Problem.Type == "FillBlank")
                    {
                        ShowColumnChart((int)ProblemSlide.Problem.ProblemID, Globals.ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer);
                    }
                    else if (ProblemSlide.Problem.Type == "ShortAnswer")
                    {
                        ShowReplyList();
                        // Selects and scrolls to the first reply when there is one.
                        if (subjReList.Items.Count > 0)
                        {
                            subjReList.SelectedIndex = 0;
                            subjReList.ScrollIntoView(subjReList.Items[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The click has already changed IsChecked. A checked state it produced is cleared and a
        /// null one becomes true. The real checked state is set later from IsSend by
        /// SwitchSendStatus. The cast requires parentWin to be an NTWin.
        /// </summary>
        private void sendBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sendBtn.IsChecked == true)
                sendBtn.IsChecked = false;
            else if (sendBtn.IsChecked == null)
                sendBtn.IsChecked = true;
            ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
            Send();
        }

        /// <summary>
        /// Each close button passes true for both flags, so closing from the panel tells the server
        /// and restores the slide-show pointer. The paper list has no server notice.
        /// </summary>
        private void closeDanmuStillBtn_Click(object sender, RoutedEventArgs e)
        {
            HideDanmu(true, true);
        }

        private void closePostBtn_Click(object sender, RoutedEventArgs e)
        {
            HidePost(true, true);
        }

        private void closePaperlistBtn_Click(object sender, RoutedEventArgs e)
        {
            HidePaperList(true);
        }

        private void closeReplyBtn_Click(object sender, RoutedEventArgs e)
        {
            HideSubjQuesReply(true, true);
        }

        private void closePieChart_Click(object sender, RoutedEventArgs e)
        {
            HidePieChart(true, true);
        }

        private void closeColumnChart_Click(object sender, RoutedEventArgs e)
        {
            HideColumnChart(true, true);
        }

        /// <summary>
        /// 发送设定了限时的问题
        /// </summary>
        private void SendProblem(int limit)
        {

            // Puts the confirmation panel into its sending state before the request. Focus goes to
            // cancelBtn so the panel takes keyboard input.
            SCVM.StatusClear();
            SCVM.SendingText = LHO.GetMsgLabelValue("sending");
            SCVM.SendingTip = LHO.GetMsgLabelValue("sendsuccesstip1");
            SCVM.SendingVisible = true;
            ShowConfirm();
            cancelBtn.Focus();

            // The unlock request runs on a new thread stored in sendThread, with a 100 second
            // timeout. Any exception other than an abort leaves postRet null, which the UI step
            // treats as a connection failure.
            sendThread = new Thread(() =>
            {
                CallRet postRet = null;
                try
                {
                    var user = Globals.ThisAddIn.ActiveUser;
                    postRet = Utils.PostJSON("/api/lesson_unlock_problem", new
                    {
                        uid = user.UserID,
                        auth = user.Auth,
                        protocol_ver = "1.3",
                        lang = ResourcesManager.CurrentUsedCultureName,
                        lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                        ppt_id = Globals.ThisAddIn.ActivePres.PresentationID,
                        ppt_page = ProblemSlide.SlideIndex,
                        ppt_page_id = ProblemSlide.SlideID,
                        problem_id = ProblemSlide.Problem.ProblemID,
                        limit = limit
                    }, 100 * 1000);
                }
                catch (ThreadAbortException) { throw; }
                catch
                { }

                // The result is handled on the UI thread. Invoke blocks the worker until that
                // handling ends.
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (postRet != null && postRet.OK)
                        {
                            try
                            {
                                RainRet ret = new RainRet();
                                JsonConvert.PopulateObject(postRet.Response, ret);

                                // Status 201 counts as success along with OK. For 201 a server
                                // message is shown for 3000 ms if there is one.
                                if (ret.OK || ret.Status == 201)
                                {
                                    if (sendBtn.Visibility != Visibility.Visible)
                                    {
                                        sendBtn.Visibility = Visibility.Visible;
                                    }
                                    // Marks the problem as sent in both the model and CDVM, so the
                                    // next Send call opens results instead of timer options. It
                                    // also hides the confirmation panel.
                                    ProblemSlide.Problem.IsSend = true;
                                    CDVM.IsSend = true;
                                    // A limit of 0 or less means no time limit.
                                    CDVM.HasLimit = limit > 0 ? true : false;
                                    CDVM.AlmostEnd = false;
                                    CDVM.Ended = false;
                                    sendCGrid.Visibility = Visibility.Hidden;
                                    SwitchSendStatus();
                                    if (ret.Status == 201 && !string.IsNullOrEmpty(ret.Msg))
                                    {
                                        Globals.ThisAddIn.ShowMessage(ret.Msg, null, false, 3000);
                                    }
                                }
                                else
                                {
                                    // On a rejected send the confirmation panel stays open and the
                                    // server's message is shown. The early return still runs the
                                    // finally block, as do the other failure paths.
                                    SwitchSendStatus();
                                    Globals.ThisAddIn.ShowMessage(ret.Msg, null, false, -1);
                                    return;
                                }
                            }
                            catch (ThreadAbortException) { throw; }
                            catch
                            {
                                SwitchSendStatus();
                                // The reply could not be read into a RainRet.
                                Globals.ThisAddIn.ShowMessage(LHO.GetMsgLabelValue("failedtip1"), null, false, -1);
                                return;
                            }
                        }
                        else
                        {
                            SwitchSendStatus();
                            Globals.ThisAddIn.ShowMessage(LHO.GetMsgLabelValue("failedtip2"), null, false, -1);
                            return;
                        }
                    }
                    catch (ThreadAbortException) { throw; }
                    catch { }
                    finally
                    {
                        try
                        {
                            // The finally block runs on every outcome, so the pointer type is
                            // reset even after a failure.
                            ResetPointerType();
                        }
                        catch (ThreadAbortException) { throw; }
                        catch { }
                    }

                }));
            });

            // While the request is pending, the button shows the indeterminate state and is
            // disabled. SwitchSendStatus re-enables it with the real state. When this runs on the
            // UI thread, these settings take effect before the worker's Invoke can run.
            sendBtn.IsChecked = null;
            sendBtn.IsEnabled = false;
            sendThread.Start();
        }

        /// <summary>
        /// 发送问题的限时
        /// </summary>
        private void SendLimit(int limit)
        {
            // Picks the action from CDVM.IsSend. A problem already sent has its limit extended;
            // otherwise it is sent for the first time with this limit.
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                if (CDVM.IsSend)
                {
                    ProblemLimitProlong((int)ProblemSlide.Problem.ProblemID, limit);
                }
                else
                {
                    SendProblem(limit);
                }
            }
        }

        /// <summary>
        /// Syncs sendBtn, CDVM and the problem menu to Problem.IsSend and re-enables the button. It
        /// goes through Dispatcher.Invoke so any thread may call it.
        /// </summary>
        private void SwitchSendStatus()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (ProblemSlide != null)
                {
                    if (ProblemSlide.Problem != null)
                    {
                        sendBtn.IsEnabled = true;
                        sendBtn.IsChecked = ProblemSlide.Problem.IsSend;
                        CDVM.IsSend = ProblemSlide.Problem.IsSend;
                        SwitchProbMenu(ProblemSlide.Problem.IsSend);
                    }
                }
            }));
        }

        private void CallPanelClose(object sender, RoutedEventArgs e)
        {
            HideRollCall(true, true);
        }

        /// <summary>
        /// Rebuilds the panel with one card per student, in list order. Spacing scales against a
        /// 1366-pixel-wide window. Example: a 1920-wide window gives a scale of about 1.405, so
        /// each horizontal card gets about 42.2 px of margin on each side.
        /// </summary>
        public void AddCardToPanel(List<StudentInfo> siList, StackPanel sp)
        {
            sp.Children.Clear();
            double scale = parentWin.Width / 1366;
            for (int i = 0; i < siList.Count; ++i)
            {
                ImageTextBlock card = new ImageTextBlock();
                // Horizontal rows use fixed-width cards with no divider line. Vertical stacks show
                // the line and keep the default width.
                if (sp.Orientation == Orientation.Horizontal)
                {
                    card.LineVisibility = Visibility.Collapsed;
                    card.Width = 221;
                    card.Margin = new Thickness(30 * scale, 0, 30 * scale, 0);
                }
                else
                {
                    card.LineVisibility = Visibility.Visible;
                }
                card.Height = 102;
                card.Image = siList[i].AvatarImage;
                card.Text = siList[i].Name;
                card.Text2 = siList[i].SID;
                sp.Children.Add(card);
            }
        }

        #region 课堂点名

        /// <summary>
        /// IsChecked already reflects the click. When it is checked, a roll call starts with a new
        /// message id. Otherwise the button is disabled, RollCallTimer starts, and a pause is sent.
        /// SetRollingBtn(false) or HideRollCall enables the button again.
        /// </summary>
        private void StartRolling_Click(object sender, RoutedEventArgs e)
        {
            if (rollBtn.IsChecked == true)
                ShowRollCallStart(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
            else
            {
                rollBtn.IsEnabled = false;
                RollCallTimer.Start();
                SignInList.CallPause(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
            }
        }
                
        /// <summary>
        /// Stores the chosen student's card, the slow-down flag, the message id and the time value
        /// in fields. The method does nothing else with them.
        /// </summary>
        public void RollStop(int lessonid, int? msgid, int uid, long dt)
        {
            csi = Globals.ThisAddIn.Participations.GetCardByUID(uid);
            slowDown = true;
            msgID = msgid;
            DT = dt;
        }

        /// <summary>
        /// Switches the button text, checked state and tip between the rolling and stopped states.
        /// Only the stopped state re-enables the button.
        /// </summary>
        public void SetRollingBtn(bool started)
        {
            if (started)
            {
                rollBtn.Content = LHO.GetMsgLabelValue("pause");
                rollBtn.IsChecked = true;
                rollBtn.Focus();
                tip.Text = LHO.GetMsgLabelValue("rollcalling");
            }
            else
            {
                rollBtn.Content = LHO.GetMsgLabelValue("rolling");
                rollBtn.IsChecked = false;
                rollBtn.IsEnabled = true;
                rollBtn.Focus();
                tip.Text = LHO.GetMsgLabelValue("theone");
            }
        }
        #endregion 

        /// <summary>
        /// The timer starts only when the tip was hidden, so repeated calls while it shows do not
        /// restart it.
        /// </summary>
        public void ShowLaserTip()
        {
            if (tipGrid.Visibility != Visibility.Visible)
            {
                tipGrid.Visibility = Visibility.Visible;
                laserTipTimer.Start();
            }
        }

        /// <summary>
        /// Shows the send confirmation panel if needed and activates the overlay window each time.
        /// </summary>
        public void ShowConfirm()
        {
            if (sendCGrid.Visibility != Visibility.Visible)
            {
                sendCGrid.Visibility = Visibility.Visible;
            }
            Globals.ThisAddIn.NTWinActivate(true);
        }

        #region 统计结果
        /// <summary>
        /// Only problems with countable answers get a chart. For others the call does nothing.
        /// </summary>
        public void ShowColumnChart(int problemid, bool showAnswer)
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
                return;
            if (ProblemSlide.Problem.HasCountableAnswers)
            {
                HideUIExcept(columnChartGrid);
                ClearColumnScaleStatus();
                colChart.ClearData();

                // Fill-blank results are drawn as a vertical chart; all other types are
                // horizontal.
                if (ProblemSlide.Problem.Type == "FillBlank")
                    colChart.IsVertical = true;
                else
                    colChart.IsVertical = false;

                colChartLoading.Visibility = Visibility.Visible;
                columnChartGrid.Visibility = Visibility.Visible;
                VisibleElement = columnChartGrid;
                CurList = null;
                Globals.ThisAddIn.NTWinActivate(true);

                var p = ProblemSlide.Problem;
                // The result manager stays on the problem across openings. It is created once and,
                // on later openings, resumed with ResumeErrorRecord.
                if (p.RM == null)
                {
                    p.RM = new ColCResManager();
                }
                else
                {
                    p.RM.ResumeErrorRecord();
                }
                p.RM.ShowAnswer = showAnswer;

                // Polls always show the per-student detail. Other types show it only when answers
                // are shown.
                if (ProblemSlide.Problem.Type == "Polling" || ProblemSlide.Problem.Type == "AnonymousPolling")
                {
                    SAVM.ShowDetail = true;
                }
                else
                {
                    SAVM.ShowDetail = showAnswer;
                }
                SetColumnChartZoom();
                // The System.Threading timer fires at once and then every 3000 ms until
                // HideColumnChart stops it.
                colChartUpdateTimer.Change(0, 3000);
            }
        }

        /// <summary>
        /// Asks the server to extend the limit of a sent problem, synchronously with a 100 second
        /// timeout on the calling thread. While it waits, the confirmation panel shows the pending
        /// state.
        /// </summary>
        public void ProblemLimitProlong(int problemid, int limit)
        {
            SCVM.StatusClear();
            SCVM.SendingText = LHO.GetMsgLabelValue("pending");
            SCVM.SendingTip = LHO.GetMsgLabelValue("pendingsuccess");
            SCVM.SendingVisible = true;
            ShowConfirm();
            cancelBtn.Focus();

            var user = Globals.ThisAddIn.ActiveUser;
            var r = Utils.PostJSON("/api/lesson/ppt_delay_problem", new
            {
                uid = user.UserID,
                auth = user.Auth,
                protocol_ver = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                cmd = "extendtime",
                lesson_limit = limit,
                problem_id = problemid
            }, 100 * 1000);

            // On success the countdown flags are reset and the panel closes. On failure the panel
            // stays open in its failed state.
            if (r.OK)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    CDVM.HasLimit = limit > 0 ? true : false;
                    CDVM.AlmostEnd = false;
                    CDVM.Ended = false;
                    sendCGrid.Visibility = Visibility.Hidden;
                    SwitchProbMenu(true);
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    SCVM.StatusClear();
                    SCVM.FailedVisible = true;
                    ShowConfirm();
                }));
            }
        }

        /// <summary>
        /// Uses the same endpoint with the "problemfinished" command. No pending state is shown
        /// while the request is open. Success marks the countdown ended.
        /// </summary>
        public void EndProblemNow(int problemid)
        {
            var user = Globals.ThisAddIn.ActiveUser;
            var r = Utils.PostJSON("/api/lesson/ppt_delay_problem", new
            {
                uid = user.UserID,
                auth = user.Auth,
                protocol_ver = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                cmd = "problemfinished",
                problem_id = problemid
            }, 100 * 1000);

            if (r.OK)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    CDVM.Ended = true;
                    SwitchProbMenu(true);
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    SCVM.StatusClear();
                    SCVM.FailedVisible = true;
                    ShowConfirm();
                }));
            }
        }

        /// <summary>
        /// Passing -1 for both values stops the update timer. The close notice is sent only for a
        /// problem with a positive id, whether or not the grid was visible.
        /// </summary>
        public void HideColumnChart(bool wsSend, bool activateSlideShow)
        {
            if (columnChartGrid.Visibility == Visibility.Visible)
            {
                colChartUpdateTimer.Change(-1, -1);
                columnChartGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }

            if (wsSend && ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.ProblemID > 0)
            {
                Globals.ThisAddIn.RainMessager.Send(new
                {
                    act = "closeproblemresult",
                    lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                    problem_id = ProblemSlide.Problem.ProblemID,
                    msg_id = RainProtocol.NewMsgID(),
                });
            }
        }
        #endregion

        #region 随机选人
        /// <summary>
        /// Keeps the quiz result manager on the active lesson, creating it the first time and
        /// resuming it later. It then points the manager at this quiz and starts a 3000 ms refresh
        /// that fires at once.
        /// </summary>
        public void ShowPieChart(int quizid)
        {
            HideUIExcept(pieChartGrid);
            pieChartGrid.Visibility = Visibility.Visible;
            VisibleElement = pieChartGrid;
            CurList = null;
            Globals.ThisAddIn.NTWinActivate(true);

            if (Globals.ThisAddIn.ActiveLesson.PCRM == null)
            {
                Globals.ThisAddIn.ActiveLesson.PCRM = new PieCResManager();
            }
            else
            {
                Globals.ThisAddIn.ActiveLesson.PCRM.ResumeErrorRecord();
            }
            Globals.ThisAddIn.ActiveLesson.PCRM.QuizID = quizid;

            pieChartUpdateTimer.Change(0, 3000);
        }

        public void HidePieChart(bool wsSend, bool activateSlideShow)
        {
            if (pieChartGrid.Visibility == Visibility.Visible)
            {
                pieChartGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }

            // The close notice reads QuizID from the lesson's PCRM, the value ShowPieChart set
            // last.
            if (wsSend)
            {
                Globals.ThisAddIn.RainMessager.Send(new
                {
                    act = "closequizresult",
                    lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                    quiz_id = Globals.ThisAddIn.ActiveLesson.PCRM.QuizID,
                    msg_id = RainProtocol.NewMsgID(),
                });
            }
        }
        #endregion

        /// <summary>
        /// 设置问题统计结果页面是否显示按名单作答结果
        /// </summary>
        public void ShowAnswer(bool show)
        {
            // The detail flag changes right away. The chart data is refetched only while the
            // column chart is visible.
            SAVM.ShowDetail = show;
            if (columnChartGrid.Visibility == Visibility.Visible)
            {
                var p = ProblemSlide.Problem;
                if (p != null && p.RM != null)
                {
                    p.RM.ShowAnswer = show;
                    // Restarting the timer with a due time of 0 refreshes the chart at once
                    // instead of waiting for the next tick.
                    colChartUpdateTimer.Change(0, 3000);
                }
            }
        }

        /// <summary>
        /// 设置问题统计结果页面是否显示提交设备名单
        /// </summary>
        public void ShowProfile(bool show)
        {
            SDVM.ShowDetail = show;
        }

        #region 课堂点名

        /// <summary>
        /// 显示点名页面
        /// </summary>
        public void ShowRollCallReady(int num)
        {
            // A count of 0 shows the not-ready panel. Otherwise the ready panel shows the count
            // and up to four recently called students.
            Globals.ThisAddIn.NTWinActivate(true);
            callGrid.Visibility = Visibility.Visible;
            RollingGrid.Visibility = Visibility.Hidden;
            RCTipGrid.Visibility = Visibility.Hidden;
            if (num == 0)
            {
                NotReadyPanel.Visibility = Visibility.Visible;
                ReadyPanel.Visibility = Visibility.Hidden;
                BackBtn.Focus();
            }
            else
            {
                var lastCalled = Globals.ThisAddIn.Participations.GetCalledListTop(4);
                if (lastCalled.Count > 0)
                {
                    nameGrid.Visibility = Visibility.Visible;
                    // With a recent-names list the ready button moves up to make room (80 px top
                    // margin). Without one it sits lower (152 px).
                    ReadyBtn.Margin = new Thickness(0, 80, 0, 0);
                    // The source is cleared before being set again so the list rebinds even if the
                    // same list object is returned.
                    nameList2.ItemsSource = null;
                    nameList2.ItemsSource = lastCalled;
                }
                else
                {
                    nameGrid.Visibility = Visibility.Collapsed;
                    ReadyBtn.Margin = new Thickness(0, 152, 0, 0);
                }

                ReadyPanel.Visibility = Visibility.Visible;
                NotReadyPanel.Visibility = Visibility.Hidden;
                countLabel.Content = num.ToString();
                ReadyBtn.Focus();
            }
        }

        /// <summary>
        /// 开始点名
        /// </summary>
        public void ShowRollCallStart(int lessonid, int? msgid)
        {
            ReadyPanel.Visibility = Visibility.Hidden;
            NotReadyPanel.Visibility = Visibility.Hidden;
            RollingGrid.Visibility = Visibility.Visible;
            // Each run starts at the base interval IVAL with slow-down cleared. The parent
            // window's rolling timer ticks at that interval.
            interval = IVAL;
            SetRollingBtn(true);
            nameList.ItemsSource = null;
            nameList.ItemsSource = Globals.ThisAddIn.Participations.GetCalledListTop(4);
            ((NTWin)parentWin).timerRolling.Change(interval, interval);
            slowDown = false;
            // A message id from the caller is passed on. Otherwise CallStarted is called without
            // one.
            if (msgid.HasValue)
                SignInList.CallStarted(lessonid, msgid.Value);
            else
                SignInList.CallStarted(lessonid);
        }
        #endregion



        public void HideRollCall(bool wsSend, bool activateSlideShow)
        {
            ((NTWin)parentWin).timerRolling.Change(-1, -1);
            rollBtn.IsEnabled = true;
            if (callGrid.Visibility == Visibility.Visible)
            {
                callGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            // Reports the closed mask to the server under the "call" name.
            if (wsSend)
            {
                RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "call");
            }
        }

        /// <summary>
        /// Hides the post panel. The other Hide methods follow the same pattern: the pointer is
        /// reset only when the panel was visible, and any server notice is sent regardless of
        /// visibility.
        /// </summary>
        public void HidePost(bool wsSend, bool activateSlideShow)
        {
            if (postGrid.Visibility == Visibility.Visible)
            {
                postGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "post");
            }
        }

        public void HideSubjQuesReply(bool wsSend, bool activateSlideShow)
        {
            if (subjQuesReplyGrid.Visibility == Visibility.Visible)
            {
                subjQuesReplyGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "subjective");
            }
        }

        public void HideDanmu(bool wsSend, bool activateSlideShow)
        {
            if (danmuGrid.Visibility == Visibility.Visible)
            {
                danmuGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "danmu");
            }
        }

        public void HideMenu(bool activateSlideShow)
        {
            if (menuGrid.Visibility == Visibility.Visible)
            {
                menuGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        public void HideThumbnail(bool activateSlideShow)
        {
            // The doubts refresh timer is stopped even when the thumbnail grid is already hidden.
            doubtsUpdateTimer.Change(-1, -1);
            if (slidesGrid.Visibility == Visibility.Visible)
            {
                slidesGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        #region 弹幕列表
        public void HideDanmuList(bool activateSlideShow)
        {
            if (danmuListGrid.Visibility == Visibility.Visible)
            {
                danmuListGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        public void HidePostList(bool activateSlideShow)
        {
            if (postListGrid.Visibility == Visibility.Visible)
            {
                postListGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        public void HidePaperList(bool activateSlideShow)
        {
            if (paperGrid.Visibility == Visibility.Visible)
            {
                paperGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        public void HideProblemGrid(bool activateSlideShow)
        {
            if (problemGrid.Visibility == Visibility.Visible)
            {
                problemGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        /// <summary>
        /// Shows one danmu full-size and reports "danmushown" back to the server with the caller's
        /// message id.
        /// </summary>
        public void ShowDanmuStill(int lessonid, int danmuid, string danmu, int msgid)
        {
            HideUIExcept(danmuGrid);

            danmuGrid.Visibility = Visibility.Visible;
            VisibleElement = danmuGrid;
            CurList = null;

            Globals.ThisAddIn.NTWinActivate(true);

            DVM.Danmu = danmu;
            DVM.ID = danmuid;
            Globals.ThisAddIn.RainMessager.Send(new
            {
                act = "danmushown",
                lesson_id = lessonid,
                danmu_id = danmuid,
                msg_id = msgid
            });

        }

        /// <summary>
        /// Opens the paper list at the root folder level and hides the send confirmation panel.
        /// </summary>
        public void ShowPaperList()
        {
            HideUIExcept(paperGrid);
            CurList = paperList;

            QVM.FolderLevel = 0;

            Globals.ThisAddIn.ActiveUser.PM.GetPaperQuizDirectory();

            paperList.ItemsSource = Globals.ThisAddIn.ActiveUser.PM.PathList;

            sendCGrid.Visibility = Visibility.Hidden;
            paperGrid.Visibility = Visibility.Visible;

            Globals.ThisAddIn.NTWinActivate(true);
            // A non-empty list selects the first entry and starts quizListTimer at once with a 500
            // ms period. An empty root shows the root-empty notice and gives focus to the back
            // button.
            if (paperList.Items.Count > 0)
            {
                paperList.SelectedIndex = 0;
                paperList.ScrollIntoView(paperList.Items[paperList.SelectedIndex]);
                quizListTimer.Change(0, 500);
            }
            else
            {
                rootEmpty.Visibility = Visibility.Visible;
                folderEmpty.Visibility = Visibility.Hidden;
                pqBackBtn.Focus();
            }
        }

        /// <summary>
        /// Reloads the danmu list and selects the entry whose key matches id. Items are
        /// KeyValuePair entries keyed by danmu id. An id of -1 selects the first item.
        /// </summary>
        public void ShowDanmuList(int id = -1)
        {
            HideUIExcept(danmuListGrid);

            var index = 0;

            if (danmuList.Items.Count > 0)
            {
                // The earlier selection is kept only as a fallback. It is used when id is not -1
                // and no item has that key. Example: with item 3 selected and an unknown id, index
                // stays 3.
                index = danmuList.SelectedIndex > 0 ? danmuList.SelectedIndex : 0;
            }

            Globals.ThisAddIn.ActiveLesson.DM.GetDanmuList();

            danmuList.ItemsSource = Globals.ThisAddIn.ActiveLesson.DM.DanmuList;
            CurList = danmuList;
            danmuListGrid.Visibility = Visibility.Visible;
            Globals.ThisAddIn.NTWinActivate(true);
            if (danmuList.Items.Count > 0)
            {
                if (id != -1)
                {
                    for (int i = 0; i < danmuList.Items.Count; ++i)
                    {
                        if (((KeyValuePair<int, string>)danmuList.Items.GetItemAt(i)).Key == id)
                        {
                            index = i;
                            break;
                        }
                    }
                }
                else
                {
                    index = 0;
                }
                danmuList.SelectedIndex = index;
                danmuList.ScrollIntoView(danmuList.Items[danmuList.SelectedIndex]);
            }
            else
            {
                // The empty-list text depends on whether danmu is turned on for the lesson.
                if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
                {
                    noDanmuLabel.Content = LHO.GetMsgLabelValue("danmutip1");
                }
                else
                {
                    noDanmuLabel.Content = LHO.GetMsgLabelValue("danmutip2");
                }
                dBackBtn.Focus();
            }
        }
        #endregion

    }
}
