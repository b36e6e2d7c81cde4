/*
 * Scrolls short texts from right to left across a WPF panel. Each message is a TextBlock moved by
 * an animated TranslateTransform and removed when its animation completes. TakeLane spreads
 * messages over horizontal lanes one text-height tall. For each lane it records when the previous
 * text's tail plus a gap will have entered, so a new text follows it instead of overlapping. Speed
 * is a base rate scaled by a caller-supplied ratio. An optional Win32 call puts a caller-chosen
 * window back at the top of the z-order after each message.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Rain.Data
{
    /// <summary>
    /// 飞过幻灯片的弹幕：每条文字放在空闲的一行，从右边缘移到左边缘，离开后移除。
    /// </summary>
    public class DanmakuManager
    {
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        private const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOACTIVATE = 0x10;
        private const double PixelsPerSecond = 180;
        private const double LaneGap = 40;

        private readonly Panel curtain;
        private readonly bool keepTopmost;
        private readonly Func<int> getHwnd;
        private readonly Func<double> getSpeedRatio;
        // 每行在此时刻之前被占用（上一条文字的尾部尚未完全进入画面）
        private DateTime[] laneFreeAt = new DateTime[0];

        /// <summary>
        /// keepTopmost 为 true 时每发一条都把 getHwnd() 所指的窗口重新置顶，使其保持在放映窗口之上；
        /// getSpeedRatio 给出速度倍率（用户设置）。
        /// </summary>
        public DanmakuManager(Panel curtain, bool keepTopmost, Func<int> getHwnd, Func<double> getSpeedRatio)
        {
            this.curtain = curtain;
            this.keepTopmost = keepTopmost;
            this.getHwnd = getHwnd;
            this.getSpeedRatio = getSpeedRatio;
        }

        public void Shoot(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Before the panel has been laid out its ActualWidth is 0, and nothing is shot.
            double width = curtain.ActualWidth;
            if (width <= 0)
            {
                return;
            }
            TextBlock tb = new TextBlock
            {
                Text = text,
                FontSize = 32,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Effect = new DropShadowEffect { Color = Colors.Black, ShadowDepth = 1, BlurRadius = 4, Opacity = 0.8 },
                IsHitTestVisible = false
            };
            // Measuring with unlimited space gives the text's one-line natural size, which sets
            // both the lane height and the distance travelled.
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double w = tb.DesiredSize.Width, h = tb.DesiredSize.Height;
            double ratio = getSpeedRatio();
            // A ratio of zero or less falls back to 1; ratio 2 gives 360 units per second.
            double speed = PixelsPerSecond * (ratio > 0 ? ratio : 1);

            // The lane stays busy for as long as the text plus the 40-unit gap takes to pass the
            // right edge. A 320-unit text at 180 units per second holds its lane for 2 seconds.
            int lane = TakeLane(h, (w + LaneGap) / speed);
            Canvas.SetLeft(tb, 0);
            Canvas.SetTop(tb, lane * h);
            // The text sits at left 0 and is pushed to the right edge by the transform. The
            // animation moves it from x = width to x = -w, covering width + w at the set speed;
            // for example, 1600 + 320 units take about 10.7 seconds.
            TranslateTransform move = new TranslateTransform(width, 0);
            tb.RenderTransform = move;
            curtain.Children.Add(tb);

            DoubleAnimation anim = new DoubleAnimation(width, -w, TimeSpan.FromSeconds((width + w) / speed));
            anim.Completed += (s, e) => curtain.Children.Remove(tb);
            move.BeginAnimation(TranslateTransform.XProperty, anim);

            if (keepTopmost)
            {
                int hwnd = getHwnd();
                if (hwnd > 0)
                {
                    // An insert-after value of -1 is HWND_TOPMOST, and NOMOVE, NOSIZE and
                    // NOACTIVATE limit the call to the z-order without taking focus.
                    SetWindowPos((IntPtr)hwnd, new IntPtr(-1), 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
                }
            }
        }

        /// <summary>取第一条空闲的行；都占用时取最早空出的行。该行占用 busySeconds 秒。</summary>
        private int TakeLane(double laneHeight, double busySeconds)
        {
            // The lane count is the number of whole text heights that fit, less one, and at least
            // one. Resizing keeps the times of lanes that remain, and new lanes get
            // DateTime.MinValue, which counts as free.
            int count = Math.Max(1, (int)(curtain.ActualHeight / laneHeight) - 1);
            if (laneFreeAt.Length != count)
            {
                Array.Resize(ref laneFreeAt, count);
            }
            DateTime now = DateTime.Now;
            int lane = 0;
            // The first free lane is taken at once. Otherwise the loop keeps the lane that frees
            // earliest; with lanes free in 5, 2 and 3 seconds, lane 1 is chosen.
            for (int i = 0; i < count; i++)
            {
                if (laneFreeAt[i] <= now)
                {
                    lane = i;
                    break;
                }
                if (laneFreeAt[i] < laneFreeAt[lane])
                {
                    lane = i;
                }
            }
            // A busy lane's new time counts on from its current free time, so texts placed on it
            // queue one behind another.
            laneFreeAt[lane] = (laneFreeAt[lane] > now ? laneFreeAt[lane] : now).AddSeconds(busySeconds);
            return lane;
        }

        /// <summary>忘记各行的占用（画布由调用方清空）。</summary>
        public void ClearInLine()
        {
            // The emptied array is rebuilt by the next TakeLane with every lane free.
            laneFreeAt = new DateTime[0];
        }
    }
}
