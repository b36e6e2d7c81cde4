using System;
using System.Configuration;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using PowerPoint;

namespace RainClassroom.Globals
{
    /// <summary>
    /// ThisAddIn's host part: the slide-show events and what the curtain asks of the show. The
    /// show's WPF state lives in HostState.
    /// </summary>
    public static partial class ThisAddIn
    {
        private const string VideoUrlPrefix = "rain://xtvideo/id/";

        /// <summary>The slide shown (1-based); 0 when no show runs.</summary>
        public static int CurrentSlideIndex
        {
            get { return HostState.Show == null ? 0 : HostState.Show.CurrentSlideIndex; }
        }

        /// <summary>The dispatcher of the thread the show runs on.</summary>
        public static Dispatcher Dispatcher
        {
            get { return HostState.Dispatcher; }
        }

        public static void SlideShowWnd_GotoSlide(int slideIndex)
        {
            HostState.Show.GotoSlide(slideIndex);
        }

        public static void SlideShowWnd_EndShow()
        {
            HostState.Show.EndShow();
        }

        /// <summary>
        /// Hooks the add-in to the host's slide-show events. The signed-in user and the lesson are
        /// the stand-ins of the host's config (appSettings UserID, Auth, LessonID).
        /// </summary>
        public static void Startup(Host application)
        {
            application.SlideShowBegin += Application_SlideShowBegin;
            application.SlideShowNextSlide += Application_SlideShowNextSlide;
            application.SlideShowEnd += Application_SlideShowEnd;
        }

        private static void Application_SlideShowBegin(SlideShowWindow wn)
        {
            HostState.Dispatcher = Dispatcher.CurrentDispatcher;
            HostState.Show = wn;
            wn.PreviewKeyDown += SlideShowWnd_PreviewKeyDown;
            System.Collections.Specialized.NameValueCollection settings = ConfigurationManager.AppSettings;
            RainUser.Load(int.Parse(settings["UserID"]), settings["Auth"]);
            // The teacher's language (appSettings Language, zh-CN or en-US); Chinese when absent.
            LanguageHelperObj.SetLanguage(settings["Language"] ?? "zh-CN");
            ActiveLesson = RainLesson.Load(int.Parse(settings["LessonID"]));
            ActivePres = RainPresentation.Load(ActiveLesson.ID);
            Participations = ParticipationList.Load(ActiveLesson.ID);
            RainMessager = new RainMessager(ActiveLesson.ID);
            RainMessager.MessageReceived += RainMessager_MessageReceived;
            RainMessager.Connect();

            // The curtain loads its cursors with relative pack URIs, which resolve in
            // Application.ResourceAssembly; in a host without an entry assembly that is unset.
            if (Assembly.GetEntryAssembly() == null)
            {
                Application.ResourceAssembly = typeof(ThisAddIn).Assembly;
            }

            Rain.DanmakuCurtain curtain = new Rain.DanmakuCurtain();
            NTWin ntWin = new NTWin(curtain, wn.HWND);
            curtain.SetParent(ntWin);
            curtain.SetLanguage();
            // The menu entry and the magic box button start as "turn comments on".
            curtain.DanmuSwitch(ActiveLesson.DanmuOn);
            // Shown first: it then covers the show window, whose size the curtain takes.
            ntWin.Show();
            HostState.Curtain = curtain;

            // The slide fills the window's width or height and is centred in the other.
            double sw = wn.Presentation.SlideWidth, sh = wn.Presentation.SlideHeight;
            Rain.Data.ContainerVM cvm = curtain.CVM;
            cvm.WidthScale = ntWin.Width;
            cvm.HeightScale = ntWin.Height;
            cvm.PPTWidth = Math.Min(ntWin.Width, ntWin.Height * sw / sh);
            cvm.PPTHeight = cvm.PPTWidth * sh / sw;
            cvm.PPTLeft = ntWin.Left + (ntWin.Width - cvm.PPTWidth) / 2;
            cvm.PPTTop = ntWin.Top + (ntWin.Height - cvm.PPTHeight) / 2;
            cvm.PPTRight = (ntWin.Width - cvm.PPTWidth) / 2;
            curtain.SetMagicBoxPos();
        }

        /// <summary>
        /// Lays the send box over a slide with a problem and a play button over each video shape;
        /// on other slides they are hidden.
        /// </summary>
        private static void Application_SlideShowNextSlide(SlideShowWindow wn)
        {
            Rain.DanmakuCurtain curtain = HostState.Curtain;
            Slide hostSlide = wn.Presentation.Slides[wn.CurrentSlideIndex - 1];
            double sw = wn.Presentation.SlideWidth, sh = wn.Presentation.SlideHeight;
            Lesson.Slide slide = ActivePres == null ? null : ActivePres.Slides.Find(s => s.SlideID == hostSlide.SlideID);

            curtain.MOOCPlayBtns_HideAll();
            if (slide != null && slide.Problem != null)
            {
                curtain.SetCtrlPosition(slide, sw, sh);
            }
            else
            {
                curtain.HideProblemCanvas();
            }
            int n = 0;
            foreach (Shape shape in hostSlide.Shapes)
            {
                if (shape.URL != null && shape.URL.StartsWith(VideoUrlPrefix))
                {
                    curtain.MOOCPlayBtns_Show(n++, new Rain.Data.Lesson.Shape { Left = shape.Left, Top = shape.Top, Width = shape.Width, Height = shape.Height, URL = shape.URL }, sw, sh);
                }
            }
        }

        private static void Application_SlideShowEnd(Presentation pres)
        {
            RainMessager.MessageReceived -= RainMessager_MessageReceived;
            RainMessager.Close();
            Rain.DanmakuCurtain curtain = HostState.Curtain;
            HostState.Curtain = null;
            HostState.Show = null;
            curtain.ClosePotServer();
            curtain.CloseLive();
            // The overlay is owned by the show window, so it is usually destroyed (and
            // UIWindows.NTWin cleared) before the show's end is raised.
            UIWindows.NTWin?.Close();
        }

        /// <summary>
        /// The show's keys go to the curtain first; Enter that nothing takes opens the menu when
        /// no panel is open, and W opens or closes the whiteboard (the host's button for it).
        /// </summary>
        private static void SlideShowWnd_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Rain.DanmakuCurtain curtain = HostState.Curtain;
            if (curtain == null)
            {
                return;
            }
            System.Windows.Forms.Keys key = (System.Windows.Forms.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key);
            bool handled = e.Handled;
            curtain.DoKeyDown(key, ref handled);
            if (!handled && key == System.Windows.Forms.Keys.Return && curtain.CanMenuActive)
            {
                curtain.ShowMenu();
                handled = true;
            }
            else if (!handled && key == System.Windows.Forms.Keys.W)
            {
                curtain.WhiteBoardBtn_Click(null, null);
                handled = true;
            }
            e.Handled = handled;
        }

        /// <summary>Runs each message's curtain call on the show's thread (messages come on the socket's thread).</summary>
        private static void RainMessager_MessageReceived(JObject msg)
        {
            HostState.Dispatcher.BeginInvoke(new Action(() =>
            {
                Rain.DanmakuCurtain curtain = HostState.Curtain;
                if (curtain != null)
                {
                    CurtainMessages.Dispatch(msg, curtain);
                }
            }));
        }
    }

    /// <summary>
    /// The show's WPF state, kept out of ThisAddIn's fields so that ThisAddIn loads without WPF.
    /// </summary>
    internal static class HostState
    {
        internal static Dispatcher Dispatcher;
        internal static SlideShowWindow Show;
        internal static Rain.DanmakuCurtain Curtain;
    }
}
