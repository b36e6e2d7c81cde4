/*
 * Holds the add-in's WPF window references and defines three borderless, topmost pop-up windows.
 * The first is a message box that closes on a click, on Esc or Enter, or on a timer. The second is
 * a class QR code and invite-code window sized from the screen height. The third is a video player
 * placed over a screen-pixel rectangle. UIWindows keeps one static slot per window kind. Its NTWin
 * slot is also the visual from which FromDevice reads the pixel-to-WPF-unit transform that
 * MediaWin applies to its rectangle. Until NTWin has a presentation source, FromDevice returns the
 * identity, so pixels are taken as WPF units.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RainClassroom
{
    /// <summary>
    /// ThisAddIn 的窗口状态（WPF 类型），放在 ThisAddIn 之外，使 ThisAddIn 不依赖 WPF 即可加载。
    /// </summary>
    internal static class UIWindows
    {
        /// <summary>
        /// Static slots, one per window kind; this file never assigns them, and only NTWin is read
        /// here, by FromDevice.
        /// </summary>
        internal static NTWin NTWin;
        internal static MessageWin MessageWin;
        internal static QRCodeWin QRCodeWin;
        internal static MediaWin MediaWin;

        /// <summary>屏幕像素换算为 WPF 单位的比例（主屏 DPI）。</summary>
        internal static Matrix FromDevice()
        {
            // FromVisual gives null while NTWin is not connected to a presentation source, and the
            // identity is used instead. At 144 DPI the transform scales by 96/144, so a
            // 1920-pixel-wide rectangle becomes 1280 units.
            PresentationSource source = NTWin != null ? PresentationSource.FromVisual(NTWin) : null;
            return source != null ? source.CompositionTarget.TransformFromDevice : Matrix.Identity;
        }
    }

    /// <summary>提示消息小窗口：timeoutMs 后自动关闭，-1 时一直显示到点击。</summary>
    internal class MessageWin : Window
    {
        /// <summary>
        /// A timeoutMs of 0 or more closes the window after that many milliseconds. Any negative
        /// value, not only -1, leaves it open until it is clicked or closed with Esc or Enter.
        /// </summary>
        public MessageWin(string msg, string caption, int timeoutMs)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Topmost = true;
            Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x33, 0x33, 0x33));
            StackPanel panel = new StackPanel { Margin = new Thickness(24, 16, 24, 16), MaxWidth = 480 };
            // The bold caption line is added only for a non-empty caption; the message below it
            // wraps within the 480-unit MaxWidth.
            if (!string.IsNullOrEmpty(caption))
            {
                panel.Children.Add(new TextBlock { Text = caption, FontWeight = FontWeights.Bold, FontSize = 16, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) });
            }
            panel.Children.Add(new TextBlock { Text = msg, FontSize = 16, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
            Content = panel;
            MouseLeftButtonUp += (s, e) => Close();
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    Close();
                }
            };
            // The timer starts on Loaded, so the countdown runs from when the window appears. The
            // Tick handler stops the timer before closing, so it fires once. Stopping on Closed
            // ends the countdown when the window is closed early by click or key.
            if (timeoutMs >= 0)
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeoutMs) };
                timer.Tick += (s, e) => { timer.Stop(); Close(); };
                Loaded += (s, e) => timer.Start();
                Closed += (s, e) => timer.Stop();
            }
        }
    }

    /// <summary>课堂二维码与邀请码的大窗口，边长为屏幕高度的 percent%。</summary>
    internal class QRCodeWin : Window
    {
        /// <summary>
        /// percent is clamped to 10..100 first. On a primary screen 1080 units high, percent 200
        /// gives Height 1080 and Width 1080 * 0.85 = 918, capped at the screen width.
        /// </summary>
        public QRCodeWin(ImageSource qrImage, string inviteCode, int percent)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Topmost = true;
            Background = Brushes.White;
            Height = SystemParameters.PrimaryScreenHeight * Math.Max(10, Math.Min(100, percent)) / 100;
            Width = Math.Min(Height * 0.85, SystemParameters.PrimaryScreenWidth);
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The image fills the star row and the invite code sits in the auto row beneath it.
            // Margins and font size follow Height; for example, Height 1000 gives a 40-unit image
            // margin, a 70-unit code font and a 30-unit bottom margin.
            grid.Children.Add(new Image { Source = qrImage, Stretch = Stretch.Uniform, Margin = new Thickness(Height * 0.04) });
            TextBlock code = new TextBlock { Text = inviteCode, FontSize = Height * 0.07, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, Height * 0.03) };
            Grid.SetRow(code, 1);
            grid.Children.Add(code);
            Content = grid;
            MouseLeftButtonUp += (s, e) => Close();
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    Close();
                }
            };
            // Switching to any other window closes this one, but only while it is still visible.
            Deactivated += (s, e) =>
            {
                if (IsVisible)
                {
                    Close();
                }
            };
        }
    }

    /// <summary>无边框视频窗口，放在 rect（屏幕像素）处播放 url；播完、Esc 或右键关闭。</summary>
    internal class MediaWin : Window
    {
        private readonly MediaElement player;

        /// <summary>
        /// rect is in screen pixels, and both corners go through the FromDevice transform. Width
        /// and height are held at 1 or more, so an empty or inverted rectangle still gives a valid
        /// window.
        /// </summary>
        public MediaWin(string url, System.Drawing.Rectangle rect)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Background = Brushes.Black;
            Matrix m = UIWindows.FromDevice();
            Point tl = m.Transform(new Point(rect.Left, rect.Top));
            Point br = m.Transform(new Point(rect.Right, rect.Bottom));
            Left = tl.X;
            Top = tl.Y;
            Width = Math.Max(1, br.X - tl.X);
            Height = Math.Max(1, br.Y - tl.Y);
            // new Uri throws for a string that is not an absolute URI. With Manual LoadedBehavior
            // nothing plays until Play runs on Loaded. The end of playback, a media failure, a
            // right-click or Esc each close the window, and Closed then releases the media through
            // player.Close.
            player = new MediaElement { LoadedBehavior = MediaState.Manual, UnloadedBehavior = MediaState.Close, Stretch = Stretch.Uniform, Source = new Uri(url) };
            player.MediaEnded += (s, e) => Close();
            player.MediaFailed += (s, e) => Close();
            Content = player;
            Loaded += (s, e) => player.Play();
            Closed += (s, e) => player.Close();
            MouseRightButtonUp += (s, e) => Close();
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };
        }
    }
}
