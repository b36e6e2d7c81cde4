/*
 * Copies the whole virtual screen into a bitmap and shows it in a full-screen topmost window. A
 * dark mask covers everything except the selected rectangle. The user drags out a new selection,
 * or drags inside the current one to move it. Releasing the mouse or pressing Enter crops the
 * bitmap, after converting the selection from window units to bitmap pixels. Closing the window
 * disposes the screen copy and raises either ScreenCaptured with the crop or
 * ScreenCaptureCancelled.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace RainClassroom
{
    public class ScreenCapturedEventArgs : EventArgs
    {
        public ScreenCapturedEventArgs(Bitmap bmp)
        {
            Bmp = bmp;
        }

        public Bitmap Bmp { get; private set; }
    }

    /// <summary>
    /// 截屏：截下整个屏幕并全屏显示，教师拖出一块区域。选定后 ScreenCaptured，Esc 或右键 ScreenCaptureCancelled。
    /// </summary>
    public class ScreenCapture
    {
        public event EventHandler<ScreenCapturedEventArgs> ScreenCaptured;
        public event EventHandler ScreenCaptureCancelled;

        /// <summary>
        /// maskPercent：选区外暗色遮罩的不透明度（百分比）；lastSize：上次选区的大小（像素），预置为居中的选区。
        /// </summary>
        public void StartCapture(int maskPercent, System.Windows.Size? lastSize)
        {
            // The virtual screen spans all monitors, and its Left or Top is negative when a
            // monitor lies left of or above the primary. The copy moves that origin to the
            // bitmap's (0, 0).
            System.Drawing.Rectangle bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
            Bitmap screen = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(screen))
            {
                g.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
            }
            CaptureWin win = new CaptureWin(screen, bounds, maskPercent, lastSize);
            // Every way of closing the window ends here. Result is set only when Finish succeeded,
            // so Esc, right-click and any other close count as a cancel.
            win.Closed += (s, e) =>
            {
                screen.Dispose();
                if (win.Result != null)
                {
                    ScreenCaptured?.Invoke(this, new ScreenCapturedEventArgs(win.Result));
                }
                else
                {
                    ScreenCaptureCancelled?.Invoke(this, EventArgs.Empty);
                }
            };
            // Show does not wait, so StartCapture returns before the user selects anything; the
            // outcome arrives through the events. Activate gives the window keyboard focus so Esc
            // and Enter reach it.
            win.Show();
            win.Activate();
        }

        private class CaptureWin : Window
        {
            [DllImport("gdi32.dll")]
            private static extern bool DeleteObject(IntPtr hObject);

            private readonly Bitmap screen;
            /// <summary>
            /// The mask is full minus hole. Changing the Rect of either one updates the mask
            /// without building a new Path.
            /// </summary>
            private readonly RectangleGeometry hole = new RectangleGeometry();
            private readonly RectangleGeometry full = new RectangleGeometry();
            private readonly System.Windows.Shapes.Rectangle frame = new System.Windows.Shapes.Rectangle { Stroke = System.Windows.Media.Brushes.DeepSkyBlue, StrokeThickness = 2, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, IsHitTestVisible = false };
            /// <summary>
            /// The selection is kept in window units, and Rect.Empty means nothing is selected.
            /// </summary>
            private Rect sel = Rect.Empty;
            /// <summary>
            /// In move mode this is reset on every move, so each move adds only the distance since
            /// the previous event.
            /// </summary>
            private System.Windows.Point start;
            private bool moving;

            public Bitmap Result { get; private set; }

            public CaptureWin(Bitmap screen, System.Drawing.Rectangle bounds, int maskPercent, System.Windows.Size? preset)
            {
                this.screen = screen;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                ShowInTaskbar = false;
                Topmost = true;
                Cursor = Cursors.Cross;
                // 屏幕像素换算成 WPF 单位
                Left = bounds.Left * 96.0 / DpiX();
                Top = bounds.Top * 96.0 / DpiX();
                Width = bounds.Width * 96.0 / DpiX();
                Height = bounds.Height * 96.0 / DpiX();

                // GetHbitmap creates a GDI bitmap that has to be freed with DeleteObject. The
                // finally block frees it even if the conversion throws.
                IntPtr hbmp = screen.GetHbitmap();
                BitmapSource image;
                try
                {
                    image = Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hbmp);
                }
                Path mask = new Path
                {
                    Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(255 * Math.Max(0, Math.Min(100, maskPercent)) / 100), 0, 0, 0)),
                    Data = new CombinedGeometry(GeometryCombineMode.Exclude, full, hole),
                    IsHitTestVisible = false
                };
                Grid grid = new Grid();
                grid.Children.Add(new System.Windows.Controls.Image { Source = image, Stretch = Stretch.Fill });
                grid.Children.Add(mask);
                grid.Children.Add(frame);
                Content = grid;

                Loaded += (s, e) =>
                {
                    // The size is set in Loaded because ActualWidth and ActualHeight are only
                    // known after layout.
                    full.Rect = new Rect(0, 0, ActualWidth, ActualHeight);
                    if (preset.HasValue && preset.Value.Width > 0 && preset.Value.Height > 0)
                    {
                        // The preset is in pixels, so it is divided by Scale, capped at the window
                        // size and centred. With a 3840-pixel screen in a 1920-unit window, Scale
                        // is 2, and an 800×600 preset becomes 400×300 at x = 760.
                        double w = Math.Min(ActualWidth, preset.Value.Width / Scale), h = Math.Min(ActualHeight, preset.Value.Height / Scale);
                        SetSelection(new Rect((ActualWidth - w) / 2, (ActualHeight - h) / 2, w, h));
                    }
                    else
                    {
                        SetSelection(Rect.Empty);
                    }
                };
                MouseLeftButtonDown += (s, e) =>
                {
                    start = e.GetPosition(this);
                    // A press inside the current selection moves it, and a press anywhere else
                    // starts a new one.
                    moving = !sel.IsEmpty && sel.Contains(start);
                    // Mouse capture marks the drag. MouseMove ignores events whenever capture is
                    // not held.
                    CaptureMouse();
                };
                MouseMove += (s, e) =>
                {
                    if (!IsMouseCaptured)
                    {
                        return;
                    }
                    System.Windows.Point p = e.GetPosition(this);
                    if (moving)
                    {
                        Rect r = sel;
                        // The shift is clamped so the moved selection stays inside the window,
                        // with X between 0 and the window width minus the selection width. Y is
                        // clamped the same way.
                        r.X = Math.Max(0, Math.Min(ActualWidth - r.Width, r.X + p.X - start.X));
                        r.Y = Math.Max(0, Math.Min(ActualHeight - r.Height, r.Y + p.Y - start.Y));
                        start = p;
                        SetSelection(r);
                    }
                    else
                    {
                        // Rect(start, p) gives a proper rectangle for a drag in any direction.
                        SetSelection(new Rect(start, p));
                    }
                };
                MouseLeftButtonUp += (s, e) =>
                {
                    ReleaseMouseCapture();
                    // A selection that is too small or empty leaves the window open, so the user
                    // can drag again.
                    Finish();
                };
                MouseRightButtonUp += (s, e) => Close();
                KeyDown += (s, e) =>
                {
                    if (e.Key == Key.Escape)
                    {
                        Close();
                    }
                    else if (e.Key == Key.Return)
                    {
                        Finish();
                    }
                };
            }

            /// <summary>位图像素与窗口单位之比。</summary>
            private double Scale
            {
                // Before layout, ActualWidth is 0, and the ratio falls back to 1.
                get { return ActualWidth > 0 ? screen.Width / ActualWidth : 1; }
            }

            private static double DpiX()
            {
                // A Graphics object for the zero handle gives the screen's DPI.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiX;
                }
            }

            private void SetSelection(Rect r)
            {
                sel = r;
                // When the selection is empty, the hole gets zero size so the mask covers the
                // whole screen.
                hole.Rect = r.IsEmpty ? new Rect() : r;
                frame.Visibility = r.IsEmpty ? Visibility.Collapsed : Visibility.Visible;
                if (!r.IsEmpty)
                {
                    // The frame is aligned to the top left, so its margin places it at the
                    // selection's corner.
                    frame.Margin = new Thickness(r.X, r.Y, 0, 0);
                    frame.Width = r.Width;
                    frame.Height = r.Height;
                }
            }

            /// <summary>选区不小于 4 像素时截下并关闭窗口。</summary>
            private void Finish()
            {
                if (sel.IsEmpty)
                {
                    return;
                }
                // The selection is scaled to bitmap pixels, truncated and clipped to the bitmap.
                // With Scale 1.5, the selection (10.6, 20, 100, 50) becomes (15, 30, 150, 75).
                System.Drawing.Rectangle px = System.Drawing.Rectangle.Intersect(
                    new System.Drawing.Rectangle((int)(sel.X * Scale), (int)(sel.Y * Scale), (int)(sel.Width * Scale), (int)(sel.Height * Scale)),
                    new System.Drawing.Rectangle(0, 0, screen.Width, screen.Height));
                if (px.Width < 4 || px.Height < 4)
                {
                    return;
                }
                // Result is set before Close so the Closed handler in StartCapture sees it.
                Result = screen.Clone(px, screen.PixelFormat);
                Close();
            }
        }
    }
}
