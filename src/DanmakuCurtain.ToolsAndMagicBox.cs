/*
 * Holds the interaction handlers for the curtain overlay. Tool-bar clicks are routed by tag string
 * to post and discussion-reply actions. Picture/text content and the column chart can be dragged,
 * with limits worked out from sizes and zoom; a screen capture is saved, uploaded and shared on a
 * worker thread; and the magic box offers live, mute, danmu, screenshot, QR code, whiteboard and
 * roll-call buttons, plus a QR panel that can be hit-tested. The MouseDown/Move/Up handlers share
 * start-point fields, and the live handlers share liveON, liveMute and btList. InitMagicBox must
 * run before any button is used, because it creates the buttons.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;

using RainClassroom;
using RainClassroom.Pot;
using RainClassroom.Problem;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        #region 互动工具栏
        /// <summary>
        /// Maps a post tool tag to its click handler, passing null sender and args. An unknown tag
        /// falls through the switch and does nothing.
        /// </summary>
        private void PostToolItemCmd(string tag)
        {
            switch (tag)
            {
                #region 命令
                case "toolprevious":
                    PreviousPost_Click(null, null);
                    break;
                case "toolnext":
                    NextPost_Click(null, null);
                    break;
                case "toolshowtext":
                    ShowPostText_Click(null, null);
                    break;
                case "toolshowpic":
                    ShowPostPic_Click(null, null);
                    break;
                case "toolenlarge":
                    PostEnlarge_Click(null, null);
                    break;
                case "toolnarrow":
                    PostNarrow_Click(null, null);
                    break;
                case "toolrotate":
                    RotatePostPic_Click(null, null);
                    break;
                case "toolsendtoall":
                    SendPost_Click(null, null);
                    break;
                #endregion
            }
        }
        /// <summary>
        /// Acts only when the clicked border's ScaleTransform has ScaleX above 1, the tool list has
        /// a selected ToolItem, and that item is enabled. The command comes from the border's own
        /// Tag, while the enabled check uses the list's selected item.
        /// </summary>
        private void SubjToolItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region 讨论工具栏
            Border border = sender as Border;
            // The border's RenderTransform is expected to be a ScaleTransform; its X scale decides
            // whether the press counts.
            ScaleTransform st = border.RenderTransform as ScaleTransform;
            if (st.ScaleX > 1)
            {
                ToolItem toolItem = subjToolList.SelectedItem as ToolItem;
                if (toolItem != null)
                {
                    if (toolItem.IsEnabled)
                    {
                        SubjToolItemCmd(border.Tag.ToString());
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Same tag routing as PostToolItemCmd, but aimed at the reply handlers. There is no
        /// previous/next case here, so those tags are ignored for discussions.
        /// </summary>
        private void SubjToolItemCmd(string tag)
        {
            switch (tag)
            {
                #region 命令
                case "toolshowtext":
                    ShowReplyText_Click(null, null);
                    break;
                case "toolshowpic":
                    ShowReplyPic_Click(null, null);
                    break;
                case "toolenlarge":
                    ReplyEnlarge_Click(null, null);
                    break;
                case "toolnarrow":
                    ReplyNarrow_Click(null, null);
                    break;
                case "toolrotate":
                    RotateReplyPic_Click(null, null);
                    break;
                case "toolsendtoall":
                    SendSubjReply_Click(null, null);
                    break;
                #endregion
            }
        }
        #endregion

        #region 拖动图文显示内容
        /// <summary>
        /// Starts a text drag. The point is taken relative to the Grid two levels above the
        /// TextBlock (TextBlock → StackPanel → Viewbox → Grid), the same grid Text_MouseMove
        /// measures against.
        /// </summary>
        private void Text_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                StackPanel panel = (sender as TextBlock).Parent as StackPanel;
                Viewbox vb = panel.Parent as Viewbox;
                Grid vbParent = vb.Parent as Grid;
                txtStartPoint = e.GetPosition(vbParent);
            }
        }

        /// <summary>
        /// Moves the content by the mouse delta since the last event, but only along an axis whose
        /// new translation stays inside [min, max]. A blocked axis simply doesn't move, and the
        /// start point still advances, so the next delta is measured from the current mouse
        /// position.
        /// </summary>
        private void Text_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && txtStartPoint != null)
            {
                TextBlock txt = sender as TextBlock;
                StackPanel panel = txt.Parent as StackPanel;
                Viewbox vb = panel.Parent as Viewbox;
                Grid vbParent = vb.Parent as Grid;
                txtCurPoint = e.GetPosition(vbParent);
                // The grid's Tag carries the PicTextVM whose TranslateX/TranslateY and ZoomScale
                // are read and updated below.
                ptVM = vbParent.Tag as PicTextVM;
                // Layout ratios against a 1366×768 reference. For example, HeightScale 1080 gives
                // hScale 1.40625, and WidthScale 1366 gives wScale 1.
                double hScale = CVM.HeightScale / 768;
                double wScale = CVM.WidthScale / 1366;
                // Effective content width: if the text is narrower than the Viewbox width divided
                // by wScale, the text width times wScale is used, otherwise the Viewbox width.
                // With wScale 1, text 400 and Viewbox 800, this gives 400.
                double viewBoxW = txt.ActualWidth < vb.ActualWidth / wScale ? txt.ActualWidth * wScale : vb.ActualWidth;
                double viewBoxH = txt.ActualHeight < vb.ActualHeight / hScale ? txt.ActualHeight * hScale : vb.ActualHeight;
                double offset = 0;
                double moveToX = ptVM.TranslateX + (txtCurPoint.Value.X - txtStartPoint.Value.X);
                double moveToY = ptVM.TranslateY + (txtCurPoint.Value.Y - txtStartPoint.Value.Y);
                double gridH = vbParent.ActualHeight;
                double gridW = vbParent.ActualWidth;
                double verticalDist = 0;
                double horizontalDist = 0;
                double popTopMargin = 0;
                double popRightMargin = 0;
                // A negative bottom margin grows the usable height by both margins and adds
                // verticalDist, which widens the lower bound. Otherwise the difference between the
                // bottom and top margins becomes popTopMargin, which shifts both vertical bounds.
                if (vb.Margin.Bottom < 0)
                {
                    gridH = Math.Abs(vb.Margin.Bottom) + Math.Abs(vb.Margin.Top) + vbParent.ActualHeight;
                    verticalDist = Math.Abs(vb.Margin.Bottom) - Math.Abs(vb.Margin.Top);
                }
                else
                {
                    popTopMargin = Math.Abs(vb.Margin.Bottom - vb.Margin.Top);
                }
                // Only when the zoomed Viewbox is wider than the grid does the horizontal margin
                // difference extend xMax. Otherwise it becomes popRightMargin, which narrows the
                // centred horizontal range.
                if (vb.ActualWidth * ptVM.ZoomScale > vbParent.ActualWidth)
                {
                    horizontalDist = Math.Abs(vb.Margin.Right - vb.Margin.Left);
                }
                else
                {
                    popRightMargin = Math.Abs(vb.Margin.Right - vb.Margin.Left);
                }
                // Symmetric limits that keep the zoomed content within the grid around its centre.
                // With gridW 1000, no margins, viewBoxW 400 and zoom 1: xMin = -|−500+200| = −300
                // and xMax = |500−200| = 300.
                double xMin = - Math.Abs(- (gridW - popRightMargin) / 2 + viewBoxW / 2 * ptVM.ZoomScale + offset);
                double xMax = Math.Abs((gridW + popRightMargin)/ 2 - viewBoxW / 2 * ptVM.ZoomScale - offset) + horizontalDist;
                double yMin = - Math.Abs(- (gridH - popTopMargin) / 2 + viewBoxH / 2 * ptVM.ZoomScale + offset) - verticalDist * ptVM.ZoomScale - popTopMargin;
                double yMax =  Math.Abs((gridH + popTopMargin) / 2 - viewBoxH / 2 * ptVM.ZoomScale - offset) - popTopMargin;
                if (moveToX >= xMin && moveToX <= xMax) 
                {
                    ptVM.TranslateX += (txtCurPoint.Value.X - txtStartPoint.Value.X);
                }
                if (moveToY >= yMin && moveToY <= yMax) 
                {
                    ptVM.TranslateY += (txtCurPoint.Value.Y - txtStartPoint.Value.Y);
                }
                // Advances the reference point so each move event applies only the new increment.
                txtStartPoint = txtCurPoint;
            }
        }
        /// <summary>
        /// Releasing the left button clears the start point, which stops Text_MouseMove from moving
        /// anything until the next press.
        /// </summary>
        private void Text_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                txtStartPoint = null;
            }
        }
        #endregion

        #region 柱状图缩放与拖动支持
        /// <summary>
        /// 按窗口尺寸将柱状图缩小显示
        /// </summary>
        private void SetColumnChartZoom()
        {
            // Fixed half-size zoom. The translation below is divided by this scale because
            // TranslateX/Y are stored in unzoomed units, as the drag code shows by multiplying
            // them back.
            ColVM.ZoomScale = 0.5;  //缩放比例
            double viewBoxOffset = 0;
            double hScale = CVM.HeightScale / 768;
            double wScale = CVM.WidthScale / 1366;
            // Uses the chart's declared Width/Height and the CVM scales rather than actual sizes,
            // so this can run before layout has measured the chart.
            double chartW = colChart.Width < colVB.Width / wScale ? colChart.Width * wScale : colVB.Width;
            double chartH = colChart.Height < colVB.Height / hScale ? colChart.Height * hScale : colVB.Height;
            // Example: WidthScale 1366 and chartW 800 give |683 − 200| = 483, stored as TranslateX
            // 966. Vertically the centre is taken at 0.475 of the height and then moved up by 100;
            // HeightScale 768 and chartH 600 give |364.8 − 150| − 100 = 114.8, stored as 229.6.
            double offsetX = Math.Abs(CVM.WidthScale / 2 - chartW / 2 * ColVM.ZoomScale - viewBoxOffset);
            double offsetY = Math.Abs(CVM.HeightScale * 0.475 - chartH / 2 * ColVM.ZoomScale - viewBoxOffset) - 100;
            ColVM.TranslateX = offsetX / ColVM.ZoomScale;
            ColVM.TranslateY = offsetY / ColVM.ZoomScale;
            // Zoomed gates the drag handlers, and the chart shows its button panel, hand cursor
            // and tip only in this state.
            ColVM.Zoomed = true;
            colChart.BtnPanelVisible = true;
            colChart.Cursor = System.Windows.Input.Cursors.Hand;
            colChart.DotTip = RainData.Properties.Resources.colbartip;
            colChart.TipVisible = CVM.NoticeBarVisible;
        }

        /// <summary>
        /// 设置柱状图的可显示状态
        /// </summary>
        private void ScaleColumnChart_Click(object sender, RoutedEventArgs e)
        {
            ColVM.ZoomScale = 0.5;  //缩放比例
            double viewBoxOffset = 0;
            double hScale = CVM.HeightScale / 768;
            double wScale = CVM.WidthScale / 1366;
            // Same placement as SetColumnChartZoom, but computed from measured
            // ActualWidth/ActualHeight and from columnChartGrid instead of the CVM scales.
            double viewBoxW = colChart.ActualWidth < colVB.ActualWidth / wScale ? colChart.ActualWidth * wScale : colVB.ActualWidth;
            double viewBoxH = colChart.ActualHeight < colVB.ActualHeight / hScale ? colChart.ActualHeight * hScale : colVB.ActualHeight;
            double realXT = Math.Abs(columnChartGrid.ActualWidth / 2 - viewBoxW / 2 * ColVM.ZoomScale - viewBoxOffset);
            double realYT = Math.Abs(columnChartGrid.ActualHeight * 0.475 - viewBoxH / 2 * ColVM.ZoomScale - viewBoxOffset) - 100;
            ColVM.TranslateX = realXT / ColVM.ZoomScale;
            ColVM.TranslateY = realYT / ColVM.ZoomScale;
            ColVM.Zoomed = true;
            colChart.BtnPanelVisible = true;
            colChart.Cursor = System.Windows.Input.Cursors.Hand;
            colChart.DotTip = RainData.Properties.Resources.colbartip;
            colChart.TipVisible = CVM.NoticeBarVisible;
        }

        private void ScaleEnlarge_Click(object sender, ColumnControlRoutedEventArgs e)
        {
            ClearColumnScaleStatus();
        }

        /// <summary>
        /// Returns the chart to full size with no translation, so the drag handlers stop responding
        /// (Zoomed false), then calls NTWinActivate(false).
        /// </summary>
        private void ClearColumnScaleStatus()
        {
            ColVM.ZoomScale = 1;  //缩放比例
            ColVM.TranslateX = 0;
            ColVM.TranslateY = 0;
            ColVM.Zoomed = false;
            colChart.BtnPanelVisible = false;
            colChart.Cursor = System.Windows.Input.Cursors.Arrow;
            colChart.TipVisible = false;
            Globals.ThisAddIn.NTWinActivate(false);
        }

        /// <summary>
        /// 关闭柱状图
        /// </summary>
        private void CloseWindow_Click(object sender, ColumnControlRoutedEventArgs e)
        {
            // Both flags are passed through unchanged to HideColumnChart.
            HideColumnChart(true, true);
        }

        /// <summary>
        /// 拖动柱状图
        /// </summary>

        private void ColumnChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A drag can start only while the chart is zoomed; at full size a press is ignored.
            if (e.ChangedButton == MouseButton.Left && ColVM.Zoomed)
            {
                ColumnControl column = sender as ColumnControl;
                Viewbox vb = column.Parent as Viewbox;
                Grid vbParent = vb.Parent as Grid;
                colStartPoint = e.GetPosition(vbParent);
            }
        }

        /// <summary>
        /// Column chart drag. TranslateX/Y are kept in unzoomed units, so the screen delta is
        /// divided by ZoomScale before it is added, and the current translation is multiplied by
        /// ZoomScale when it is tested against screen-space limits.
        /// </summary>
        private void ColumnChart_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && colStartPoint != null && ColVM.Zoomed)
            {
                ColumnControl column = sender as ColumnControl;
                Viewbox vb = column.Parent as Viewbox;
                Grid vbParent = vb.Parent as Grid;
                colCurPoint = e.GetPosition(vbParent);
                double hScale = CVM.HeightScale / 768;
                double wScale = CVM.WidthScale / 1366;
                double viewBoxW = column.ActualWidth < vb.ActualWidth / wScale ? column.ActualWidth * wScale : vb.ActualWidth;
                double viewBoxH = column.ActualHeight < vb.ActualHeight / hScale ? column.ActualHeight * hScale : vb.ActualHeight;
                double offset = 0;
                // With zoom 0.5, a 10-pixel mouse move adds 20 to TranslateX.
                double originXT = (colCurPoint.Value.X - colStartPoint.Value.X) / ColVM.ZoomScale;
                double originYT = (colCurPoint.Value.Y - colStartPoint.Value.Y) / ColVM.ZoomScale;
                double moveToX = ColVM.TranslateX * ColVM.ZoomScale + (colCurPoint.Value.X - colStartPoint.Value.X);
                double moveToY = ColVM.TranslateY * ColVM.ZoomScale + (colCurPoint.Value.Y - colStartPoint.Value.Y);
                double xMin = -Math.Abs(- vbParent.ActualWidth / 2 + viewBoxW / 2 * ColVM.ZoomScale + offset);
                double xMax = Math.Abs(vbParent.ActualWidth / 2 - viewBoxW / 2 * ColVM.ZoomScale-offset);
                // The vertical range is off-centre, using 0.525 of the height below and 0.475
                // above. Example: height 800, viewBoxH 400, zoom 0.5 gives yMin = −|−420 + 100| =
                // −320 and yMax = |380 − 100| = 280.
                double yMin = -Math.Abs(-vbParent.ActualHeight * 0.525 + viewBoxH / 2 * ColVM.ZoomScale + offset);
                double yMax = Math.Abs(vbParent.ActualHeight * 0.475 - viewBoxH / 2 * ColVM.ZoomScale - offset);
                if (moveToX >= xMin && moveToX <= xMax)
                {
                    ColVM.TranslateX += originXT;
                }
                if (moveToY >= yMin && moveToY <= yMax)
                {
                    ColVM.TranslateY += originYT;
                }
                // Moves the reference point forward even when an axis was blocked, the same as in
                // the text drag.
                colStartPoint = colCurPoint;
            }
        }

        private void ColumnChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the drag only when the chart is zoomed; a release while at full size leaves
            // colStartPoint unchanged.
            if (e.ChangedButton == MouseButton.Left && ColVM.Zoomed)
            {
                colStartPoint = null;
            }
        }
        #endregion

        #region 截屏
        /// <summary>
        /// Undoes what ScreenSBtn_Click set up: the canvas becomes visible again, focus returns to
        /// this control, and the slide show window is reactivated.
        /// </summary>
        private void OnScreenCaptureCancelled(object sender, EventArgs e)
        {
            MCBVM.BoxOpen = false;
            mCanvas.Visibility = Visibility.Visible;
            this.Focus();
            SWndActive = true;
            ActiveSlideShowWnd();
        }

        /// <summary>
        /// Keeps the bitmap size in lastSize and writes it to a GUID-named JPEG in the temporary
        /// directory. Upload and sharing then run on a new thread so the UI thread isn't blocked;
        /// nothing is sent if the upload returns an empty or null URL.
        /// </summary>
        private void OnScreenCaptured(object sender, ScreenCapturedEventArgs e)
        {
            lastSize = new Size(e.Bmp.Width, e.Bmp.Height);
            MCBVM.BoxOpen = false;
            mCanvas.Visibility = Visibility.Visible;
            string tempDirectory = RainClassroom.Utils.GetTemporaryDirectory();
            string filename = Guid.NewGuid().ToString() + ".jpg";
            string path = System.IO.Path.Combine(tempDirectory, filename);
            e.Bmp.Save(path, ImageFormat.Jpeg);
            Thread thread = new Thread(() =>
            {
                string url = RainClassroom.Utils.UploadImage(path);
                if (!string.IsNullOrEmpty(url))
                {
                    SendScreenShot(url);
                }
            });
            // The slide show window is reactivated before the worker thread starts, so the UI
            // state is restored whatever happens with the upload.
            SWndActive = true;
            ActiveSlideShowWnd();
            thread.Start();
        }

        /// <summary>
        /// Runs on the upload thread. It posts the image URL with the active user's credentials and
        /// lesson ID, and shows a centred toast only when the response reports OK; a failure
        /// produces no message.
        /// </summary>
        private void SendScreenShot(string url)
        {
            var user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            var opResult = RainClassroom.Utils.PostJSON("/api/lesson/file_sharing/share_screenshot", new { UserID = user.UserID, Auth = user.Auth, Version = "1.3", Language = ResourcesManager.CurrentUsedCultureName, LessonId = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, Url = url }, 100000, 0, 0);
            if (opResult.OK)
            {
                ShowToast(RainData.Properties.Resources.sendsuccess, 2);
            }
        }
        #endregion



        #region 魔法盒子
        /// <summary>
        /// Subscribes to the screen capture events and builds seven buttons of one size and style.
        /// Only five go into btList: MuteBtn is inserted later by SwitchLiveStatus, and
        /// WhiteBoardBtn is wired but not listed here. Calling this again would subscribe the
        /// capture events a second time and replace every button.
        /// </summary>
        public void InitMagicBox()
        {
            screenCapture.ScreenCaptured += OnScreenCaptured;
            screenCapture.ScreenCaptureCancelled += OnScreenCaptureCancelled;
            double btnH = 72;
            double btnW = 62;
            double fontsize = 12;
            double iconLen = 38;
            Brush brush = new SolidColorBrush(Colors.White);
            LiveBtn = new ImageVButton { Text = RainData.Properties.Resources.startonlive, Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.bonlive), Height = btnH, Width = btnW , FontSize = fontsize, FontColor = brush, ImageHeight=iconLen};
            DanmuBtn = new ImageVButton { Text = RainData.Properties.Resources.ondanmu, Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.ondmu), Height = btnH, Width = btnW, FontSize = fontsize, FontColor = brush, ImageHeight = iconLen };
            ScreenSBtn = new ImageVButton { Text = RainData.Properties.Resources.screensnap, Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.screenshot), Height = btnH, Width = btnW, FontSize = fontsize, FontColor = brush, ImageHeight = iconLen };
            QRCodeBtn = new ImageVButton { Text = RainData.Properties.Resources.qrcode, Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.qr_code), Height = btnH, Width = btnW, FontSize = fontsize, FontColor = brush, ImageHeight = iconLen };
            WhiteBoardBtn = new ImageVButton { Text = RainData.Properties.Resources.whiteboards, Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.whiteboard), Height = btnH, Width = btnW , FontSize = fontsize, FontColor = brush, ImageHeight = iconLen};
            MuteBtn = new ImageVButton { Text = RainData.Properties.Resources.onmute, Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.mute), Height = btnH, Width = btnW, FontSize = fontsize, FontColor = brush, ImageHeight = iconLen };
            RandomCallBtn = new ImageVButton { Text = RainData.Properties.Resources.rollcall, Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.r_rollcall), Height = btnH, Width = btnW, FontSize = fontsize, FontColor = brush, ImageHeight = iconLen };
            // Order here is the display order in boxList. SwitchLiveStatus puts MuteBtn in front
            // at index 0.
            btList = new ObservableCollection<ImageVButton>();
            btList.Add(LiveBtn);
            btList.Add(DanmuBtn);           
            btList.Add(ScreenSBtn);
            btList.Add(QRCodeBtn);
            btList.Add(RandomCallBtn);
            LiveBtn.Click += new RoutedEventHandler(LiveBtn_Click);
            MuteBtn.Click += new RoutedEventHandler(LiveMuteBtn_Click);
            DanmuBtn.Click += new RoutedEventHandler(DanmuBtn_Click);
            ScreenSBtn.Click += new RoutedEventHandler(ScreenSBtn_Click);
            QRCodeBtn.Click += new RoutedEventHandler(QRCodeBtn_Click);
            WhiteBoardBtn.Click += new RoutedEventHandler(WhiteBoardBtn_Click);
            RandomCallBtn.Click += new RoutedEventHandler(RandomCallBtn_Click);
            boxList.ItemsSource = btList;
            // handledEventsToo is true, so the drag handlers on appBtn still run when a child
            // element has already handled the mouse event.
            appBtn.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(MagicBox_MouseLeftButtonDown), true);
            appBtn.AddHandler(MouseMoveEvent, new System.Windows.Input.MouseEventHandler(MagicBox_MouseMove), true);
            appBtn.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(MagicBox_MouseLeftButtonUp), true);
        }

        /// <summary>
        /// Marks the slide show window inactive and opens the roll-call view sized by the current
        /// participant count.
        /// </summary>
        private void RandomCallBtn_Click(object sender, RoutedEventArgs e)
        {
            SWndActive = false;
            MCBVM.BoxOpen = false;
            ShowRollCallReady(Globals.ThisAddIn.Participations.Count);
        }
        /// <summary>
        /// Marshals through Dispatcher.Invoke because callers such as SendScreenShot run on a
        /// worker thread. Location 1 is top, 2 centre and 3 bottom; any other value shows the toast
        /// with none of the position flags set. toastTimer is started on every call.
        /// </summary>
        private void ShowToast(string text, int location)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                TaVM.TipText = text;
                TaVM.TopTip = false;
                TaVM.CenterTip = false;
                TaVM.BottomTip = false;
                switch (location)
                {
                    case 1:
                        TaVM.TopTip = true;
                        break;
                    case 2:
                        TaVM.CenterTip = true;
                        break;
                    case 3:
                        TaVM.BottomTip = true;
                        break;
                }
                sendToastGrid.Visibility = Visibility.Visible;
                toastTimer.Start();
            }));
        }
        /// <summary>
        /// Toggles the whiteboard. When opening, a new page is created only if there is no current
        /// page or the current one already has strokes, so an empty page is reused. The pot server
        /// step runs on both open and close.
        /// </summary>
        internal void WhiteBoardBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            SwitchBoardStatus(!whiteBoardOpen);
            if (whiteBoardOpen)
            {
                boardGrid.Visibility = Visibility.Visible;
                if (curPage == null || curPage.Strokes.Count > 0)
                {
                    NewWhitePage();
                }
            }
            else
            {
                boardGrid.Visibility = Visibility.Collapsed;
                ActiveSlideShowWnd();
            }
            if(PotHelper.IsPotSupported)
            {
                // A new PotServer is created when none exists or the current one isn't working; a
                // working server only has its engine re-initialised.
                if(_potServer==null||!_potServer.ServerWorking)
                {
                    _potServer = new PotServer(this);
                }
                else
                {
                    _potServer.InitPotEngine();
                }
            }
        }

        /// <summary>
        /// Any exception from Dispose is swallowed. Because the field is cleared after Dispose
        /// returns, a throwing Dispose leaves _potServer set.
        /// </summary>
        internal void ClosePotServer()
        {
            if(_potServer!=null)
            {
                try
                {
                    _potServer.Dispose();
                    _potServer = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The zoom button on the QR panel is shown only while a presentation is active.
        /// </summary>
        private void QRCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            SetQRCodePanel(Globals.ThisAddIn.ActivePres!=null);
        }

        /// <summary>
        /// mCanvas stays collapsed and SWndActive stays false until OnScreenCaptured or
        /// OnScreenCaptureCancelled restores them.
        /// </summary>
        private void ScreenSBtn_Click(object sender, RoutedEventArgs e)
        {
            SWndActive = false;
            MCBVM.BoxOpen = false;
            mCanvas.Visibility = Visibility.Collapsed;
            delayMaskTimer.Start();
        }

        /// <summary>
        /// Flips danmu according to the active lesson's current DanmuOn flag and updates the local
        /// switch to match; both calls pass true as the second argument.
        /// </summary>
        private void DanmuBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            if (RainClassroom.Globals.ThisAddIn.ActiveLesson.DanmuOn)
            {
                Globals.ThisAddIn.TurnOnDanmu(false, true);
                DanmuSwitch(false);
            }
            else
            {
                Globals.ThisAddIn.TurnOnDanmu(true, true);
                DanmuSwitch(true);
            }
        }

        /// <summary>
        /// Keeps the status badge, the live button's text and icon, and MuteBtn's place in btList
        /// in step with liveON. Turning live on inserts MuteBtn; turning it off removes it.
        /// </summary>
        private void SwitchLiveStatus(bool liveOn)
        {
            liveON = liveOn;
            if (liveON)
            {
                MCBVM.IconImage = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.onlive);
                MCBVM.Content = RainData.Properties.Resources.on_live;
                MCBVM.ShowContent = true;
                LiveBtn.Text = RainData.Properties.Resources.turnofflive;
                LiveBtn.Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.offlive);
                btList.Insert(0, MuteBtn);
            }
            else
            {
                MCBVM.ShowContent = false;
                LiveBtn.Text = RainData.Properties.Resources.startonlive;

                LiveBtn.Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.bonlive);
                btList.Remove(MuteBtn);
            }
           
        }

        /// <summary>
        /// Both branches keep the status badge visible. Unmuting brings back the on-live icon and
        /// text, so this is meant to be called only while live is on.
        /// </summary>
        private void SwitchMuteStatus(bool mute)
        {
            liveMute = mute;
            if (liveMute)
            {
                MCBVM.IconImage = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.livemute);
                MCBVM.Content = RainData.Properties.Resources.live_mute;
                MCBVM.ShowContent = true;
                MuteBtn.Text = RainData.Properties.Resources.off_mute;
                MuteBtn.Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.offmute);
            }
            else
            {
                MCBVM.IconImage =  Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.onlive);
                MCBVM.Content = RainData.Properties.Resources.on_live;
                MCBVM.ShowContent = true;
                MuteBtn.Text = RainData.Properties.Resources.onmute;
                MuteBtn.Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.mute);
            }
        }

        /// <summary>
        /// Changes only the flag and WhiteBoardBtn's text and icon; showing or hiding boardGrid is
        /// left to WhiteBoardBtn_Click.
        /// </summary>
        private void SwitchBoardStatus(bool open)
        {
            whiteBoardOpen = open;
            if (open)
            {
                WhiteBoardBtn.Text = RainData.Properties.Resources.offwhiteboards;
                WhiteBoardBtn.Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.offwhiteboard); 
            }
            else
            {
                WhiteBoardBtn.Text = RainData.Properties.Resources.whiteboards ;
                WhiteBoardBtn.Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.whiteboard);
            }
        }

        /// <summary>
        /// When not live, creates a LiveForm, checks permission, and shows it as a modal dialog
        /// through a synchronous Dispatcher.Invoke; only a Yes result sets liveON. When live, the
        /// button ends live, and the flags and UI change only if CloseLive reports success.
        /// </summary>
        private void LiveBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            if (!liveON)
            {
                // 申请直播资格
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        _LiveForm = new RainClassroom.LiveForm();
                        if (_LiveForm.CheckPermission())
                        {
                            _LiveForm.TopMost = true;
                            if (_LiveForm.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                            {
                                liveON = true;
                            }
                            else
                            {
                                // A declined dialog drops the form, so the later stop and mute
                                // branches, which require _LiveForm, stay inactive.
                                _LiveForm = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _LiveForm = null;
                        Globals.ThisAddIn.log("LiveBtn_Click: " + ex.Message);
                    }

                    try
                    {
                        // Gives focus back to the slide show window unless VisibleElement is
                        // currently visible, in which case NTWinActivate(false) is called instead.
                        if (VisibleElement == null || VisibleElement.Visibility != System.Windows.Visibility.Visible)
                            ActiveSlideShowWnd();
                        else
                            Globals.ThisAddIn.NTWinActivate(false);
                    }
                    catch { }
                }));
                // Runs after the synchronous Invoke has finished, so liveON already reflects the
                // dialog result.
                if (liveON) SwitchLiveStatus(liveON);
            }
            else if (_LiveForm != null)
            {
                if (_LiveForm.CloseLive())
                {
                    liveON = false;
                    // CloseLive gives the microphone its volume back, so live ends unmuted.
                    SwitchMuteStatus(false);
                    SwitchLiveStatus(liveON);
                }
            }
        }

        /// <summary>
        /// Does nothing without a LiveForm. Because &amp;&amp; binds tighter than ||, the unmuted
        /// case tries SetMute and the muted case tries SetCurrentVolume. The flag flips only if
        /// that call returns true, but the UI is refreshed either way.
        /// </summary>
        private void LiveMuteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_LiveForm != null)
            {
                MCBVM.BoxOpen = false;
                //打开或关闭电脑语音
                if (!liveMute && _LiveForm.SetMute() || liveMute && _LiveForm.SetCurrentVolume())
                {
                    liveMute = !liveMute;
                }
                SwitchMuteStatus(liveMute);
            }
        }
        /// <summary>
        /// Stops live through the form only when live is on and a form exists; liveON, liveMute and
        /// the buttons are left as they are.
        /// </summary>
        public void CloseLive()
        {
            if (liveON && _LiveForm != null) _LiveForm.CloseLive();
        }
        /// <summary>
        /// Fills the QR image and invite code from the active lesson when there is one, resets the
        /// panel to its minimum size, and places it in the canvas's bottom-right corner. For
        /// example, WidthScale 1366 with qrMinWidth 200 gives Left 1166.
        /// </summary>
        public void SetQRCodePanel(bool zoomVisible)
        {
            if (Globals.ThisAddIn.ActiveLesson != null)
            {
                qrImage.Source = Globals.ThisAddIn.ActiveLesson.QRCVM.QRcodeImage;
                codeTxt.Text = Globals.ThisAddIn.ActiveLesson.QRCVM.InviteCode;
            }
            if (zoomVisible)
            {
                showqrcodeBtn.Visibility = Visibility.Visible;
            }
            else
            {
                showqrcodeBtn.Visibility = Visibility.Collapsed;
            }
            QRCodePanel.Width = qrMinWidth;
            QRCodePanel.Height = qrMinHeight;
            Canvas.SetLeft(QRCodePanel, CVM.WidthScale - QRCodePanel.Width);
            Canvas.SetTop(QRCodePanel, CVM.HeightScale - QRCodePanel.Height);
            QRCodePanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Does nothing when the problem has no RM. Otherwise it reveals the answer and details and
        /// changes colChartUpdateTimer to due time 0 and period 3000.
        /// </summary>
        private void ShowAnswer_Click(object sender, RoutedEventArgs e)
        {
            RainProblem prob = ProblemSlide.Problem;
            if (prob.RM != null)
            {
                prob.RM.ShowAnswer = true;
                SAVM.ShowDetail = true;
                colChartUpdateTimer.Change(0, 3000);
            }
        }

        public void HideCodePanelZoomBtn()
        {
            showqrcodeBtn.Visibility = Visibility.Collapsed;
        }
        public void HideQRCodePanel()
        {
            QRCodePanel.Visibility = Visibility.Collapsed;
        }
        private void QRCodePanelScale_Click(object sender, RoutedEventArgs e)
        {
            RainClassroom.Globals.ThisAddIn.ShowQRCode(99);
        }
        /// <summary>
        /// Reactivates the slide show window only when SWndActive is set; handlers such as
        /// ScreenSBtn_Click and RandomCallBtn_Click clear it.
        /// </summary>
        private void QRCodePanelClose_Click(object sender, RoutedEventArgs e)
        {
            QRCodePanel.Visibility = Visibility.Collapsed;
            if (SWndActive)
            {
                ActiveSlideShowWnd();
            }
        }

        /// <summary>
        /// Classifies a point against the panel's canvas rectangle, built from Canvas Left/Top and
        /// the declared Width/Height. Points outside return None. A 10-pixel band along each edge
        /// gives an edge type, and the corners are checked first. Example: a point 5 from the left
        /// and 3 from the top returns UL; 5 from the left at mid-height returns L.
        /// </summary>
        private HitType GetHitType(Grid rect, Point point)
        {
            double left = Canvas.GetLeft(rect);
            double top = Canvas.GetTop(rect);
            double right = left + rect.Width;
            double bottom = top + rect.Height;
            if (point.X < left) return HitType.None;
            if (point.X > right) return HitType.None;
            if (point.Y < top) return HitType.None;
            if (point.Y > bottom) return HitType.None;

            if (point.X - left < 10)
            {
                if (point.Y - top < 10) return HitType.UL;
                if (bottom - point.Y < 10) return HitType.LL;
                return HitType.L;
            }
            if (right - point.X < 10)
            {
                if (point.Y - top < 10) return HitType.UR;
                if (bottom - point.Y < 10) return HitType.LR;
                return HitType.R;
            }
            if (point.Y - top < 10) return HitType.T;
            if (bottom - point.Y < 10) return HitType.B;
            return HitType.Body;
        }

        /// <summary>
        /// Only None, Body and the four corners have cases. L, R, T and B keep the default Arrow
        /// cursor. The cursor is assigned only when it changes.
        /// </summary>
        private void SetMouseCursor()
        {
            Cursor desired_cursor = System.Windows.Input.Cursors.Arrow;
            switch (MouseHitType)
            {
                case HitType.None:
                    desired_cursor = System.Windows.Input.Cursors.Arrow;
                    break;
                case HitType.Body:
                    desired_cursor = System.Windows.Input.Cursors.Hand;
                    break;
                case HitType.UL:
                case HitType.LR:
                    desired_cursor = System.Windows.Input.Cursors.SizeNWSE;
                    break;
                case HitType.UR:
                case HitType.LL:
                    desired_cursor = System.Windows.Input.Cursors.SizeNESW;
                    break;
            }
            if (this.Cursor != desired_cursor)
            {
                this.Cursor = desired_cursor;
            }
        }
        /// <summary>
        /// Any press on the canvas closes the magic box first. A press outside the QR panel stops
        /// after the cursor update.
        /// </summary>
        private void Canvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MCBVM.BoxOpen) MCBVM.BoxOpen = false;
            MouseHitType = GetHitType(QRCodePanel, Mouse.GetPosition(mCanvas));
            SetMouseCursor();
            if (MouseHitType == HitType.None) return;         
            // A non-null brush with alpha 1 is practically invisible but makes the whole canvas
            // hit-testable for the drag that DragInProgress marks.
            mCanvas.Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));
            LastPoint = Mouse.GetPosition(mCanvas);
            DragInProgress = true;
        }

        #endregion
    }
}
