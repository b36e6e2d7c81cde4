/*
 * Drives the curtain's overlay panels for posts, short-answer replies, the main menu, slide
 * thumbnails and the timer picker, and handles the back and close keys that move between them.
 * Each Show method first calls HideUIExcept for its target grid, sets CurList to the list that
 * should take keyboard focus, makes the grid visible and activates the parent window. Once the
 * list's containers exist, the generator handler focuses CurList's selected item. Hide paths go
 * the other way and give activation back to the slide show window only when no panel is still
 * visible. Menu picks go through ExeMenuCommand, and several views report what they show through
 * ThisAddIn.RainMessager once their content is bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Rain.Data;
using RainClassroom;
using RainClassroom.Globals;
using RainClassroom.Problem;
using RainData;

namespace Rain
{
    public partial class DanmakuCurtain
    {
        /// <summary>
        /// Opens the post list and rebinds it to PM.PostList, keeping the selection on the same
        /// relative spot when the list size changes; refresh=false reuses the current list, as the
        /// back path from a single post does.
        /// </summary>
        public void ShowPostList(bool refresh = true)
        {
            HideUIExcept(postListGrid);
            CurList = postList;
            int curIndex = 0;
            // The count is taken before ItemsSource is replaced, so it is the size of the list the
            // user was looking at.
            int oldCount = postList.Items.Count;
            if (postList.Items.Count > 0)
            {
                // A negative SelectedIndex (nothing selected) is treated as 0.
                curIndex = postList.SelectedIndex > 0 ? postList.SelectedIndex : 0;
            }
            postListGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            if (refresh)
            {
                // A refresh fetches the list again and takes the profile flag from PM, while the
                // else branch uses the user's saved show_user_profile setting.
                ThisAddIn.ActiveLesson.PM.GetPostList();
                SDVM.ShowDetail = ThisAddIn.ActiveLesson.PM.ShowProfile;
            }
            else
            {
                SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
            }
            postList.ItemsSource = ThisAddIn.ActiveLesson.PM.PostList;
            if (postList.Items.Count > 0)
            {
                if (oldCount == 0)
                {
                    postList.SelectedIndex = 0;
                }
                else
                {
                    // Shifts the old selection by the change in item count: with 5 old items,
                    // index 2 selected and 7 items now, the new index is 2 + 7 - 5 = 4.
                    postList.SelectedIndex = (curIndex + postList.Items.Count - oldCount);
                }
                // If the list shrank, the shifted index can go negative (5 old items, index 0, 3
                // now gives -2), so it is clamped to 0 before being used to index Items.
                postList.SelectedIndex = postList.SelectedIndex > 0 ? postList.SelectedIndex : 0;//防止排序后显示问题
                postList.ScrollIntoView(postList.Items[postList.SelectedIndex]);
            }
            else
            {
                // With no posts there is nothing to focus in the list, so focus goes to the back
                // button.
                pBackBtn.Focus();
            }
        }

        /// <summary>
        /// Applies a sent/unsent change for a post; the open post view is updated only if it shows
        /// that post, while PM is always told.
        /// </summary>
        public void PostSend(int lessonid, int postid, bool issend)
        {
            if (PVM.ID == postid)
            {
                PVM.SendEnable = !issend;
                // The last post tool item's enabled state follows SendEnable here and in
                // SetPostTools, so that tool must stay at the end of postToolItems.
                postToolItems[postToolItems.Count - 1].IsEnabled = PVM.SendEnable;
            }
            ThisAddIn.ActiveLesson.PM.PostSend(postid, issend);
        }

        public void SubjQuesReplySend(int lessonid, int spid, bool issend)
        {
            // Only short-answer problems have replies; any other problem type ignores the call.
            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                var qcurProblem = ProblemSlide.Problem;
                if (qcurProblem.SQM == null)
                {
                    // SQM is created lazily with the active lesson and problem IDs, the same way
                    // in every method that needs it.
                    qcurProblem.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, qcurProblem.ProblemID.Value);
                }
                qcurProblem.SQM.SubjReplySend(spid, issend);
                // The open reply view is updated only when it is showing the reply that changed.
                if (SRVM.ID == spid)
                {
                    SRVM.SendEnable = !issend;
                    subjToolItems[subjToolItems.Count - 1].IsEnabled = SRVM.SendEnable;
                }
            }
        }

        //qt只显示制定贴没有列表
        public void ShowPost(int lessonid, int postid, bool showProfile)
        {
            // Sets up the single-post view and puts tool selection on the first tool before the
            // post is loaded.
            HideUIExcept(postGrid);
            CurList = postToolList;
            postToolList.SelectedIndex = 0;
            postToolList.ScrollIntoView(postToolList.Items[0]);
            SDVM.ShowDetail = showProfile;

            postGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);

            //后面加一个参数，让文稿靠近最上
            ThisAddIn.ActiveLesson.PM.GetPostList(postid);

            // The post list stays bound even though only postGrid is shown, because the selected
            // item there is what SetPostItem reads.
            postList.ItemsSource = ThisAddIn.ActiveLesson.PM.PostList;
            if (ThisAddIn.ActiveLesson.PM.PostList.Count > 0)
            {
                // If the requested post is not found (index below 0), the first post is shown
                // instead, and the message below reports that post's ID, not postid.
                int index = ThisAddIn.ActiveLesson.PM.GetSelectedIndex(postid);

                postList.SelectedIndex = index >= 0 ? index : 0;

                SetPostItem(postList.SelectedItem as PostInfo);
                SetPostTools();
                postToolList.Focus();
                ThisAddIn.RainMessager.Send(new
                {
                    op = "postshown",
                    lessonid = ThisAddIn.ActiveLesson.ID,
                    postid = ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID,
                    msgid = RainProtocol.NewMsgID()
                });
            }
        }

        /// <summary>
        /// Shows the post at the given index of the current PM.PostList without fetching again; the
        /// profile flag comes from the user's saved setting.
        /// </summary>
        public void ShowPost(int index)
        {
            HideUIExcept(postGrid);
            CurList = postToolList;
            postToolList.SelectedIndex = 0;
            postToolList.ScrollIntoView(postToolList.Items[0]);
            SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;

            postGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);

            postList.ItemsSource = ThisAddIn.ActiveLesson.PM.PostList;

            // The index is used as given, so callers must pass a position that exists in PostList.
            postList.SelectedIndex = index;

            SetPostItem(postList.SelectedItem as PostInfo);
            SetPostTools();
            postToolList.Focus();
            ThisAddIn.RainMessager.Send(new
            {
                op = "postshown",
                lessonid = ThisAddIn.ActiveLesson.ID,
                postid = ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID,
                msgid = RainProtocol.NewMsgID()
            });
        }

        /// <summary>
        /// Rebuilds the post tool bar for the current post: it removes any picture/text toggle,
        /// resets enabled states, adds back the toggle that fits, and then syncs the send tool and
        /// the previous/next status.
        /// </summary>
        private void SetPostTools()
        {
            // Every toggle from pictextDic is removed first, so repeated calls never leave two
            // toggles in the list.
            for (int i = 0; i < pictextDic.Count; i++)
            {
                if (postToolItems.Contains(pictextDic.ElementAt(i).Value))
                {
                    postToolItems.Remove(pictextDic.ElementAt(i).Value);
                }
            }
            for (int i = 0; i < postToolItems.Count; i++)
            {
                // Rotate is enabled only while the picture is being shown.
                if (!PVM.ShowPic && postToolItems[i].TKey == "toolrotate")
                {
                    postToolItems[i].IsEnabled = false;
                }
                else
                {
                    postToolItems[i].IsEnabled = true;
                }
            }
            // The toggle appears only when the post has both a picture and text, and it offers the
            // view not currently shown: showing the picture adds "toolshowtext".
            if (PVM.HasPic && PVM.HasText)
            {
                if (PVM.ShowPic)
                {
                    // Index 2 places the toggle after the first two tools, so postToolItems must
                    // hold at least two items here.
                    postToolItems.Insert(2, pictextDic["toolshowtext"]);
                }
                else
                {
                    postToolItems.Insert(2, pictextDic["toolshowpic"]);
                }
            }
            postToolItems[postToolItems.Count - 1].IsEnabled = PVM.SendEnable;
            SetPostPNStatus();
        }

        /// <summary>
        /// Works like SetPostTools for the short-answer reply tool bar, except that the toggle goes
        /// first and there is no previous/next status update.
        /// </summary>
        private void SetSubjTools()
        {
            for (int i = 0; i < pictextDic.Count; i++)
            {
                if (subjToolItems.Contains(pictextDic.ElementAt(i).Value))
                {
                    subjToolItems.Remove(pictextDic.ElementAt(i).Value);
                }
            }
            for (int i = 0; i < subjToolItems.Count; i++)
            {
                if (!SRVM.ShowPic && subjToolItems[i].TKey == "toolrotate")
                {
                    subjToolItems[i].IsEnabled = false;
                }
                else
                {
                    subjToolItems[i].IsEnabled = true;
                }
            }
            if (SRVM.HasPic && SRVM.HasText)
            {
                if (SRVM.ShowPic)
                {
                    // The toggle goes at index 0, ahead of every other reply tool.
                    subjToolItems.Insert(0, pictextDic["toolshowtext"]);
                }
                else
                {
                    subjToolItems.Insert(0, pictextDic["toolshowpic"]);
                }
            }
            // As in the post tools, the last reply tool item follows SendEnable, matching
            // SubjQuesReplySend.
            subjToolItems[subjToolItems.Count - 1].IsEnabled = SRVM.SendEnable;
        }

        /// <summary>
        /// Marks the quiz as collected, clears SCVM's status and closes the send panel.
        /// </summary>
        public void QuizCollected()
        {
            PRVM.IsCollected = true;
            SCVM.StatusClear();
            sendCGrid.Visibility = Visibility.Collapsed;
        }

        //qt显示主观题答案，不显示课件
        public void ShowSubjQuesReply(int lessonid, int spid, int msgid, bool showProfile)
        {
            // ItemsSource is set here as well as in SetSubjTools' list edits, so the reply tool
            // list shows subjToolItems even on the first call.
            HideUIExcept(subjQuesReplyGrid);
            CurList = subjToolList;
            subjToolList.ItemsSource = subjToolItems;
            subjToolList.SelectedIndex = 0;
            subjToolList.ScrollIntoView(subjToolList.Items[0]);
            SDVM.ShowDetail = showProfile;

            subjQuesReplyGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);

            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                var qcurProblem = ProblemSlide.Problem;
                if (qcurProblem.SQM == null)
                {
                    qcurProblem.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, qcurProblem.ProblemID.Value);
                }
                // Loads the reply by ID through SQM and binds it as both replyGrid's DataContext
                // and SRVM's model.
                qcurProblem.SQM.GetReplyInfo(spid);
                replyGrid.DataContext = qcurProblem.SQM.ReplyItem;
                SetReplyItem(qcurProblem.SQM.ReplyItem);
                SetSubjTools();
                // SetSubjTools can insert a toggle at index 0, so the selection is reset to the
                // first tool after the list changes.
                subjToolList.SelectedIndex = 0;
                subjToolList.ScrollIntoView(subjToolList.Items[0]);
                // The sproblemshown message echoes the caller's msgid, while the overload without
                // arguments creates a new one.
                ThisAddIn.RainMessager.Send(new
                {
                    op = "sproblemshown",
                    lessonid = lessonid,
                    spid = spid,
                    msgid = msgid
                });
            }
            subjToolList.Focus();
        }

        /// <summary>
        /// Shows the reply currently selected in subjReList, as reached from the reply list;
        /// nothing is bound or sent when no reply is selected.
        /// </summary>
        public void ShowSubjQuesReply()
        {
            HideUIExcept(subjQuesReplyGrid);
            CurList = subjToolList;
            subjToolList.ItemsSource = subjToolItems;
            subjToolList.SelectedIndex = 0;
            SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;

            subjQuesReplyGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);

            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                var qcurProblem = ProblemSlide.Problem;
                if (qcurProblem.SQM == null)
                {
                    qcurProblem.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, qcurProblem.ProblemID.Value);
                }
                var reply = subjReList.SelectedItem as SubjQuesReplyInfo;
                if (reply != null)
                {
                    SetReplyItem(reply);
                    SetSubjTools();
                    subjToolList.SelectedIndex = 0;
                    replyGrid.DataContext = reply;
                    ThisAddIn.RainMessager.Send(new
                    {
                        op = "sproblemshown",
                        lessonid = ThisAddIn.ActiveLesson.ID,
                        spid = reply.ID,
                        msgid = RainProtocol.NewMsgID()
                    });
                }

            }
            subjToolList.Focus();
        }

        /// <summary>
        /// Opens the reply list for the current short-answer problem and selects the reply with the
        /// given spid; -1 selects the first reply.
        /// </summary>
        public void ShowReplyList(int spid = -1)
        {
            // The navigate buttons are hidden first and shown again at the end only if there are
            // replies and no USB remote is attached.
            CVM.NavigateBtnVisible = false;
            HideUIExcept(subjReListGrid);
            int curIndex = 0;
            if (subjReList.Items.Count > 0)
            {
                // Keeps the earlier selection as the fallback when spid is not found among the
                // reloaded replies.
                curIndex = subjReList.SelectedIndex > 0 ? subjReList.SelectedIndex : 0;
            }
            CurList = subjReList;
            subjReListGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                var qcurProblem = ProblemSlide.Problem;
                if (qcurProblem.SQM == null)
                {
                    qcurProblem.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, qcurProblem.ProblemID.Value);
                }
                // ShowDetail is turned off while the list reloads and then set from
                // SQM.ShowProfile after GetReplyList returns.
                SDVM.ShowDetail = false;
                // ItemsSource is bound to SQM.ReplyList before GetReplyList is called, so the list
                // binds to the collection that call fills.
                subjReList.ItemsSource = qcurProblem.SQM.ReplyList;
                qcurProblem.SQM.GetReplyList();
                SDVM.ShowDetail = qcurProblem.SQM.ShowProfile;
            }
            if (subjReList.Items.Count > 0)
            {

                if (spid != -1)
                {
                    // Linear search by reply ID: with replies 7, 9 and 12 and spid 9, curIndex
                    // becomes 1; with spid 5 nothing matches and the earlier selection is kept.
                    for (int i = 0; i < subjReList.Items.Count; i++)
                    {
                        if ((subjReList.Items[i] as SubjQuesReplyInfo).ID == spid)
                        {
                            curIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    curIndex = 0;
                }
                subjReList.SelectedIndex = curIndex;
                subjReList.ScrollIntoView(subjReList.Items[subjReList.SelectedIndex]);
                if (!((NTWin)parentWin).HasRainUSBDevice)
                {
                    CVM.NavigateBtnVisible = true;
                }
            }
        }

        /// <summary>
        /// Hides the reply list if it is open; activateSlideShow=true also hands activation back to
        /// the slide show when no panel is still visible.
        /// </summary>
        public void HideReplyList(bool activateSlideShow)
        {
            if (subjReListGrid.Visibility == Visibility.Visible)
            {
                subjReListGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        /// <summary>
        /// Loads a reply into SRVM and scales the text margins from a 1366x768 layout: WidthScale
        /// 1366 and HeightScale 768 give margins of 60, 120, 146 and 88, and doubling both doubles
        /// them.
        /// </summary>
        private void SetReplyItem(SubjQuesReplyInfo item)
        {
            SRVM.SetModel(item);
            subjTxtVb.Margin = new Thickness(60 * CVM.WidthScale / 1366
                , 120 * CVM.HeightScale / 768
                , 146 * CVM.WidthScale / 1366
                , 88 * CVM.HeightScale / 768);
        }

        /// <summary>
        /// Closes the visible panel for the back or close key; back=true returns to the panel the
        /// user came from, while back=false hides it and lets the slide show be activated again.
        /// </summary>
        public void HideCurUIElement(ref bool handled, bool back = false)
        {
            // The send panel sits above the others and is closed by itself; handled is left
            // unchanged in this case.
            if (sendCGrid.Visibility == Visibility.Visible)
            {
                sendCGrid.Visibility = Visibility.Collapsed;
                return;
            }
            if (VisibleElement != null)
            {
                // Dispatch is by the element's Name, so these strings must match the grid names; a
                // name that is not listed leaves handled unchanged.
                switch ((VisibleElement as FrameworkElement).Name)
                {
                    case "menuGrid":
                        HideMenu(true);
                        handled = true;
                        break;
                    case "callGrid":
                        // The back branches pass false as the last argument to the Hide method and
                        // then open the parent view, while the close branches pass true.
                        if (back)
                        {
                            HideRollCall(true, false);
                            ShowMenu();
                        }
                        else
                        {
                            HideRollCall(true, true);
                        }
                        handled = true;
                        break;
                    case "postGrid":
                        if (back)
                        {
                            HidePost(true, false);
                            ShowPostList(false);
                        }
                        else
                        {
                            HidePost(true, true);
                        }
                        handled = true;
                        break;
                    case "danmuGrid":
                        if (back)
                        {
                            HideDanmu(true, false);
                            ShowDanmuList(DVM.ID);
                        }
                        else
                        {
                            HideDanmu(true, true);
                        }
                        handled = true;
                        break;
                    case "slidesGrid":
                        HideThumbnail(true);
                        handled = true;
                        break;
                    case "danmuListGrid":
                        if (back)
                        {
                            HideDanmuList(false);
                            ShowMenu();
                        }
                        else
                        {
                            HideDanmuList(true);
                        }
                        handled = true;
                        break;
                    case "postListGrid":
                        if (back)
                        {
                            HidePostList(false);
                            ShowMenu();
                        }
                        else
                        {
                            HidePostList(true);
                        }
                        handled = true;
                        break;
                    case "paperGrid":
                        // At the top folder, back leaves the paper list for the menu; deeper in,
                        // back moves up one folder to QVM.UpperID instead of closing.
                        if (QVM.FolderLevel == 0)
                        {
                            if (back)
                            {
                                HidePaperList(false);
                                ShowMenu();
                            }
                            else
                            {
                                HidePaperList(true);
                            }
                        }
                        else
                        {
                            if (back)
                            {
                                BackPaperDirectory(QVM.UpperID);
                            }
                            else
                            {
                                HidePaperList(true);
                            }
                        }
                        handled = true;
                        break;
                    case "problemGrid":
                        if (back)
                        {
                            HideProblemGrid(false);
                            ShowMenu();
                        }
                        else
                        {
                            HideProblemGrid(true);
                        }
                        handled = true;
                        break;
                    case "columnChartGrid":
                        if (back)
                        {
                            HideColumnChart(true, false);
                            ShowMenu();
                        }
                        else
                        {
                            HideColumnChart(true, true);
                        }
                        handled = true;
                        break;
                    case "pieChartGrid":
                        if (back)
                        {
                            HidePieChart(true, false);
                            // Back from the pie chart reopens the paper grid here, using the same
                            // steps a Show method takes.
                            HideUIExcept(paperGrid);
                            CurList = paperList;
                            paperGrid.Visibility = Visibility.Visible;
                            ThisAddIn.NTWinActivate(true);
                        }
                        else
                        {
                            HidePieChart(true, true);
                        }
                        handled = true;
                        break;
                    case "subjReListGrid":
                        if (back)
                        {
                            HideReplyList(false);
                            ShowMenu();
                        }
                        else
                        {
                            HideReplyList(true);
                        }
                        handled = true;
                        break;
                    case "subjQuesReplyGrid":
                        if (back)
                        {
                            HideSubjQuesReply(true, false);
                            // Back from a single reply reopens the reply list with that reply
                            // selected, using the ID of the reply bound to replyGrid.
                            SubjQuesReplyInfo info = replyGrid.DataContext as SubjQuesReplyInfo;
                            ShowReplyList(info.ID);
                        }
                        else
                        {
                            HideSubjQuesReply(true, true);
                        }
                        handled = true;
                        break;
                }
                // Only a real close, not a back step, calls DoRainUSBDeviceChanged(false) on the
                // parent window.
                if (handled && (!back))
                {
                    ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
                }
            }
        }

        /// <summary>
        /// Hides every panel without activating the slide show from each one, then activates it
        /// once at the end; wsSend=true also sends a closed-mask message with the scope "all".
        /// </summary>
        public void HideAll(bool wsSend)
        {
            HideRollCall(false, false);
            HidePost(false, false);
            HideDanmu(false, false);
            HideSubjQuesReply(false, false);
            HideThumbnail(false);
            HideColumnChart(false, false);
            HidePieChart(false, false);
            HidePostList(false);
            HideDanmuList(false);
            HidePaperList(false);
            HideReplyList(false);
            HideProblemGrid(false);
            HideMenu(false);
            ThisAddIn.log("HideAll activate slide window");
            ActiveSlideShowWnd();
            if (wsSend)
            {
                RainProtocol.WSSend_ClosedMask(ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "all");
            }
        }

        public void HideProblemCanvas()
        {
            moocCanvas.Visibility = Visibility.Collapsed;
            sendViewbox.Visibility = Visibility.Collapsed;
            countingViewbox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Activates the slide show window only when no panel is visible; it uses the same check as
        /// ActiveSlideShowWnd.
        /// </summary>
        private void ResetPointerType()
        {
            if ((VisibleElement == null) || (VisibleElement.Visibility != Visibility.Visible))
            {
                ThisAddIn.SlideShowWndActivate((parentWin as NTWin).SlideShowWndHandle);
            }
        }

        internal void ActiveSlideShowWnd()
        {
            // The check keeps a panel that is open from losing activation to the slide show.
            if ((VisibleElement == null) || (VisibleElement.Visibility != Visibility.Visible))
            {
                ThisAddIn.SlideShowWndActivate((parentWin as NTWin).SlideShowWndHandle);
            }
        }
        #region ClickEvent
        private void ShowStartRolling_Click(object sender, RoutedEventArgs e)
        {
            ShowRollCallStart(ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
        }

        /// <summary>
        /// Maps the roll call UI state to a code: -1 when the call grid is hidden, the type is not
        /// "call" or no panel matches; 0 for the ready panel; 1 while rolling with rollBtn checked;
        /// 2 while rolling with it unchecked.
        /// </summary>
        public int GetStatusCode(string type)
        {
            int code = -1;
            if (type == "call")
            {
                if (callGrid.Visibility == Visibility.Collapsed)
                {
                    code = -1;
                }
                else if (ReadyPanel.Visibility == Visibility.Visible)
                {
                    code = 0;
                }
                else if (RollingGrid.Visibility == Visibility.Visible)
                {
                    if (rollBtn.IsChecked == true)
                    {
                        code = 1;
                    }
                    else
                    {
                        code = 2;
                    }
                }
            }
            return code;
        }

        public void ClearDanmu()
        {
            // Removes every element drawn on the curtain; dm is cleared only if it exists.
            curtain.Children.Clear();
            if (dm != null)
            {
                dm.ClearInLine();
            }
        }


        /// <summary>
        /// Opens the main menu, keeps the earlier selection or falls back to the first item, and
        /// refreshes the unread post badge.
        /// </summary>
        public void ShowMenu()
        {
            HideUIExcept(menuGrid);
            CurList = menuList;
            menuGrid.Visibility = Visibility.Visible;
            if (menuList.SelectedIndex < 0)
            {
                menuList.SelectedIndex = 0;
            }
            menuList.ScrollIntoView(menuList.Items[menuList.SelectedIndex]);
            ThisAddIn.log("ShowMenu activate parent window");
            ThisAddIn.NTWinActivate(true);
            // The unread count is capped at 99 for display, so 150 unread posts show as 99.
            int unread = ThisAddIn.ActiveLesson.PM.GetUnreadPostNum();
            if (unread > 99)
            {
                unread = 99;
            }
            // The badge goes on the third-from-last menu item, so reordering menuItems moves it.
            menuItems[menuItems.Count - 3].UnreadNum = unread;
        }



        #endregion

        /// <summary>
        /// Containers for the selected item exist only after generation, so focusing waits for
        /// ContainersGenerated and is then posted at Input priority, after layout.
        /// </summary>
        private void CurItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if ((CurList != null) && (VisibleElement != null) && (CurList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) && (CurList.SelectedIndex >= 0))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(DelayedAction));
            }
        }

        private void DelayedAction()
        {
            // The conditions are checked again because CurList or the visible panel may change
            // before the posted call runs.
            if ((CurList != null) && (VisibleElement != null) && (CurList.SelectedIndex >= 0))
            {
                // ContainerFromIndex may return null if the item has no container yet.
                ListBoxItem item = CurList.ItemContainerGenerator.ContainerFromIndex(CurList.SelectedIndex) as ListBoxItem;
                FocusManager.SetFocusedElement(VisibleElement, item);
                CurList.Focus();
            }
        }

        public void ShowTimerOptions()
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
            {
                return;
            }
            // Short-answer problems offer their own timer choices, sProbTimers; every other type
            // uses probTimers.
            if (ProblemSlide.Problem.Type == "ShortAnswer")
            {
                timerList.ItemsSource = sProbTimers;
            }
            else
            {
                timerList.ItemsSource = probTimers;
            }
            HideUIExcept(problemGrid);
            CurList = timerList;
            timerList.SelectedIndex = 0;
            timerList.ScrollIntoView(timerList.Items[timerList.SelectedIndex]);
            problemGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
        }

        /// <summary>
        /// Rebuilds the thumbnail list from the active presentation and opens it on the current
        /// slide.
        /// </summary>
        public void ShowThumbnail()
        {
            slides.Clear();
            for (var i = 0; i < ThisAddIn.ActivePres.Slides.Count; i++)
            {
                slides.Add(ThisAddIn.ActivePres.Slides[i]);
            }
            slideList.ItemsSource = slides;
            CurList = slideList;
            slidesGrid.Visibility = Visibility.Visible;
            AnimateSlideIn();
            ThisAddIn.NTWinActivate(true);
            // CurrentSlideIndex counts from 1, so slide 1 is list index 0.
            slideList.SelectedIndex = ThisAddIn.CurrentSlideIndex - 1;
            // Starts doubtsUpdateTimer at once and then every 3000 ms.
            doubtsUpdateTimer.Change(0, 3000);
        }

        public void SetParent(System.Windows.Window win)
        {
            // Stores the parent window and subscribes to its remote device change event, so each
            // call adds one more subscription.
            parentWin = win;
            ((NTWin)parentWin).RainUSBDeviceChanged += this.DanmakuCurtain_RainUSBDeviceChanged;
        }

        private void DanmakuCurtain_RainUSBDeviceChanged(object sender, EventArgs e)
        {
            // The notice bar is shown while a remote device is attached.
            CVM.NoticeBarVisible = ((NTWin)parentWin).HasRainUSBDevice;
            SetFocus();
        }

        #region Selection Change

        private void menuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reads the scale of the clicked item's Viewbox; only a click on an item scaled above
            // 1 runs a command, and it runs the list's selected item.
            var scale = (((sender as Grid).Parent as Viewbox).LayoutTransform as ScaleTransform).ScaleX;
            if (scale > 1)
            {
                selectedMenu = menuList.SelectedItem as MenuItem;
                if (selectedMenu != null)
                {
                    menuGrid.Visibility = Visibility.Collapsed;
                    ExeMenuCommand(selectedMenu);
                }
            }
        }

        /// <summary>
        /// Updates the menu and button for the danmu state: it swaps the matching menu entry with
        /// the spare danmuSwitch entry, and sets the button to offer the opposite action.
        /// </summary>
        public void DanmuSwitch(bool danmuOn)
        {
            string key = "danmuoff";
            if (danmuOn)
            {
                key = "danmuon";
            }
            // If no menu item has the key, because an earlier call already swapped it, nothing
            // changes, so repeated calls with the same state do not swap back.
            for (int i = 0; i < menuItems.Count; i++)
            {
                if (menuItems[i].Command == key)
                {
                    DanmuSwitch(menuItems[i]);
                    break;
                }
            }
            if (danmuOn)
            {
                DanmuBtn.Text = RainData.Properties.Resources.offdanmu;
                DanmuBtn.Image = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.offdmu);
            }
            else
            {
                DanmuBtn.Text = RainData.Properties.Resources.ondanmu;
                DanmuBtn.Image = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.ondmu);
            }
        }

        /// <summary>
        /// Trades TKey, PKey and Command between the menu item and danmuSwitch, so danmuSwitch
        /// always holds the entry that is not in the menu.
        /// </summary>
        private void DanmuSwitch(MenuItem item)
        {
            string TKN = item.TKey;
            string PKN = item.PKey;
            string CMD = item.Command;
            item.SetSwitch(danmuSwitch.TKey, danmuSwitch.PKey, danmuSwitch.Command, null);
            danmuSwitch.SetSwitch(TKN, PKN, CMD, null);
        }

        private void ToolItemSwitch(ToolItem itemA, ToolItem itemB)
        {
            // Swaps only TKey and PKey between two tool items; every other property stays with its
            // item.
            string TK = itemA.TKey;
            string PK = itemA.PKey;
            itemA.TKey = itemB.TKey;
            itemA.PKey = itemB.PKey;
            itemB.TKey = TK;
            itemB.PKey = PK;
        }

        private void ExeMenuCommand(MenuItem item)
        {
            switch (item.Command)
            {
                case "showqrcode":
                    ThisAddIn.ShowQRCode(99);
                    break;
                case "showdanmu":
                    ShowDanmuList(-1);
                    // The danmu list is put on its first item after opening.
                    if (danmuList.Items.Count > 0)
                    {
                        danmuList.SelectedIndex = 0;
                        danmuList.ScrollIntoView(danmuList.Items[0]);
                    }
                    break;
                case "showpost":
                    // After the list opens, the selection is forced to the first post, which
                    // overrides the position kept by ShowPostList.
                    ShowPostList();//refresh为真
                    if (postList.Items.Count > 0)
                    {
                        postList.SelectedIndex = 0;
                        postList.ScrollIntoView(postList.Items[0]);
                    }
                    break;
                case "showthumb":
                    HideMenu(false);
                    ShowThumbnail();
                    break;
                case "danmuon":
                    ThisAddIn.TurnOnDanmu(true);
                    // The menu and button are updated from ActiveLesson.DanmuOn after the toggle,
                    // not from the requested value.
                    DanmuSwitch(ThisAddIn.ActiveLesson.DanmuOn);
                    break;
                case "danmuoff":
                    ThisAddIn.TurnOnDanmu(false);
                    DanmuSwitch(ThisAddIn.ActiveLesson.DanmuOn);
                    break;
                case "rollingcall":
                    ShowRollCallReady(ThisAddIn.Participations.Count);
                    break;
                case "sendproblem":
                    ShowTimerOptions();
                    break;
                case "showprobresult":
                    if (ProblemSlide != null && ProblemSlide.Problem != null)
                    {
                        // Problems with countable answers show the column chart; any other problem
                        // opens the short-answer reply list at its first reply.
                        if (ProblemSlide.Problem.HasCountableAnswers)
                        {
                            ShowColumnChart(ProblemSlide.Problem.ProblemID.Value, ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer);
                        }
                        else
                        {
                            ShowReplyList();
                            if (subjReList.Items.Count > 0)
                            {
                                subjReList.SelectedIndex = 0;
                                subjReList.ScrollIntoView(subjReList.Items[0]);
                            }
                        }
                    }
                    break;
                // Extending the time limit opens the same timer choices as sending a problem.
                case "limitprolong":
                    ShowTimerOptions();
                    break;
                case "endproblem":
                    if (ProblemSlide != null && ProblemSlide.Problem != null)
                    {
                        EndProblemNow(ProblemSlide.Problem.ProblemID.Value);
                    }
                    break;
                case "showpaper":
                    ShowPaperList();
                    break;
                case "endshow":
                    // Any exception from ending the show is caught and ignored, so the menu
                    // handler returns normally.
                    try
                    {
                        ThisAddIn.SlideShowWnd_EndShow();
                    }
                    catch
                    {
                    }
                    break;
            }
        }
        #endregion

        private void HideParent(object sender, RoutedEventArgs e)
        {
            //声明外维持了遥控器的活性行为方式，需要在hide中解除
            ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
            ((((sender as Button).Parent as StackPanel).Parent as Viewbox).Parent as UIElement).Visibility = Visibility.Collapsed;
            // Climbs Button to StackPanel to Viewbox to the panel and collapses it, so this
            // handler only works with that XAML nesting.
            ThisAddIn.log("HideParent activate slide window");
            ActiveSlideShowWnd();
        }

        private void DanmuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click counts only when the item's Tag unboxes to true and an item is selected.
            if ((bool?)(sender as Grid).Tag == true && danmuList.SelectedItem != null)
            {
                DanmuItemClick();
            }
        }

        private void DanmuItemClick()
        {
            // Items in danmuList are pairs of a danmu ID and its text, and both are passed on to
            // the still view.
            KeyValuePair<int, string> curDanmu = (KeyValuePair<int, string>)danmuList.SelectedItem;
            danmuListGrid.Visibility = Visibility.Collapsed;
            ShowDanmuStill(ThisAddIn.ActiveLesson.ID, curDanmu.Key, curDanmu.Value, RainProtocol.NewMsgID());
        }

        private void HideParentWithAnimation(object sender, RoutedEventArgs e)
        {
            // Unlike HideParent, this only runs the slide-out animation.
            AnimateSlideOut();
        }

        public void AnimateSlideIn()
        {
            // Animate Grid Scale
            CubicEase easingFunction = new CubicEase();
            // Grows the thumbnail grid's X scale from 0 to 1 over 0.2 s with a cubic ease-out;
            // FillBehavior.Stop returns the scale to its base value after the animation ends.
            easingFunction.EasingMode = EasingMode.EaseOut;
            DoubleAnimation easeAni = new DoubleAnimation()
            {
                From = 0.0,
                To = 1.0,
                Duration = TimeSpan.FromSeconds(.2),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = easingFunction
            };
            // Scrolling waits for the animation to finish, so it uses the final layout of the
            // thumbnail list.
            easeAni.Completed += (s, a) =>
            {
                slideList.ScrollIntoView(slideList.Items[slideList.SelectedIndex]);
            };
            slideScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, easeAni);
        }
    }
}
