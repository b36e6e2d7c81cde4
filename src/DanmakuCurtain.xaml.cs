/*
 * Builds the classroom overlay control shown during a slideshow. The constructor creates the menu,
 * tool-strip and timer-choice collections and binds them to named lists. It then creates or looks
 * up the view models and assigns them as DataContext of named panels, and creates every timer in a
 * stopped state. SetLanguage is safe to call from any thread; it re-applies localized texts to
 * those same collections and to the side-bar buttons, so the fields it reads must already hold the
 * objects the constructor built. The two tick handlers here hide the send-confirmation and toast
 * grids after short countdowns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using Rain.Data;
using RainClassroom;
using RainClassroom.Globals;
using System.Linq;
using RainClassroom.Lesson;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Configuration;
using WindowPos = System.Collections.Generic.KeyValuePair<System.Windows.Point, System.Windows.Point>;
using SelectedStroke = System.Collections.Generic.KeyValuePair<System.Windows.Ink.Stroke, System.Windows.Ink.Stroke>;
using System.Windows.Threading;
using RainClassroom.Pot;
using System.Linq.Expressions;
using RainData;
using NAudio.CoreAudioApi;
using NAudio.Wave.SampleProviders;
using RainData.Properties;
using System.Windows.Media.Animation;
using System.Net.Mime;
using System.Timers;
using System.Windows.Resources;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    /// 

    public partial class DanmakuCurtain : UserControl,IWin
    {
        private const int MinuteMin = 1;
        private const int MinuteMax = 10;
        /// <summary>
        /// Bound to menuList in the constructor; holds eight entries, and the constructor selects
        /// the first one ("qrcode").
        /// </summary>
        private ObservableCollection<MenuItem> menuItems;
        private List<MenuItem> sendProblemMenu= new List<MenuItem>();
        private ObservableCollection<ToolItem> postToolItems;
        private ObservableCollection<ToolItem> subjToolItems;
        /// <summary>
        /// Both dictionaries are filled from postToolItems and subjToolItems in the constructor, so
        /// each value is the same ToolItem object shown in the bound list, keyed by its TKey.
        /// </summary>
        private Dictionary<string,ToolItem> postToolDics;
        private Dictionary<string, ToolItem> subjToolDics;
        private List<MenuItem> problemMenus;
        private MenuItem selectedMenu;
        /// <summary>
        /// Kept outside menuItems, yet SetLanguage still refreshes its texts alongside the bound
        /// menu items.
        /// </summary>
        private MenuItem danmuSwitch;
        private Dictionary<string, ToolItem> pictextDic;
        /// <summary>
        /// Timer choices bound to timerList in the constructor: "select time", "unlimited", 30
        /// seconds, then 1 to 5 minutes, eight entries in all.
        /// </summary>
        private List<ProblemTimerItem> probTimers;
        /// <summary>
        /// Alternative timer choice list with eight entries: "select time", "unlimited", then 1, 3,
        /// 5, 10, 15 and 20 minutes; SetLanguage refreshes its units too.
        /// </summary>
        private List<ProblemTimerItem> sProbTimers;
        public UIElement VisibleElement;
        public System.Windows.Controls.Primitives.Selector CurList;
        public ContainerVM CVM;//页面显示模板
        public CountDownVM CDVM;//计时器显示模板
        public PaperResVM PRVM;//作答结果模板
        public PostVM PVM;//贴吧模板
        public SubjReplyVM SRVM;//主观题回答模板
        public SendConfirmVM SCVM;            //发送菜单
        public QuizVM QVM;//快捷作答模板
        public ShowVM SAVM;
        public ShowVM SDVM;
        public TooltipVM TipVM;//工具条提示模板
        public MagicBoxVM MCBVM;//魔法盒开关模板
        public DanmuVM DVM;//弹幕模板
        public ColumnVM ColVM;//概率统计模板
        public PenVM Pen_VM;//画笔模板
        public AppBtnVM AppBVM;//主工具按钮状态模板
        public BoardStatusVM BSVM;//画板状态模板
        public ToastVM TaVM;
        public LanguageHelper LHO;
        private SendDelegate SendMethod;
        private PaperQuizInfo PieChartInfo;
        /// <summary>
        /// These System.Threading timers are created with due time and period of -1
        /// (Timeout.Infinite), so none fires until its Change method is called; their callbacks run
        /// on thread-pool threads, not the UI thread.
        /// </summary>
        private System.Threading.Timer doubtsUpdateTimer;
        private System.Threading.Timer colChartUpdateTimer;
        private System.Threading.Timer synCountDownTimer;
        private System.Threading.Timer pieChartUpdateTimer;
        private System.Threading.Timer paperQuizTimer;
        private System.Threading.Timer quizListTimer;
        private bool countTimerStarted;
        private DispatcherTimer toastTimer;//总Toast提示框显示
        private DispatcherTimer popupTimer;//发送确认提示框显示
        private int secCount = 2;//popupTimer第二计数
        private DispatcherTimer delayScrollTimer;
        private DispatcherTimer laserTipTimer;
        private DispatcherTimer BtnEnableTimer;
        private DispatcherTimer RollCallTimer;
        private DispatcherTimer RollCallTipTimer;
        private DispatcherTimer delayMaskTimer;
        private DispatcherTimer inkSyncTimer;
        private PicTextVM ptVM;
        private DanmakuManager dm;
        private const int IVAL = 60;
        private bool slowDown;
        private Rain.Data.StudentInfo csi;
        private int? msgID;
        private long DT;
        private System.Windows.Window parentWin;
        public RainClassroom.Lesson.Slide ProblemSlide;
        private System.Threading.Thread sendThread;
        private System.Windows.Point? startPoint;
        private System.Windows.Point? curPoint;
        private System.Windows.Point? txtStartPoint;
        private System.Windows.Point? txtCurPoint;
        private System.Windows.Point? colStartPoint;
        private System.Windows.Point? colCurPoint;
        private ImageVButton LiveBtn;
        private ImageVButton DanmuBtn;
        private ImageVButton ScreenSBtn;
        private ImageVButton QRCodeBtn;
        private ImageVButton WhiteBoardBtn;
        private ImageVButton MuteBtn;
        private ImageVButton RandomCallBtn;
        private ObservableCollection<ImageVButton> btList;
        private bool liveON;
        private bool liveMute;
        private bool whiteBoardOpen;
        private System.Windows.Size? lastSize;
        private RainClassroom.Pot.PotServer _potServer;
        private RainClassroom.LiveForm _LiveForm;
        private bool DragInProgress;
        private System.Windows.Point LastPoint;
        private HitType MouseHitType;
        private bool captured;
        private double x_shape;
        private double x_canvas;
        private double y_shape;
        private double y_canvas;
        private System.Windows.Point mouseDPos;
        private UIElement source;
        private const int PENCOLOR_RED = 0;
        private const int PENCOLOR_BLUE = 4;
        private const int PENCOLOR_BLACK = 6;
        private List<System.Windows.Controls.InkCanvas> inkPages;
        private System.Windows.Controls.InkCanvas curPage;
        private Dictionary<string, System.Windows.Input.Cursor> cursorDict;
        private long startDT;
        private long endDT;
        /// <summary>
        /// Initialized at declaration, so the collection exists even before the constructor body
        /// runs.
        /// </summary>
        private ObservableCollection<RainClassroom.Lesson.Slide> slides = new ObservableCollection<RainClassroom.Lesson.Slide>();
        private List<System.Windows.Controls.Button> MOOCPlayBtns = new List<System.Windows.Controls.Button>();
        /// <summary>
        /// Public and mutable; IVAL only supplies its starting value of 60.
        /// </summary>
        public int interval = IVAL;
        private DrawingAttributes dattribute = new DrawingAttributes();
        private bool SWndActive = true;
        /// <summary>
        /// readonly, so the reference cannot be replaced after construction.
        /// </summary>
        private readonly ScreenCapture screenCapture = new ScreenCapture();
        private double qrMinWidth = 285d;
        private double qrMinHeight = 355d;

        /// <summary>
        /// The order matters: named elements exist only after InitializeComponent, collections are
        /// built before being bound, and InitMagicBox and InitWhiteBoardTool run before the view
        /// models are created.
        /// </summary>
        public DanmakuCurtain()
        {
            // Must come first; every named control used below (menuList, paperGrid, sendBtn and so
            // on) is created by this call.
            InitializeComponent();
            //语言转换
            LHO = this.Resources["LanguageHelper"] as LanguageHelper;
            // The "as" cast yields null if the resource is missing or of another type, and this
            // call would then throw NullReferenceException.
            LHO.SetLanguage(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
            ShowLanguageLabel(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
            //隐藏所有控件使应用面板没有虚影
            moocCanvas.Visibility = System.Windows.Visibility.Hidden;
            sendViewbox.Visibility = System.Windows.Visibility.Hidden;
            sendBtn.Visibility = System.Windows.Visibility.Hidden;
            countingViewbox.Visibility = System.Windows.Visibility.Hidden;
            callGrid.Visibility = System.Windows.Visibility.Hidden;
            sendBtn.IsChecked = false;
            //添加Item渲染完成的回调事件，有些定位需要在Item加载完毕后来做
            menuList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            // All seven lists share one StatusChanged handler, so that handler receives the
            // generator of whichever list changed as sender.
            slideList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            danmuList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            postList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            paperList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            timerList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            subjReList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            //初始化菜单集合
            menuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem("qrcode", "menuitem_qrcode", null, "showqrcode",true),
                new MenuItem("thumbnail", "menuitem_thumb", null, "showthumb",true),
                new MenuItem("sendpaper", "menuitem_paper", null, "showpaper", true),
                new MenuItem("ondanmu", "menuitem_danmuoff", null, "danmuon",true),
                new MenuItem("showdanmu", "menuitem_danmu", danmuGrid, "showdanmu",true),
                new MenuItem("showpost", "menuitem_post", postGrid, "showpost",true),
                new MenuItem("rollcall", "menuitem_call", callGrid, "rollingcall",true),
                new MenuItem("endshow", "menuitem_esc", null, "endshow",true)
            };
            //初始化贴吧工具条
            postToolItems = new ObservableCollection<ToolItem>
            {
                new ToolItem("toolnext","next"),
                new ToolItem("toolprevious","prev"),
                new ToolItem("toolenlarge","enlarge"),
                new ToolItem("toolnarrow","narrow"),
                new ToolItem("toolrotate","rotate"),
                new ToolItem("toolsendtoall","send")
            };
            //初始化主管题工具条
            subjToolItems = new ObservableCollection<ToolItem>
            {
                new ToolItem("toolenlarge","enlarge"),
                new ToolItem("toolnarrow","narrow"),
                new ToolItem("toolrotate","rotate"),
                new ToolItem("toolsendtoall","send")
            };
            // Dictionary.Add throws ArgumentException on a repeated key, so each TKey within
            // postToolItems, and likewise within subjToolItems, must be distinct.
            postToolDics = new Dictionary<string, ToolItem>();
            for (int i = 0; i < postToolItems.Count; i++)
            {
                postToolDics.Add(postToolItems[i].TKey, postToolItems[i]);
            }
            subjToolDics = new Dictionary<string, ToolItem>();
            for (int i = 0; i < subjToolItems.Count; i++)
            {
                subjToolDics.Add(subjToolItems[i].TKey, subjToolItems[i]);
            }
            // Its keys are the opposite pair of the "ondanmu" entry in menuItems.
            danmuSwitch = new MenuItem("offdanmu", "menuitem_danmuon", null, "danmuoff", true);
            pictextDic = new Dictionary<string, ToolItem>();
            pictextDic.Add("toolshowtext", new ToolItem("toolshowtext", "text"));
            pictextDic.Add("toolshowpic", new ToolItem("toolshowpic", "pic"));

            problemMenus = new List<MenuItem>
            {
               new MenuItem("sendproblem","fason",null,"sendproblem",false),
               new MenuItem("answerdetail","menu_n_detail",null,"showprobresult",false),
               new MenuItem("prolongtime","menu_n_prolong",null,"limitprolong",false),
               new MenuItem("endproblem","menu_n_end",null,"endproblem",false)
            };
            //初始化计时器集合
            probTimers = new List<ProblemTimerItem>
            {
                new ProblemTimerItem("","selecttime",TimeScale.UNDEFINE,RainData.Properties.Resources.timeselect,false),
                new ProblemTimerItem("","unlimit",TimeScale.UNDEFINE,RainData.Properties.Resources.counting,true),
                new ProblemTimerItem("30","unit_s",TimeScale.SECOND,null,true)
            };
            // Appends "1" to "5" with the minute unit after the three fixed entries, e.g. i = 3
            // gives the entry ("3", "unit_m", MINUTE).
            for (int i = 1; i <= 5; i++)
            {
                probTimers.Add(new ProblemTimerItem(i.ToString(), "unit_m", TimeScale.MINUTE, null, true));
            }
            sProbTimers = new List<ProblemTimerItem>
            {
                new ProblemTimerItem("","selecttime",TimeScale.UNDEFINE,RainData.Properties.Resources.timeselect,false),
                new ProblemTimerItem("","unlimit",TimeScale.UNDEFINE,RainData.Properties.Resources.counting,true),
                new ProblemTimerItem("1","unit_m",TimeScale.MINUTE,null,true),
                new ProblemTimerItem("3","unit_m",TimeScale.MINUTE,null,true),
                new ProblemTimerItem("5","unit_m",TimeScale.MINUTE,null,true),
                new ProblemTimerItem("10","unit_m",TimeScale.MINUTE,null,true),
                new ProblemTimerItem("15","unit_m",TimeScale.MINUTE,null,true),
                new ProblemTimerItem("20","unit_m",TimeScale.MINUTE,null,true)
            };
            //绑定集合到控件
            timerList.ItemsSource = probTimers;
            menuList.ItemsSource = menuItems;
            // Index 0 selects the "qrcode" menu item.
            menuList.SelectedIndex = 0;
            //初始化魔法盒
            InitMagicBox();
            //初始化画板工具箱
            InitWhiteBoardTool();
            //创建VM
            CVM = new ContainerVM();
            // The control and paperGrid share CVM; the other panels below get their own models,
            // which take precedence over the inherited CVM.
            this.DataContext = CVM;
            paperGrid.DataContext = CVM;
            CDVM = new CountDownVM();
            countDownPanel.DataContext = CDVM;
            countingPanel.DataContext = CDVM;
            PRVM = new PaperResVM();
            collectPanel.DataContext = PRVM;
            statusPanel.DataContext = PRVM;
            zCountPanel.DataContext = PRVM;
            noResPanel.DataContext = PRVM;
            pieChart.DataContext = PRVM;
            collectBtn.DataContext = PRVM;
            quizResSucGrid.DataContext = PRVM;
            quizResFailedGrid.DataContext = PRVM;
            // These view models come from the control's resources rather than being created here,
            // so they are the instances the XAML already references; any missing key makes the
            // next member access throw.
            PVM = this.Resources["PVM"] as PostVM;
            postGrid.DataContext = PVM;
            SRVM = this.Resources["SRVM"] as SubjReplyVM;
            subjQuesReplyGrid.DataContext = SRVM;
            replyGrid.DataContext = null;
            collectBtn.DataContext = null;
            SAVM = this.Resources["SAVM"] as ShowVM;
            // Both ShowDetail flags are copied once from the active user's PPT configuration when
            // the control is built.
            SAVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer;
            SDVM = this.Resources["SDVM"] as ShowVM;
            SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
            MCBVM = this.Resources["MCBVM"] as MagicBoxVM;
            DVM = new DanmuVM();
            danmuCGrid.DataContext = DVM;
            SCVM = new SendConfirmVM();
            sendCGrid.DataContext = SCVM;
            QVM = new QuizVM();
            paperpanel.DataContext = QVM;
            ColVM = this.Resources["ColVM"] as ColumnVM;
            Pen_VM = this.Resources["Pen_VM"] as PenVM;
            AppBVM = this.Resources["AppBVM"] as AppBtnVM;
            // Mouse capture starts off for the main app button.
            AppBVM.MouseCapture = false;
            TipVM = this.Resources["TipVM"] as TooltipVM;
            BSVM = this.Resources["BSVM"] as BoardStatusVM;
            BSVM.BoardChecked = false; //默认为false
            TaVM = this.Resources["TaVM"] as ToastVM;
            // The board-switch tooltip starts with its first text.
            TipVM.TipText = RainData.Properties.Resources.boardswitchtip1;
            //创建计时器实例
            doubtsUpdateTimer = new System.Threading.Timer(DoubtsUpdate_Tick, null, -1, -1);
            colChartUpdateTimer = new System.Threading.Timer(ColChartUpdate_Tick, null, -1, -1);
            synCountDownTimer = new System.Threading.Timer(SynCountDown_Tick, null, -1, -1);
            paperQuizTimer = new System.Threading.Timer(PaperQuizTimer_Tick, null, -1, -1);
            quizListTimer = new System.Threading.Timer(QuizListTimer_Tick, null, -1, -1);
            pieChartUpdateTimer = new System.Threading.Timer(PieChartUpdate_Tick, null, -1, -1);
            //ToastTimer指发送结果出来至超时消失为止
            popupTimer = new DispatcherTimer();
            // Ticks every second; with secCount starting at 2, PopupTimer_Tick hides the
            // send-confirmation grid on the second tick after Start.
            popupTimer.Interval = new TimeSpan(0, 0, 1);
            popupTimer.Tick += new EventHandler(PopupTimer_Tick);
            // Ticks after 2 seconds; ToastTimer_Tick stops it on that first tick, so it acts as a
            // one-shot delay.
            toastTimer = new DispatcherTimer();
            toastTimer.Interval = new TimeSpan(0, 0, 2);
            toastTimer.Tick += new EventHandler(ToastTimer_Tick);
            // DispatcherTimers tick on the UI thread and are not running until Start is called;
            // intervals are 300 ms for scroll and mask delays, 3 s for laser tip, button enable
            // and roll-call tip, 5 s for roll call, 1 s for ink sync.
            delayScrollTimer = new DispatcherTimer();
            delayScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            delayScrollTimer.Tick += new EventHandler(DelayScrollTimer_Tick);
            laserTipTimer = new DispatcherTimer();
            laserTipTimer.Interval = new TimeSpan(0, 0, 0, 3);
            laserTipTimer.Tick += new EventHandler(LaserTipTimer_Tick);
            BtnEnableTimer = new DispatcherTimer();
            BtnEnableTimer.Interval = new TimeSpan(0, 0, 0, 3);
            BtnEnableTimer.Tick += new EventHandler(BtnEnableTimer_Tick);
            RollCallTimer = new DispatcherTimer();
            RollCallTimer.Interval = new TimeSpan(0, 0, 0, 5);
            RollCallTimer.Tick += new EventHandler(RollCallTimer_Tick);
            RollCallTipTimer = new DispatcherTimer();
            RollCallTipTimer.Interval = new TimeSpan(0, 0, 0, 3);
            RollCallTipTimer.Tick += new EventHandler(RollCallTipTimer_Tick);
            delayMaskTimer = new DispatcherTimer();
            delayMaskTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            delayMaskTimer.Tick += new EventHandler(DelayMaskTimer_Tick);
            inkSyncTimer = new DispatcherTimer();
            inkSyncTimer.Interval = new TimeSpan(0, 0, 0, 1);
            inkSyncTimer.Tick += new EventHandler(InkSyncTimer_Tick);
            //绑定工具条集合至控件
            postToolList.ItemsSource = postToolItems;
            subjToolList.ItemsSource = subjToolItems;
        }

        /// <summary>
        /// Closes the magic box and places appBtn at Left = CVM.WidthScale - 68 and Top =
        /// (CVM.HeightScale - 68) / 2, then shows mCanvas; e.g. WidthScale 1920 and HeightScale
        /// 1080 give Left 1852 and Top 506.
        /// </summary>
        public void SetMagicBoxPos()
        {
            MCBVM.BoxOpen = false;
            Canvas.SetLeft(appBtn, CVM.WidthScale - 68);
            Canvas.SetTop(appBtn, (CVM.HeightScale - 68) / 2);
            mCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Re-applies localized texts after the selected language changes: first the helper's
        /// culture, then every item collection, then the side-bar button captions and the corner
        /// language label.
        /// </summary>
        public void SetLanguage()
        {
            // The whole body runs through Dispatcher.Invoke, so SetLanguage can be called from any
            // thread. Invoke blocks the caller until the UI thread has applied the new texts.
            this.Dispatcher.Invoke(new Action(() => {
            LHO.SetLanguage(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
            // Assigning each key to its own value leaves the value unchanged; any effect comes
            // only from the property setters running again after LHO has switched culture.
            for (int i = 0; i < menuItems.Count; i++)
            {
                menuItems[i].TKey = menuItems[i].TKey;
                menuItems[i].PKey = menuItems[i].PKey;
            }
            danmuSwitch.TKey = danmuSwitch.TKey;
            danmuSwitch.PKey = danmuSwitch.PKey;
            for (int i = 0; i < postToolItems.Count; i++)
            {
                postToolItems[i].TKey = postToolItems[i].TKey;
                postToolItems[i].PKey = postToolItems[i].PKey;
            }
            // pictextDic is walked by position with ElementAt; with its two entries the order does
            // not matter because every entry is processed the same way.
            for (int i = 0; i < pictextDic.Count; i++)
            {
                pictextDic.ElementAt(i).Value.TKey = pictextDic.ElementAt(i).Value.TKey;
                pictextDic.ElementAt(i).Value.PKey = pictextDic.ElementAt(i).Value.PKey;
            }
            for (int i = 0; i < subjToolItems.Count; i++)
            {
                subjToolItems[i].TKey = subjToolItems[i].TKey;
                subjToolItems[i].PKey = subjToolItems[i].PKey;
            }
            for (int i = 0; i < problemMenus.Count; i++)
            {
                problemMenus[i].TKey = problemMenus[i].TKey;
                problemMenus[i].PKey = problemMenus[i].PKey;
            }
            for (int i = 0; i < probTimers.Count; i++)
            {
                // Timer entries refresh their displayed Unit from UnitKey instead of the TKey/PKey
                // pair used by menus and tools.
                probTimers[i].Unit = probTimers[i].UnitKey;
            }
            for (int i = 0; i < sProbTimers.Count; i++)
            {
                sProbTimers[i].Unit = sProbTimers[i].UnitKey;
            }
            //侧边栏工具按钮文字气泡提示替换
            if (liveON)
            {
                LiveBtn.Text = RainData.Properties.Resources.turnofflive;
            }
            else
            {
                LiveBtn.Text = RainData.Properties.Resources.startonlive;
            }
            if (liveMute)
            {
                MuteBtn.Text = RainData.Properties.Resources.off_mute;
            }
            else
            {
                MuteBtn.Text = RainData.Properties.Resources.onmute;
            }
            // Danmu state is read from the active lesson, not from a field of this control.
            if (ThisAddIn.ActiveLesson.DanmuOn)
            {
                DanmuBtn.Text = RainData.Properties.Resources.offdanmu;
            }
            else
            {
                DanmuBtn.Text = RainData.Properties.Resources.ondanmu;
            }
            if (whiteBoardOpen)
            {
                WhiteBoardBtn.Text = RainData.Properties.Resources.offwhiteboards;
            }
            else
            {
                WhiteBoardBtn.Text = RainData.Properties.Resources.whiteboards;
            }
            // These three buttons have no on/off state, so their captions are set unconditionally.
            ScreenSBtn.Text = RainData.Properties.Resources.screensnap;
            QRCodeBtn.Text = RainData.Properties.Resources.qrcode;
            RandomCallBtn.Text = RainData.Properties.Resources.rollcall;
            //左下角按钮
            ShowLanguageLabel(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
            }));
        }

        /// <summary>
        /// Only "zh-Hans"/"zh-CN" and "en-US"/"en" are recognized; any other culture name leaves
        /// both labels exactly as they were.
        /// </summary>
        private void ShowLanguageLabel(string cultureName) {
            if(cultureName=="zh-Hans" || cultureName == "zh-CN") {
                enLabel.Visibility = Visibility.Hidden;
                chLabel.Visibility = Visibility.Visible;
            } else if(cultureName == "en-US" || cultureName == "en") {
                chLabel.Visibility = Visibility.Hidden;
                enLabel.Visibility = Visibility.Visible;
            }
        }
        #region 工具条发送气泡

        /// <summary>
        /// Countdown driven by popupTimer: first tick lowers secCount from 2 to 1 and shows 1
        /// through SCVM.SecondCount; second tick sees 1, stops the timer, hides sendCGrid and
        /// resets secCount to 2 so the next Start repeats the same two-tick sequence.
        /// </summary>
        private void PopupTimer_Tick(object sender, EventArgs e)
        {
            if (secCount == 1)
            {
                popupTimer.Stop();
                sendCGrid.Visibility = Visibility.Hidden;
                secCount = 2;
            }
            else
            {
                secCount--;
                SCVM.SecondCount = secCount;
            }
        }

        #endregion

        #region Toast自动消失计时器

        /// <summary>
        /// Stops the timer before hiding so the toast grid disappears once per Start, two seconds
        /// after it began.
        /// </summary>
        private void ToastTimer_Tick(object sender, EventArgs e)
        {
            toastTimer.Stop();
            sendToastGrid.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
