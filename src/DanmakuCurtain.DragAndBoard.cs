/*
 * Drives pointer interaction on the overlay canvas and a shared whiteboard. Mouse moves and
 * releases drag or resize the QR code panel with a locked aspect ratio, drag the floating app
 * button and snap it to the nearest side edge, and switch the canvas background between fully
 * transparent and almost transparent white. The whiteboard part builds the pen tools and cursors,
 * creates ink pages that the server registers as boards, and timestamps each finished stroke
 * before posting it over HTTP and the messager. It also clears pages and renders remote point data
 * scaled into canvas coordinates. InitWhiteBoardTool must run before NewWhitePage, because it
 * fills cursorDict, dattribute and inkPages, and a page must exist before strokes are sent or
 * drawn, since those paths all go through curPage.
 */
using Newtonsoft.Json;
using Rain.Data;
using Rain.Drawing;
using RainClassroom;
using RainClassroom.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        #region 二维码拖动相关
        #endregion
        /// <summary>
        /// With no drag under way, this only refreshes the hit region and cursor. During a drag it
        /// turns the pointer movement since LastPoint into a move of the QR panel (Body) or a
        /// corner resize (UL, UR, LR, LL).
        /// </summary>
        void Canvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (DragInProgress == false)
            {
                //大概检测一下是否已对QRPanel进行操作，用于决定switch内容,若未执行操作则会进入Body
                MouseHitType = GetHitType(QRCodePanel, Mouse.GetPosition(mCanvas));

                // Set the appropriate cursor.
                SetMouseCursor();
            }
            else
            {
                // Moves that arrive without the left button held are ignored, so releasing the
                // button outside the canvas leaves the panel where it was.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point point = Mouse.GetPosition(mCanvas);

                    double offsetX;
                    double offsetY;
                    double x, y, w, h;
                    double dx, dy;

                    // The offset is measured from LastPoint, which changes only when a move is
                    // accepted below, so rejected moves add up until a later one fits the limits.
                    offsetX = point.X - LastPoint.X;
                    offsetY = point.Y - LastPoint.Y;
                    x = Canvas.GetLeft(QRCodePanel);
                    y = Canvas.GetTop(QRCodePanel);
                    w = QRCodePanel.Width;
                    h = QRCodePanel.Height;
                    // 取绝对值
                    double absX = System.Math.Abs(offsetX);
                    double absY = System.Math.Abs(offsetY);
                    //锁定比例的关键，相似三角形
                    dx = offsetX;
                    dy = offsetY;
                    // Both deltas end up with the magnitude of the smaller axis but keep their own
                    // signs. Example: offset (6, -3) gives absX 6 and absY 3, so dx = (6/6)*3 = 3
                    // and dy = -3, and width and height change by the same amount.
                    if (absX < absY)
                    {
                        dy = (absY / offsetY) * absX;   //基于已知直角三角形直角边求另一直角边
                    }
                    else
                    {
                        dx = (absX / offsetX) * absY;  //基于已知直角三角形直角边求另一直角边
                    }
                    switch (MouseHitType)
                    {
                        // A plain move uses the raw offsets, not the locked ones, because the size
                        // does not change.
                        case HitType.Body:  // See whether we hit inside the shape.
                            x += offsetX;
                            y += offsetY;
                            break;
                        // For the upper-left corner, the origin follows the pointer and the size
                        // shrinks by the same amount, which keeps the lower-right corner fixed.
                        case HitType.UL:
                            x += dx;
                            y += dy;
                            w -= dx;
                            h -= dy;
                            break;
                        // For the upper-right corner only the top edge moves, so the left edge and
                        // the bottom stay in place.
                        case HitType.UR:
                            y += dy;
                            w += dx;
                            h -= dy;
                            break;
                        // For the lower-right corner the origin stays fixed and only the size
                        // grows or shrinks.
                        case HitType.LR:
                            w += dx;
                            h += dy;
                            break;
                        // For the lower-left corner the left edge moves while the top stays fixed.
                        case HitType.LL:
                            x += dx;
                            w -= dx;
                            h += dy;
                            break;
                    }
                    //这里限制了QR码随缩放的最大最下尺寸
                    if (w >= qrMinWidth && h >= qrMinHeight && h <= CVM.HeightScale)
                    {
                        // Position, size and LastPoint are committed together, so a rejected move
                        // changes nothing. A Body move passes the check as long as the current
                        // size is within the limits.
                        Canvas.SetLeft(QRCodePanel, x);
                        Canvas.SetTop(QRCodePanel, y);
                        QRCodePanel.Width = w;
                        QRCodePanel.Height = h;
                        LastPoint = point;
                    }
                }
            }
        }
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends any QR panel drag, and the next move goes back to hit testing. The canvas
            // background is reset to fully transparent.
            DragInProgress = false;
            mCanvas.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
        }
        #region MagicBoxHandlers
        void MagicBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is allowed only while the box is closed. The mouse is captured on the
            // sender so that moves outside it keep reaching this element.
            if (!MCBVM.BoxOpen)
            {
                source = (UIElement)sender;
                Mouse.Capture(source);
                captured = true;
                AppBVM.MouseCapture = true;
                // The element's canvas position and the pointer's canvas position are stored
                // separately, so each move can add the pointer delta to the element position.
                x_shape = Canvas.GetLeft(source);
                x_canvas = e.GetPosition(mCanvas).X;
                y_shape = Canvas.GetTop(source);
                y_canvas = e.GetPosition(mCanvas).Y;
                //记录用于下阶段判断的mouse位置
                mouseDPos.X = x_shape;
                mouseDPos.Y = y_shape;
            }
        }
        void MagicBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (captured)
            {
                double x1 = e.GetPosition(mCanvas).X;
                double y1 = e.GetPosition(mCanvas).Y;
                // x_shape keeps adding deltas even when the result is out of range, and only
                // in-range values are applied. Example: with WidthScale 1000, x_shape 930 plus a
                // move of 20 gives 950, which is above 940, so the element stays at 930.
                x_shape = x_shape + (x1 - x_canvas);
                if (x_shape >= 0 && x_shape <= CVM.WidthScale - 60)
                {
                    Canvas.SetLeft(source, x_shape);
                }
                // The pointer reference moves forward on every event, whether or not the element
                // moved, so each event adds only its own delta.
                x_canvas = x1;
                y_shape = y_shape + (y1 - y_canvas);
                // The 60 margin keeps the element's left and top inside the canvas, with 60 units
                // to spare before the right and bottom edges.
                if (y_shape >= 0 && y_shape <= CVM.HeightScale - 60)
                {
                    Canvas.SetTop(source, y_shape);
                }
                y_canvas = y1;
            }
        }
        void MagicBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //release掉鼠标，结束magicbox的位置拖动
            Mouse.Capture(null);
            captured = false;
            AppBVM.MouseCapture = false;
            // After a drag, appBtn snaps to whichever side edge it is nearer to, with an 8-unit
            // gap. Example: with WidthScale 1920, a left of 1000 is not below 960, so the new left
            // is 1920 - appBtn.Width - 8.
            if (Canvas.GetLeft(appBtn) < CVM.WidthScale / 2)
            {
                Canvas.SetLeft(appBtn, 8);
            }
            else
            {
                Canvas.SetLeft(appBtn, CVM.WidthScale - appBtn.Width - 8);
            }
            // Focus goes back to the slide show window only while the box stays closed.
            if (!MCBVM.BoxOpen)
                ActiveSlideShowWnd();
        }
        void AppBox_Click(object sender, RoutedEventArgs e)
        {
            // The box opens only if the button moved less than 2 units on both axes since the
            // press, so a drag that ends on the button does not count as a click.
            if (Math.Abs(Canvas.GetLeft(sender as Button) - mouseDPos.X) < 2 && Math.Abs(Canvas.GetTop(sender as Button) - mouseDPos.Y) < 2)
            {
                MCBVM.BoxOpen = true;
            }
        }
        #endregion
        private void AppVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event value is a boxed bool that gives the new visibility of the element this
            // handler is attached to.
            if ((bool)e.NewValue)
            {
                // When it becomes visible, the canvas returns to a fully transparent background,
                // and focus goes back to the slide show window if SWndActive is set.
                mCanvas.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                if (SWndActive)
                {
                    ActiveSlideShowWnd();
                }
            }
            else
            {
                // When it becomes hidden, the canvas gets a white background with alpha 1, which
                // is almost invisible. boxPanel is then placed at appBtn's position, clamped so a
                // 192 by 150 area fits.
                mCanvas.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 255, 255, 255));
                double appLeft = Canvas.GetLeft(appBtn);
                double appTop = Canvas.GetTop(appBtn);
                // Example: with WidthScale 1920 and appLeft 1800, 1800 + 192 is over 1920, so
                // appLeft becomes 1920 - 192 - 3 = 1725. A non-positive left becomes 3.
                if (appLeft + 192 > CVM.WidthScale)
                    appLeft = CVM.WidthScale - 192 - 3;
                else if (appLeft <= 0)
                    appLeft = 3;
                // The bottom clamp puts the panel flush with the edge with no 3-unit gap, while a
                // non-positive top becomes 3.
                if (appTop + 150 > CVM.HeightScale)
                    appTop = CVM.HeightScale - 150;
                else if (appTop <= 0)
                    appTop = 3;
                Canvas.SetLeft(boxPanel, appLeft);
                Canvas.SetTop(boxPanel, appTop);
            }
        }

        /// <summary>
        /// Reads UI state through a synchronous Dispatcher.Invoke, so callers on other threads get
        /// a current value. The result is true only if the board grid is Visible and the switch is
        /// checked; a null IsChecked counts as false.
        /// </summary>
        internal bool WhiteBoardVisible
        {
            get
            {
                bool ret = false;
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        ret = ((boardGrid.Visibility == System.Windows.Visibility.Visible) && boardSwitchBtn.IsChecked == true);
                    }));
                return ret;
            }
        }

        #region 板书处理
        /// <summary>
        /// Fills the pen and eraser width lists and the colour palette, and sets the default pen.
        /// It also creates the page list and loads one cursor for each width and colour pair.
        /// </summary>
        private void InitWhiteBoardTool()
        {
            //笔迹粗细内容添加
            List<double> wlist = new List<double>() { 10, 14, 20 };
            //笔颜色内容添加
            List<Brush> clist = new List<Brush>()
            {
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 208, 2, 27)),
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 254, 163, 0)),
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 248, 231, 28)),
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 126, 211, 33)),
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 80, 150, 245)),
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 144, 19, 254)),
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0)),
            };
            // Both width lists share the values 10, 14 and 20, and each starts on 10, which
            // matches the dattribute width set below.
            circles.ItemsSource = wlist;
            circles.SelectedIndex = 0;
            ecircles.ItemsSource = wlist;
            ecircles.SelectedIndex = 0;
            rects.ItemsSource = clist;
            // The default colour is the last palette entry, black, which is the same colour
            // dattribute gets below, so the palette and the pen agree at start.
            rects.SelectedIndex = rects.Items.Count - 1;

            dattribute.Color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            dattribute.Width = 10;
            dattribute.Height = 10;

            inkPages = new List<InkCanvas>();

            //光标字典，用鼠标光标反映笔的大小和颜色
            cursorDict = new Dictionary<string, System.Windows.Input.Cursor>();
            // Cursor keys have the form width + "_" + palette index: widths 10, 14 and 20 and
            // indexes 0 to 6 follow the lists above. Other code builds the key from
            // (int)dattribute.Width and rects.SelectedIndex, so any width or colour outside these
            // lists makes the dictionary lookup throw KeyNotFoundException.
            cursorDict.Add("10", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_0", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10_0.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_1", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10_1.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_2", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10_2.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_3", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10_3.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_4", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10_4.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_5", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10_5.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_6", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/10_6.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14_0", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14_0.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14_1", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14_1.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14_2", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14_2.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14_3", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14_3.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14_4", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14_4.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14_5", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14_5.cur", UriKind.Relative)).Stream));
            cursorDict.Add("14_6", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/14_6.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20_0", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20_0.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20_1", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20_1.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20_2", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20_2.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20_3", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20_3.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20_4", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20_4.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20_5", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20_5.cur", UriKind.Relative)).Stream));
            cursorDict.Add("20_6", new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("Resource/Cursor/20_6.cur", UriKind.Relative)).Stream));
        }
        /// <summary>
        /// Creates a new ink page, stacks it on the board, makes it the current page and hooks the
        /// stroke timing handlers. It then asks the server to create a board track and broadcasts
        /// the new board if it gets a positive ID.
        /// </summary>
        private void NewWhitePage()
        {
            InkCanvas inkCanvas = new InkCanvas();
            inkCanvas.UseCustomCursor = true;
            // The cursor shows the current pen width and colour, using the same key format as
            // InitWhiteBoardTool.
            inkCanvas.Cursor = cursorDict[((int)dattribute.Width).ToString() + "_" + rects.SelectedIndex.ToString()];
            // Every page gets the same dattribute object as its default drawing attributes.
            inkCanvas.DefaultDrawingAttributes = dattribute;
            boardContainer.Children.Add(inkCanvas);
            inkPages.Add(inkCanvas);

            // Later pages are added after earlier ones in boardContainer, so the newest page sits
            // on top and receives input.
            curPage = inkCanvas;//默认开启画笔，默认置于顶层。

            curPage.MouseLeftButtonUp += CanvasStrokes_MouseLeftButtonUp;
            curPage.MouseLeftButtonDown += CanvasStrokes_MouseLeftButtonDown;

            curPage.PreviewMouseLeftButtonDown += CanvasStrokes_PreviewMouseLeftButtonDown;

            // The new page is always the last one, so the label shows count/count, for example
            // "3/3" for the third page.
            pageNLabel.Content = string.Format("{0}/{1}", inkPages.Count, inkPages.Count);
            //通知教师创建白板
            Globals.ThisAddIn.NTWinActivate(true);
            RainUser user = Globals.ThisAddIn.ActiveUser;
            // The board is registered with the lesson and the canvas size in canvas units. Strokes
            // sent later use that same coordinate space.
            var postRet = Utils.PostJSON("/api/lesson/file_sharing/create_share_board_track", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                width = CVM.WidthScale,
                height = CVM.HeightScale,
            });
            // The reply is parsed in two steps: first the RainDataRet envelope, then its Data
            // re-serialized into BoardInfo.
            if (postRet.OK)
            {
                var jsonRet = new RainDataRet();
                JsonConvert.PopulateObject(postRet.Response, jsonRet);
                BoardInfo info = new BoardInfo();
                JsonConvert.PopulateObject(jsonRet.Data.ToString(), info);
                if (info.BoardID > 0)
                {
                    // The board ID is stored in the page's Tag. If the request fails or the ID is
                    // not positive, Tag stays null, and Convert.ToInt32(null) returns 0, so
                    // strokes from that page are sent with board 0.
                    curPage.Tag = info.BoardID;
                    Globals.ThisAddIn.RainMessager.Send(new
                    {
                        type = "newboard",
                        lesson = Globals.ThisAddIn.ActiveLesson.ID,
                        page_count = 1,
                        width = CVM.WidthScale,
                        height = CVM.HeightScale,
                        id = info.BoardID,
                    });
                }
            }
        }
        /// <summary>
        /// Marks the stroke start as milliseconds since 1970-01-01 measured with local
        /// DateTime.Now. Resetting endDT to startDT makes the duration 0 until the button is
        /// released.
        /// </summary>
        void CanvasStrokes_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DateTime dt = new DateTime(1970, 1, 1);
            TimeSpan ts = (DateTime.Now) - (dt);
            startDT = (long)ts.TotalMilliseconds;
            endDT = startDT;
        }

        /// <summary>
        /// Records the same start time as the preview handler, so the start is set whichever of the
        /// two fires.
        /// </summary>
        void CanvasStrokes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DateTime dt = new DateTime(1970, 1, 1);
            TimeSpan ts = (DateTime.Now) - (dt);
            startDT = (long)ts.TotalMilliseconds;
            endDT = startDT;
        }

        /// <summary>
        /// Sets the stroke end time and sends the last stroke on the current page. This relies on
        /// the stroke just finished being the last one in curPage.Strokes.
        /// </summary>
        void CanvasStrokes_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DateTime dt = new DateTime(1970, 1, 1);
            TimeSpan ts = (DateTime.Now) - (dt);
            endDT = (long)ts.TotalMilliseconds;
            int id = Convert.ToInt32(curPage.Tag);

            // With no strokes, or a stroke with no points, nothing is sent.
            Stroke lastStroke = curPage.Strokes.LastOrDefault();
            if (lastStroke != null && lastStroke.StylusPoints.Count > 0)
            {
                Color lastStrokeColor = lastStroke.DrawingAttributes.Color;
                string action = "write";
                // A white stroke is reported as "erase". Every other colour is reported as
                // "write", which matches how the DrawStrokes methods render erasing in white.
                if (lastStroke.DrawingAttributes.Color == Colors.White)
                {
                    action = "erase";
                }
                List<StrokePoint> allpoints = new List<StrokePoint>();
                for (int i = 0; i < lastStroke.StylusPoints.Count; i++)
                {
                    // Each point gets DateTime.UtcNow.Ticks at send time, not at capture time, so
                    // the points of one stroke carry nearly the same timestamp. Width and height
                    // come from the stroke's drawing attributes.
                    StrokePoint point = new StrokePoint(lastStroke.StylusPoints[i].X,
                                                            lastStroke.StylusPoints[i].Y,
                                                            lastStroke.DrawingAttributes.Width,
                                                            lastStroke.DrawingAttributes.Height,
                                                            lastStroke.StylusPoints[i].PressureFactor,
                                                            DateTime.UtcNow.Ticks);
                    allpoints.Add(point);
                }
                SendStroke(action,
                    id,
                    allpoints,
                    lastStrokeColor);
            }
        }
        /// <summary>
        /// Clears only the ink strokes of the current page, so Polylines added by DrawPolygon stay.
        /// The clear is announced with a local-time epoch timestamp in DT.
        /// </summary>
        public void ClearBoard(bool showToast)
        {
            curPage.Strokes.Clear();
            if (showToast)
            {
                ShowToast(RainData.Properties.Resources.clearboard, 3);
            }
            int id = Convert.ToInt32(curPage.Tag);
            DateTime dt = new DateTime(1970, 1, 1);
            TimeSpan ts = (DateTime.Now) - (dt);
            DT = (long)ts.TotalMilliseconds;
            var boardclear = new
            {
                type = "boardclear",
                lesson = Globals.ThisAddIn.ActiveLesson.ID,
                board = id,
                dt = DT,
            };
            // The clear goes out only over the messager; unlike strokes, it is not posted to the
            // board track endpoint.
            Globals.ThisAddIn.RainMessager.Send(boardclear);
        }
        /// <summary>
        /// Sends a stroke for a given board and colour, using the timing recorded by the mouse
        /// handlers. The same payload is posted to the board track endpoint and then pushed over
        /// the messager.
        /// </summary>
        public void SendStroke(string s_type, int id, List<StrokePoint> sp, Color c)
        {
            // Alpha is dropped and each channel is two uppercase hex digits. Example: Color (255,
            // 208, 2, 27) gives "#D0021B".
            string colorHex = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            RainUser user = Globals.ThisAddIn.ActiveUser;

            var data = new
            {
                type = "touchdata",
                lesson = Globals.ThisAddIn.ActiveLesson.ID,
                action = s_type,
                board = id,
                points = sp,
                color = colorHex,
                dstamp = startDT,
                duration = (endDT - startDT),
            };
            // The PostJSON result is not checked, so the messager send below happens whether or
            // not the post worked.
            Utils.PostJSON("/api/lesson/file_sharing/update_share_board_track", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                id = id,
                data = data,
            });
            Globals.ThisAddIn.RainMessager.Send(data);
        }
        /// <summary>
        /// Takes the board from the current page's Tag and the colour from the current pen, with
        /// the timestamp and duration passed in by the caller instead of taken from startDT and
        /// endDT.
        /// </summary>
        public void SendStroke(string s_type, List<StrokePoint> sp, long dt, long duration)
        {
            int id = Convert.ToInt32(curPage.Tag);
            Color c = dattribute.Color;
            string colorHex = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            RainUser user = Globals.ThisAddIn.ActiveUser;
            var data = new
            {
                type = "touchdata",
                lesson = Globals.ThisAddIn.ActiveLesson.ID,
                action = s_type,
                board = id,
                points = sp,
                color = colorHex,
                dstamp = dt,
                duration = duration,
            };
            Utils.PostJSON("/api/lesson/file_sharing/update_share_board_track", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                id = id,
                data = data,
            });
            Globals.ThisAddIn.RainMessager.Send(data);
        }
        /// <summary>
        /// Draws remote frames, one stroke per frame, fitting the device size into the canvas. The
        /// smaller of the two axis ratios is used as the scale, and the result is centred.
        /// </summary>
        public void DrawStrokes(RainClassroom.Pot.PotServer.TDP tdp)
        {
            double scale = 1.0;
            double left_x = 0.0;
            double top_y = 0.0;
            //小比例尺对上，目前决定以宽度等比缩放，高度裁剪
            if ((tdp.dev_width / tdp.dev_height) > (CVM.WidthScale / CVM.HeightScale))
            {
                scale = CVM.WidthScale / tdp.dev_width;
            }
            //大比例尺对上，目前决定以高度等比缩放，宽度裁剪
            else
            {
                scale = CVM.HeightScale / tdp.dev_height;
            }
            left_x = (CVM.WidthScale - tdp.dev_width * scale) / 2;
            top_y = (CVM.HeightScale - tdp.dev_height * scale) / 2;
            for (int k = 0; k < tdp.frames.Length; k++)
            {
                StylusPointCollection stylusPoints = new StylusPointCollection();
                DrawingAttributes dattr = new DrawingAttributes();
                // Width 1 is used when a frame's first point has no positive width. Otherwise that
                // width is scaled by the same factor as the coordinates.
                dattr.Width = 1;
                dattr.Height = 1;
                dattr.Color = this.dattribute.Color;

                if (tdp.frames[k].Length > 0)
                {
                    if (tdp.frames[k][0].pt.w > 0)
                    {
                        dattr.Width = tdp.frames[k][0].pt.w * scale;
                        dattr.Height = tdp.frames[k][0].pt.h * scale;
                    }
                }
                for (int i = 0; i < tdp.frames[k].Length; i++)
                {
                    stylusPoints.Add(new StylusPoint(tdp.frames[k][i].pt.x * scale + left_x, tdp.frames[k][i].pt.y * scale + top_y));
                    // Colour is decided per point but stored in a single per-stroke attribute, so
                    // the last point whose t is 0 or 1 sets the colour of the whole stroke. Other
                    // t values leave it unchanged.
                    if (tdp.frames[k][i].t == 0)       //书写
                    {
                        dattr.Color = this.dattribute.Color;
                    }
                    else if (tdp.frames[k][i].t == 1)  //擦除
                    {
                        dattr.Color = Colors.White;
                    }
                }
                // Empty frames make no stroke, because a Stroke cannot be built from an empty
                // point collection.
                if (stylusPoints.Count > 0)
                {
                    Stroke stroke = new Stroke(stylusPoints, dattr);
                    curPage.Strokes.Add(stroke);
                }
            }
        }

        /// <summary>
        /// Draws one remote stroke from a list of points, with the same fit-and-centre scaling.
        /// Curve fitting is turned on for this stroke.
        /// </summary>
        public void DrawStrokes(RainClassroom.Pot.PotServer.DrawData data)
        {
            double scale = 1.0;
            double left_x = 0.0;
            double top_y = 0.0;
            //小比例尺对上，目前决定以宽度等比缩放，高度裁剪
            if ((data.dev_width / data.dev_height) > (CVM.WidthScale / CVM.HeightScale))
            {
                scale = CVM.WidthScale / data.dev_width;
            }
            //大比例尺对上，目前决定以高度等比缩放，宽度裁剪
            else
            {
                scale = CVM.HeightScale / data.dev_height;
            }
            left_x = (CVM.WidthScale - data.dev_width * scale) / 2;
            top_y = (CVM.HeightScale - data.dev_height * scale) / 2;
            StylusPointCollection stylusPoints = new StylusPointCollection();
            DrawingAttributes dattr = new DrawingAttributes();
            dattr.Width = 1;
            dattr.Height = 1;
            dattr.FitToCurve = true;
            dattr.Color = this.dattribute.Color;

            if (data.data_points.Count > 0)
            {
                // The width comes from the first point, and only when that point is present and
                // has a positive width.
                if (data.data_points[0] != null && data.data_points[0].pt.w > 0)
                {
                    dattr.Width = data.data_points[0].pt.w * scale;
                    dattr.Height = data.data_points[0].pt.h * scale;
                }
            }
            for (int i = 0; i < data.data_points.Count; i++)
            {
                // Null entries in data_points are skipped.
                if (data.data_points[i] != null)
                {
                    stylusPoints.Add(new StylusPoint(data.data_points[i].pt.x * scale + left_x, data.data_points[i].pt.y * scale + top_y));
                    if (data.data_points[i].t == 0)       //书写
                    {
                        dattr.Color = this.dattribute.Color;
                    }
                    else if (data.data_points[i].t == 1)  //擦除
                    {
                        dattr.Color = Colors.White;
                    }
                }
            }
            if (stylusPoints.Count > 0)
            {
                Stroke stroke = new Stroke(stylusPoints, dattr);
                curPage.Strokes.Add(stroke);
            }
        }
        /// <summary>
        /// Adds a filled Polyline in one colour as a child element of the current page, with no
        /// coordinate scaling. Because it is not an ink stroke, Strokes.Clear does not remove it.
        /// </summary>
        public void DrawPolygon(System.Windows.Point[] points, Color c)
        {
            {
                Polyline polygon = new System.Windows.Shapes.Polyline();
                polygon.Points = new PointCollection();
                for (int i = 0; i < points.Length; i++)
                    polygon.Points.Add(points[i]);
                polygon.StrokeThickness = 2;
                polygon.Stroke = new SolidColorBrush(c);
                polygon.Fill = new SolidColorBrush(c);
                curPage.Children.Add(polygon);
            }
        }
        /// <summary>
        /// Works like the single-stroke overload except that the width comes from the last point.
        /// Any exception, for example from a null last point, is logged and the stroke is dropped.
        /// </summary>
        public void DrawStrokes(RainClassroom.Pot.PotServer.DrawData data, bool two)
        {
            try
            {
                double scale = 1.0;
                double left_x = 0.0;
                double top_y = 0.0;
                //小比例尺对上，目前决定以宽度等比缩放，高度裁剪
                if ((data.dev_width / data.dev_height) > (CVM.WidthScale / CVM.HeightScale))
                {
                    scale = CVM.WidthScale / data.dev_width;
                }
                //大比例尺对上，目前决定以高度等比缩放，宽度裁剪
                else
                {
                    scale = CVM.HeightScale / data.dev_height;
                }
                left_x = (CVM.WidthScale - data.dev_width * scale) / 2;
                top_y = (CVM.HeightScale - data.dev_height * scale) / 2;
                StylusPointCollection stylusPoints = new StylusPointCollection();
                DrawingAttributes dattr = new DrawingAttributes();
                dattr.Width = 1;
                dattr.Height = 1;
                dattr.FitToCurve = true;
                dattr.Color = this.dattribute.Color;

                if (data.data_points.Count > 0)
                {
                    if (data.data_points[data.data_points.Count - 1].pt.w > 0)
                    {
                        dattr.Width = data.data_points[data.data_points.Count - 1].pt.w * scale;
                        dattr.Height = data.data_points[data.data_points.Count - 1].pt.h * scale;
                    }
                }
                for (int i = 0; i < data.data_points.Count; i++)
                {
                    if (data.data_points[i] != null)
                    {
                        stylusPoints.Add(new StylusPoint(data.data_points[i].pt.x * scale + left_x, data.data_points[i].pt.y * scale + top_y));
                        if (data.data_points[i].t == 0)       //书写
                        {
                            dattr.Color = this.dattribute.Color;
                        }
                        else if (data.data_points[i].t == 1)  //擦除
                        {
                            dattr.Color = Colors.White;
                        }
                    }
                }
                if (stylusPoints.Count > 0)
                {
                    Stroke stroke = new Stroke(stylusPoints, dattr);
                    curPage.Strokes.Add(stroke);
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.log("DrawStrokes: " + e.Message);
            }
        }
        /// <summary>
        /// Draws a stroke from a StrokeS record using a caller-supplied device size. The colour
        /// comes from the record's action, "write" or "erase", rather than from each point, and the
        /// width comes from the last element.
        /// </summary>
        public void DrawStrokes(StrokeS data, double dev_width, double dev_height)
        {
            try
            {
                double scale = 1.0;
                double left_x = 0.0;
                double top_y = 0.0;
                //小比例尺对上，目前决定以宽度等比缩放，高度裁剪
                if ((dev_width / dev_height) > (CVM.WidthScale / CVM.HeightScale))
                {
                    scale = CVM.WidthScale / dev_width;
                }
                //大比例尺对上，目前决定以高度等比缩放，宽度裁剪
                else
                {
                    scale = CVM.HeightScale / dev_height;
                }
                left_x = (CVM.WidthScale - dev_width * scale) / 2;
                top_y = (CVM.HeightScale - dev_height * scale) / 2;
                StylusPointCollection stylusPoints = new StylusPointCollection();
                DrawingAttributes dattr = new DrawingAttributes();
                dattr.Width = 1;
                dattr.Height = 1;
                dattr.FitToCurve = true;
                dattr.Color = this.dattribute.Color;

                if (data.collection.Count > 0)
                {
                    // Only elements present in the collection become points, but the width check
                    // reads the last element directly, so a null there throws and is caught by the
                    // handler below.
                    if (data.collection[data.collection.Count - 1].w > 0)
                    {
                        dattr.Width = data.collection[data.collection.Count - 1].w * scale;
                        dattr.Height = data.collection[data.collection.Count - 1].h * scale;
                    }
                }
                for (int i = 0; i < data.collection.Count; i++)
                {
                    if (data.collection[i] != null)
                    {
                        stylusPoints.Add(new StylusPoint(data.collection[i].x * scale + left_x, data.collection[i].y * scale + top_y));
                        if (data.action == "write")       //书写
                        {
                            dattr.Color = this.dattribute.Color;
                        }
                        else if (data.action == "erase")  //擦除
                        {
                            dattr.Color = Colors.White;
                        }
                    }
                }
                if (stylusPoints.Count > 0)
                {
                    Stroke stroke = new Stroke(stylusPoints, dattr);
                    curPage.Strokes.Add(stroke);
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.log("DrawStrokes: " + e.Message);
            }
        }
        /// <summary>
        /// Opens the pen popup and sets the pen icon. It then copies the selected palette colour
        /// and width into dattribute, which all pages use as their default attributes.
        /// </summary>
        void Pen_Click(object sender, RoutedEventArgs e)
        {
            penPopup.IsOpen = true;
            penBtn.Background = new ImageBrush(Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.pen_m));
            SolidColorBrush curcolor = rects.SelectedItem as SolidColorBrush;
            if (curcolor != null)
            {
                dattribute.Color = curcolor.Color;
            }
            double curWidth = (double)circles.SelectedItem;
            if (curWidth > 0)
            {
                dattribute.Width = curWidth;
                dattribute.Height = curWidth;
                // The cursor is refreshed only for the current page, so other pages keep the
                // cursor they had when they were last the current page.
                curPage.Cursor = cursorDict[((int)dattribute.Width).ToString() + "_" + rects.SelectedIndex.ToString()];
            }
        }
        /// <summary>
        /// Calls with both arguments null are treated as programmatic calls and show a toast that a
        /// new board was created. Clicks from the UI create the page without a toast.
        /// </summary>
        internal void NewWhitePage_Click(object sender, RoutedEventArgs e)
        {
            NewWhitePage();
            if (sender == null && e == null)
            {
                ShowToast(RainData.Properties.Resources.boardnew, 3);
            }
        }
        internal void SendInkPage_Click(object sender, RoutedEventArgs e)
        {
            // Hands the current page to SaveAndSendPage with true.
            SaveAndSendPage(curPage, true);
        }
        internal void CloseBoardGrid_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing the grid makes WhiteBoardVisible return false. The board status is
            // switched off, and focus goes back to the slide show window.
            boardGrid.Visibility = System.Windows.Visibility.Collapsed;
            SwitchBoardStatus(false);
            ActiveSlideShowWnd();
        }
        /// <summary>
        /// Applies the newly selected width to the shared pen attributes right away. The cursor is
        /// updated only once a page exists and a colour is selected, because its key needs both.
        /// </summary>
        void PenWidth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            double curWidth = (double)circles.SelectedItem;
            dattribute.Width = curWidth;
            dattribute.Height = curWidth;
            if (curPage != null && rects.SelectedIndex >= 0)
                curPage.Cursor = cursorDict[((int)dattribute.Width).ToString() + "_" + rects.SelectedIndex.ToString()];
        }
        #endregion
    }
}
