using System;
using System.Windows;
using PowerPoint;
using RainClassroom.Globals;

namespace Example
{
    /// <summary>
    /// The host's part of the start: opens a slide show in the host stand-in and starts the add-in
    /// on it. The slides are those of the stub server's presentation (ids, order, the problems'
    /// submit box, the video shape).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            Host host = new Host();
            ThisAddIn.Startup(host);
            host.SlideShowEnd += pres => app.Shutdown();

            Presentation show = new Presentation { Name = "第三章 函数" };
            show.AddSlide(4001, Title("第三章 函数"));
            show.AddSlide(4002, Title("单选题"), Submit());
            show.AddSlide(4003, Title("多选题"), Submit());
            show.AddSlide(4004, Title("投票"), Submit());
            show.AddSlide(4005, Title("填空题"), Submit());
            show.AddSlide(4006, Title("主观题"), Submit());
            show.AddSlide(4007, Title("函数的图像"), new Shape { Name = "video", Left = 180, Top = 120, Width = 600, Height = 338, URL = "rain://xtvideo/id/7001" });
            show.AddSlide(4008, Title("单选题"), Submit());
            host.Run(show);
            app.Run();
        }

        private static Shape Title(string text)
        {
            return new Shape { Name = text, Left = 60, Top = 30, Width = 840, Height = 70 };
        }

        private static Shape Submit()
        {
            return new Shape { Name = "submit", Left = 800, Top = 460, Width = 130, Height = 56 };
        }
    }
}
