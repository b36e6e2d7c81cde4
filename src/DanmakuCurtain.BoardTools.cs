/*
 * Handles the drawing-board toolbar: moving between ink pages, choosing pen colour and eraser
 * width, swapping button images, and exporting a page as a JPEG that is uploaded and shared to the
 * lesson. Page navigation assumes that index i of inkPages matches child i of boardContainer, with
 * pages stacked so that every page up to the current one is visible. Both navigation handlers
 * restart inkSyncTimer. Pen and eraser handlers write into the shared dattribute and take a cursor
 * from cursorDict by string key. SaveAndSendPage renders the page to a temporary file on the
 * calling thread, then uploads it and calls SendInkBoard on a new worker thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// 上一页按钮的单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void InkPagePrevious_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf gives -1 when curPage is null or not in the list; neither branch below acts
            // on -1.
            int pageIndex = inkPages.IndexOf(curPage);
            if (pageIndex > 0)
            {
                // 将大于等于当前画板页的页面设为Hidden
                for (int i = inkPages.Count - 1; i > pageIndex - 1; i--)
                {
                    // Hides every stacked page from the top down to the current one, which
                    // uncovers the page beneath. With 4 pages and the current index 2, children 3
                    // and 2 are hidden, index 1 becomes current, and the label reads "2/4".
                    boardContainer.Children[i].Visibility = Visibility.Hidden;
                }

                // 获取当前画板页并设为可见
                curPage = inkPages[pageIndex - 1];
                curPage.Visibility = Visibility.Visible;
                // The old zero-based index equals the new page's one-based number, so no +1 is
                // needed.
                pageNLabel.Content = $"{pageIndex}/{inkPages.Count}";

                // 设置定时自动同步
                inkSyncTimer.Stop();
                // Stopping before starting restarts the countdown, so sync fires one full interval
                // after the last page change.
                inkSyncTimer.Start();
            }
            else
            {
                // Only the first page shows the "first page" toast; an index of -1 falls through
                // silently.
                if (pageIndex == 0) ShowToast(RainData.Properties.Resources.boardindexf, 3);
            }
        }

        /// <summary>
        /// 下一页按钮的单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void InkPageNext_Click(object sender, RoutedEventArgs e)
        {
            int pageIndex = inkPages.IndexOf(curPage);
            // An index of -1 also passes this test when there are pages, so page 0 is shown and
            // becomes current with the label "1/N".
            if (pageIndex < inkPages.Count - 1)
            {
                // 将当前画板页的下一页设为可见
                boardContainer.Children[pageIndex + 1].Visibility = Visibility.Visible;

                // 更改当前页码
                curPage = inkPages[pageIndex + 1];
                // +2 turns the old zero-based index into the new page's one-based number: index 1
                // moves to index 2, which is shown as "3/N".
                pageNLabel.Content = $"{pageIndex + 2}/{inkPages.Count}";

                // 设置定时自动同步
                inkSyncTimer.Stop();
                inkSyncTimer.Start();
            }
            else
            {
                // Also true when the list is empty, because -1 equals Count - 1, so the "last
                // page" toast appears then too.
                if (pageIndex == inkPages.Count - 1) ShowToast(RainData.Properties.Resources.boardindexl, 3);
            }
        }

        /// <summary>
        /// 画笔弹出窗体关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PenPopup_Closed(object sender, EventArgs e)
        {
            penBtn.Background = new ImageBrush(Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.pen));
        }

        /// <summary>
        /// 画笔颜色选取改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PenColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 更改画笔颜色
            SolidColorBrush newPenColor = rects.SelectedItem as SolidColorBrush;
            // Requires a SolidColorBrush item to be selected. The SelectedIndex check below guards
            // only the cursor update. This also replaces the white colour set by the eraser.
            dattribute.Color = newPenColor.Color;

            // 修改当前光标颜色
            if (curPage != null && rects.SelectedIndex >= 0)
            {
                // The cursor key is "width_colourIndex": width 5.0 with colour 2 gives "5_2". The
                // width is truncated to an integer.
                curPage.Cursor = cursorDict[$"{(int)dattribute.Width}_{rects.SelectedIndex}"];
            }
        }

        /// <summary>
        /// 一键更改成红色笔画
        /// </summary>
        internal void ChangePenColor_Red()
        {
            // This only moves the selection of rects; the toast is shown even if that index was
            // already selected.
            rects.SelectedIndex = PENCOLOR_RED;
            ShowToast(RainData.Properties.Resources.changered, 3);
        }

        /// <summary>
        /// 一键更改成蓝色笔画
        /// </summary>
        internal void ChangePenColor_Blue()
        {
            rects.SelectedIndex = PENCOLOR_BLUE;
            ShowToast(RainData.Properties.Resources.changeblue, 3);
        }

        /// <summary>
        /// 一键更改成黑色笔画
        /// </summary>
        internal void ChangePenColor_Black()
        {
            rects.SelectedIndex = PENCOLOR_BLACK;
            ShowToast(RainData.Properties.Resources.changeblack, 3);
        }

        private void BoardSwitch_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats null (indeterminate) the
            // same as unchecked.
            if ((sender as ToggleButton).IsChecked == true)
            {
                TipVM.TipText = RainData.Properties.Resources.boardswitchtip2;
            }
            else
            {
                TipVM.TipText = RainData.Properties.Resources.boardswitchtip1;
            }
        }

        /// <summary>
        /// 清除画板按钮的单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            ClearBoard(false);
        }

        /// <summary>
        /// 橡皮粗细选取改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EraseWidth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 修改当前光标尺寸
            double eraserWidth = (double)ecircles.SelectedItem;
            // Width and height are set equal so that the stroke tip has a uniform size.
            dattribute.Width = eraserWidth;
            dattribute.Height = eraserWidth;
            // The eraser cursor key is just the truncated width with no colour part; for example,
            // 10.0 gives "10".
            if (curPage != null) curPage.Cursor = cursorDict[$"{(int)eraserWidth}"];
        }

        /// <summary>
        /// 橡皮弹出窗体关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ErasePopup_Closed(object sender, EventArgs e)
        {
            eraseBtn.Background = new ImageBrush(Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.eraser));
        }

        /// <summary>
        /// 清除按钮鼠标左键松开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Restores the normal image after ClearBtn_MouseLeftButtonDown swapped in the pressed
            // image.
            clearBtn.Background = new ImageBrush(Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.sclear));
        }

        /// <summary>
        /// 清除按钮鼠标左键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            clearBtn.Background = new ImageBrush(Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.sclear_m));
        }

        /// <summary>
        /// 橡皮按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            // Opening the popup and showing the pressed image are undone by ErasePopup_Closed,
            // which resets the button image.
            erasePopup.IsOpen = true;
            eraseBtn.Background = new ImageBrush(Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.eraser_m));

            // 橡皮默认白色底线
            dattribute.Color = Colors.White;
            double ewidth = (double)ecircles.SelectedItem;
            // A width of 0 or less leaves the previous size and cursor in place, but the colour is
            // still set to white above.
            if (ewidth > 0)
            {
                dattribute.Width = ewidth;
                dattribute.Height = ewidth;
                curPage.Cursor = cursorDict[$"{(int)ewidth}"];
            }
        }

        /// <summary>
        /// 保存画板内容并发送
        /// </summary>
        /// <param name="inkCanvas"></param>
        private void SaveAndSendPage(InkCanvas inkCanvas, bool showToast)
        {
            // An empty canvas produces no file, no upload and no toast.
            if (inkCanvas.Strokes.Count > 0)
            {
                string tempDirectory = RainClassroom.Utils.GetTemporaryDirectory();
                string filename = System.Guid.NewGuid().ToString() + ".jpg";
                string filepath = Path.Combine(tempDirectory, filename);

                // Rendering at 96 dpi gives one pixel per device-independent unit. The size is
                // truncated, so 1280.6 by 720.4 becomes 1280 by 720.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)inkCanvas.ActualWidth, (int)inkCanvas.ActualHeight, 96d, 96d, PixelFormats.Default);
                rtb.Render(inkCanvas);

                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                // The stream is closed before the worker thread starts, so the file is complete
                // when the upload reads it.
                var stream = File.Open(filepath, FileMode.Create);
                encoder.Save(stream);
                stream.Close();
                
                // The upload and the POST run off the calling thread. If the upload returns null
                // or empty, the page is dropped without any message.
                ThreadStart threadStart = new ThreadStart(() =>
                {
                    string remoteURL = RainClassroom.Utils.UploadImage(filepath);
                    if (!string.IsNullOrEmpty(remoteURL))
                    {
                        SendInkBoard(remoteURL, showToast);
                    }
                });
                Thread thread = new Thread(threadStart);
                thread.Start();
            }
        }

        /// <summary>
        /// 将图片信息发送至老师手机
        /// </summary>
        /// <param name="url">图片链接</param>
        /// <param name="showToast">是否显示Toast</param>
        private void SendInkBoard(string url, bool showToast)
        {
            // The user and the lesson are read when the request is sent, on the worker thread, not
            // when the page was rendered.
            var user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            // 构造POST请求
            var resp = RainClassroom.Utils.PostJSON("/api/lesson/file_sharing/share_board", new {
                xtoken = user.UserID,
                auth = user.Auth,
                apiVersion = "1.3",
                language = ResourcesManager.CurrentUsedCultureName,
                lesson_id = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                url = url
            }, 100000, 0, 0);
            // The toast appears only when the caller asked for it and the response reports OK; a
            // failed request shows nothing.
            if (resp.OK && showToast)
            {
                ShowToast(RainData.Properties.Resources.boardsent, 3);
            }
        }
    }
}
