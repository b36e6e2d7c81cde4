/*
 * These types run the transparent overlay window that sits on top of the slide show and hosts the
 * curtain. NTWin takes the slide show window as its owner and copies that window's screen
 * rectangle. It passes keys to the curtain, and it drives roll call from a thread-pool timer whose
 * ticks are moved onto the UI thread. It registers itself in UIWindows.NTWin, which
 * MessageBoxManager reads, and clears that entry when it closes. RollPace decides on each tick
 * whether the roll keeps going.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using RainClassroom.Globals;

namespace RainClassroom
{
    /// <summary>
    /// 点名滚动的节奏：RollStop 之后 curtain.interval 每滚一次增加，增到 StopInterval 即停下。
    /// </summary>
    public static class RollPace
    {
        public const int StopInterval = 600;

        /// <summary>下一次的间隔（毫秒）；-1 表示该停下并公布点中的人。</summary>
        public static int Next(int interval)
        {
            // Once the curtain's interval reaches 600 ms, rolling stops. For example, Next(450)
            // gives 450, while Next(600) and Next(750) both give -1.
            return interval >= StopInterval ? -1 : interval;
        }
    }

    /// <summary>
    /// 放映窗口上方的透明置顶窗口，承载 DanmakuCurtain。
    /// </summary>
    public class NTWin : Window
    {
        /// <summary>
        /// This returns the window's outer rectangle in screen pixels, not in WPF units.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// The sequential layout keeps the Win32 field order of Left, Top, Right and Bottom, which
        /// the native call fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        private readonly Rain.DanmakuCurtain curtain;
        private bool hasRainUSBDevice;
        // timerRolling 当前的周期（由本窗口设的）
        private int period;

        /// <summary>
        /// A value of zero or less makes FitSlideShowWnd do nothing.
        /// </summary>
        public int SlideShowWndHandle { get; private set; }

        /// <summary>本窗口的句柄（SourceInitialized 后有效），任何线程可读。</summary>
        internal int Hwnd { get; private set; }

        /// <summary>点名滚动计时器：ShowRollCallStart 以 interval 启动，HideRollCall 停止。</summary>
        public Timer timerRolling;

        public bool HasRainUSBDevice
        {
            get { return hasRainUSBDevice; }
        }

        public event EventHandler RainUSBDeviceChanged;

        public NTWin(Rain.DanmakuCurtain curtain, int slideShowWndHandle)
        {
            this.curtain = curtain;
            SlideShowWndHandle = slideShowWndHandle;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Content = curtain;
            // The timer is created stopped. Its callback runs on a thread-pool thread, so the tick
            // marshals its work onto the UI thread.
            timerRolling = new Timer(TimerRolling_Tick, null, Timeout.Infinite, Timeout.Infinite);
            // The curtain sees every key first. Esc and W are handled here only when the curtain
            // has not already marked the key as handled.
            PreviewKeyDown += (s, e) =>
            {
                curtain.DoKeyDown(e);
                // Esc 关闭当前面板，回到放映（左下角的提示）
                if (e.Key == System.Windows.Input.Key.Escape && !e.Handled)
                {
                    bool handled = false;
                    curtain.HideCurUIElement(ref handled);
                    e.Handled = handled;
                }
                // 白板打开时焦点在本窗口，W 在这里关闭白板（放映窗口上 W 打开或关闭）
                else if (e.Key == System.Windows.Input.Key.W && !e.Handled && curtain.boardGrid.Visibility == Visibility.Visible)
                {
                    curtain.WhiteBoardBtn_Click(null, null);
                    e.Handled = true;
                }
            };
            SourceInitialized += (s, e) =>
            {
                // 以放映窗口为所有者，始终在它之上
                WindowInteropHelper helper = new WindowInteropHelper(this);
                // The owner relation keeps this window above the slide show window. It is set here
                // because the window handle first exists at SourceInitialized.
                helper.Owner = (IntPtr)SlideShowWndHandle;
                Hwnd = helper.Handle.ToInt32();
                // The fit is done here because FitSlideShowWnd needs the PresentationSource, which
                // is only available once the handle exists.
                FitSlideShowWnd();
            };
            Closed += (s, e) =>
            {
                timerRolling.Dispose();
                // The check stops a newer NTWin that registered in the meantime from being
                // removed.
                if (UIWindows.NTWin == this)
                {
                    UIWindows.NTWin = null;
                }
            };
            UIWindows.NTWin = this;
        }

        /// <summary>窗口铺满放映窗口（屏幕像素换算成 WPF 单位）。</summary>
        public void FitSlideShowWnd()
        {
            RECT r;
            // When the handle is not positive or the native call fails, the window keeps its
            // current position and size.
            if (SlideShowWndHandle <= 0 || !GetWindowRect((IntPtr)SlideShowWndHandle, out r))
            {
                return;
            }
            PresentationSource source = PresentationSource.FromVisual(this);
            // TransformFromDevice turns device pixels into WPF units. At 144 DPI the scale is
            // 96/144, so a 1920×1080 rectangle at the origin becomes 1280×720. Without a source,
            // the pixels are used as they are.
            Matrix m = source != null ? source.CompositionTarget.TransformFromDevice : Matrix.Identity;
            Point tl = m.Transform(new Point(r.Left, r.Top));
            Point br = m.Transform(new Point(r.Right, r.Bottom));
            Left = tl.X;
            Top = tl.Y;
            Width = br.X - tl.X;
            Height = br.Y - tl.Y;
        }

        private void TimerRolling_Tick(object state)
        {
            // Invoke blocks the timer thread until the UI thread has rolled one card and chosen
            // the next period.
            Dispatcher.Invoke(new Action(() =>
            {
                curtain.RollOne();
                int next = RollPace.Next(curtain.interval);
                if (next < 0)
                {
                    // The timer stops and period goes back to 0. That way the first tick after a
                    // later start sees a changed interval and sets the timer again.
                    timerRolling.Change(Timeout.Infinite, Timeout.Infinite);
                    period = 0;
                    curtain.SetCallStop();
                    curtain.SetRollingBtn(false);
                }
                else if (next != period)
                {
                    // 只在间隔变了（减速）时重设；间隔不变时不重设，免得把刚被 HideRollCall 停下的计时器又启动
                    period = next;
                    timerRolling.Change(next, next);
                }
            }));
        }

        /// <summary>遥控器（翻页笔）状态；设备本身是替身，只有这个标志。</summary>
        public void DoRainUSBDeviceChanged(bool b)
        {
            // Setting the same value again raises no event, so listeners only hear about real
            // changes.
            if (hasRainUSBDevice != b)
            {
                hasRainUSBDevice = b;
                RainUSBDeviceChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
