/*
 * A WPF user control that builds its menus, tool lists, view models and timers in the constructor,
 * then keeps cached bitmaps and a floating button laid out as the control changes size. The
 * constructor runs in a fixed order: it sets the language, hides the secondary panels, hooks list
 * container events and builds the item collections. It then binds the lists, takes the view models
 * from XAML resources, and creates every timer stopped. The SizeChanged handler rescales each
 * entry in bitmapDict to the control's current size. SetMagicBoxPos places appBtn against the
 * right edge, centred vertically, using the scale values on the ContainerVM.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Controls;
using Rain.Controls.LoadingControl;
using Rain.Data;
using Rain.PieControls;
using RainClassroom.Lesson;
using RainClassroom.Pot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Rain
{
    /// <summary>
    /// Interaction logic for DanmakuCurtain.xaml
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        private ObservableCollection<MenuItem> menuItems;
        private ObservableCollection<ToolItem> postToolItems;
        private ObservableCollection<ToolItem> subjToolItems;
        private Dictionary<string, ToolItem> postToolDics;
        private Dictionary<string, ToolItem> subjToolDics;
        private List<MenuItem> problemMenus;
        /// <summary>
        /// Starts as an empty list, unlike the neighbouring collections, which are filled in the
        /// constructor.
        /// </summary>
        private List<MenuItem> sendProblemMenu = new List<MenuItem>();
        private MenuItem selectedMenu;
        private MenuItem danmuSwitch;
        private Dictionary<string, ToolItem> pictextDic;
        private const int MinuteMin = 1;
        private const int MinuteMax = 10;
        /// <summary>
        /// Choices for timerList: an entry with no value, an entry with no limit, then 30 seconds
        /// and 1 to 5 minutes.
        /// </summary>
        private List<ProblemTimerItem> probTimers;
        /// <summary>
        /// A second set of timer choices running from 1 to 20 minutes; the constructor binds only
        /// probTimers to timerList.
        /// </summary>
        private List<ProblemTimerItem> sProbTimers;
        public UIElement VisibleElement;
        public Selector CurList;

        public ContainerVM CVM;
        public CountDownVM CDVM;
        public PaperResVM PRVM;
        public PostVM PVM;
        public SubjReplyVM SRVM;
        public SendConfirmVM SCVM;
        public QuizVM QVM;
        public ShowVM SAVM;
        public ShowVM SDVM;
        public TooltipVM TipVM;
        public MagicBoxVM MCBVM;
        public DanmuVM DVM;
        public ColumnVM ColVM;
        public PenVM Pen_VM;
        public AppBtnVM AppBVM;
        public BoardStatusVM BSVM;
        public ToastVM TaVM;
        public TransformVM RCTVM;
        public LanguageHelper LHO;
        


        private SendDelegate SendMethod;
        private PaperQuizInfo PieChartInfo;
        /// <summary>
        /// System.Threading timers: their callbacks run on thread-pool threads, so any UI update
        /// made inside them has to go through the Dispatcher.
        /// </summary>
        private System.Threading.Timer doubtsUpdateTimer;
        private System.Threading.Timer colChartUpdateTimer;
        private System.Threading.Timer synCountDownTimer;
        private System.Threading.Timer pieChartUpdateTimer;
        private System.Threading.Timer paperQuizTimer;
        private System.Threading.Timer quizListTimer;
        private bool countTimerStarted = false;
        /// <summary>
        /// DispatcherTimers tick on the UI thread; each one is created in the constructor but is
        /// not started there.
        /// </summary>
        private DispatcherTimer toastTimer;
        private DispatcherTimer popupTimer;
        private DispatcherTimer delayScrollTimer;
        private DispatcherTimer laserTipTimer;
        private DispatcherTimer BtnEnableTimer;
        private DispatcherTimer RollCallTimer;
        private DispatcherTimer RollCallTipTimer;
        private DispatcherTimer delayMaskTimer;
        private int secCount = 2;
        private DispatcherTimer inkSyncTimer;

        private PicTextVM ptVM;
        private DanmakuManager dm;
        public int interval = 60;
        private readonly int IVAL = 60;
        private bool slowDown = false;

        private ObservableCollection<Slide> slides = new ObservableCollection<Slide>();
        private StudentInfo csi;
        private int? msgID = null;
        private long DT = 0;
        private Window parentWin = null;



        private List<System.Windows.Controls.Button> MOOCPlayBtns = new List<System.Windows.Controls.Button>();
      
        public Slide ProblemSlide = null;

        private Thread sendThread = null;

        private bool _magicBoxPosNeedInit = true;

        private Point? startPoint = null;
        private Point? curPoint = null;
        private Point? txtStartPoint = null;
        private Point? txtCurPoint = null;
        private Point? colStartPoint = null;
        private Point? colCurPoint = null;
        private DrawingAttributes dattribute = new DrawingAttributes();

        // 大咖秀
        bool SWndActive = true;
        readonly ScreenCaputre screenCaputre = new ScreenCaputre();
        private double qrMinWidth = 285;
        private double qrMinHeight = 355;

        /// <summary>
        /// Bitmaps keyed by an integer; DanmakuCurtain_SizeChanged redraws any of them whose size
        /// no longer matches the control's actual size.
        /// </summary>
        private Dictionary<int, System.Drawing.Bitmap> bitmapDict = new Dictionary<int, System.Drawing.Bitmap>();
        private bool canNewWhitePage = true;
        private ImageVButton LiveBtn;
        private ImageVButton DanmuBtn;
        private ImageVButton ScreenSBtn;
        private ImageVButton QRCodeBtn;
        private ImageVButton WhiteBoardBtn;
        private ImageVButton MuteBtn;
        private ImageVButton RandomCallBtn;
        private ObservableCollection<ImageVButton> btList;

        private bool liveON = false;
        private bool liveMute = false;
        private bool whiteBoardOpen = false;
        private Color eraseColor = Color.FromArgb(255, 255, 254, 253);
        private Color penColor = Color.FromArgb(255, 0, 0, 0);
        private int penWidth = 10;
        private Size? lastSize = null;
        private Label appTipLabel;
        private ToolTip appBtnTTip;

        private RainClassroom.Pot.PotServer _potServer = null;
        internal bool PotTrialEnd = false;

        // 直播
        private RainClassroom.LiveForm _LiveForm = null;

        private bool DragInProgress = false;
        private Point LastPoint;
        /// <summary>
        /// Starts at HitType.None, so no hit region is in effect until one is assigned.
        /// </summary>
        private HitType MouseHitType = DanmakuCurtain.HitType.None;

        private bool captured = false;

        private double x_shape;
        private double x_canvas;
        private double y_shape;
        private double y_canvas;
        private Point mouseDPos;
        private UIElement source;

        private PostJsonList _postJsonList = null;
        /// <summary>
        /// The float literal 1.0f widens to the double 1.0, which serves as the scale until
        /// ResetDPIScale runs on a size change.
        /// </summary>
        private double dpiScale = 1.0f;

        private System.Threading.Timer _cacheWBTimer = null;
        private long endDT = -1;
        private const int CACHEWBINTERVAL = 5000; // 缓存间隔毫秒数
        private const int PENCOLOR_RED = 0;
        private const int PENCOLOR_BLUE = 4;
        private const int PENCOLOR_BLACK = 6;

        private Dictionary<string, Cursor> cursorDict;
        private System.Drawing.Bitmap curBitmap;
        private long startDT;
        private bool _cacheRunning = false;

        public DanmakuCurtain()
        {
            InitializeComponent();
            // The 'as' cast yields null if the resource is missing or has another type, and the
            // next line would then throw NullReferenceException, so the XAML must define
            // LanguageHelper.
            LHO = this.Resources["LanguageHelper"] as LanguageHelper;
            LHO.SetLanguage(RainClassroom.Globals.ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);


            // LangeReOrder gets the same culture name that was just passed to SetLanguage.
            LangeReOrder(RainClassroom.Globals.ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);

            // Hidden keeps these elements' layout space while Collapsed, used for callGrid, gives
            // it up, so only callGrid takes no room in the layout until it is shown.
            moocCanvas.Visibility = Visibility.Hidden;
            sendViewbox.Visibility = Visibility.Hidden;
            sendBtn.Visibility = Visibility.Hidden;
            countingViewbox.Visibility = Visibility.Hidden;
            callGrid.Visibility = Visibility.Collapsed;
            sendBtn.IsChecked = false;


            // All seven lists share one StatusChanged handler, which is called as each list's
            // generator changes state, for example when item containers have been generated.
            menuList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            slideList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            danmuList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            postList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            paperList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            timerList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            subjReList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;

            // Eight entries; only danmuGrid, postGrid and callGrid are attached as the third
            // argument, the rest pass null, and every entry ends with true.
            menuItems = new ObservableCollection<MenuItem> { new MenuItem("qrcode", "menuitem_qrcode", null, "showqrcode", true),//"最新二维码" 
                                                            new MenuItem("thumbnail", "menuitem_thumb", null, "showthumb", true), //"全部缩略图"
                                                            new MenuItem("sendpaper", "menuitem_paper", null, "showpaper", true), //所有试卷
                                                            new MenuItem("ondanmu", "menuitem_danmuoff", null, "danmuon", true), //"所有弹幕"
                                                            new MenuItem("showdanmu", "menuitem_danmu", danmuGrid, "showdanmu",true), //"查看弹幕"
                                                            new MenuItem("showpost", "menuitem_post", postGrid,"showpost",true), //"全部随手贴"
                                                            new MenuItem("rollcall", "menuitem_call", callGrid,"rollingcall",true), //全班点名
                                                            new MenuItem("endshow", "menuitem_esc", null,"endshow",true)}; //结束大咖秀
            postToolItems = new ObservableCollection<ToolItem> { new ToolItem("toolnext", "next"),
                                                                 new ToolItem("toolprevious", "prev"),
                                                                 new ToolItem("toolenlarge", "enlarge"),
                                                                 new ToolItem("toolnarrow", "narrow"),
                                                                 new ToolItem("toolrotate", "rotate"),
                                                                 new ToolItem("toolsendtoall", "send")};
            subjToolItems = new ObservableCollection<ToolItem> { new ToolItem("toolnext", "next"),
                                                                 new ToolItem("toolprevious", "prev"),
                                                                 new ToolItem("toolenlarge", "enlarge"),
                                                                 new ToolItem("toolnarrow", "narrow"),
                                                                 new ToolItem("toolrotate", "rotate"),
                                                                 new ToolItem("toolsendtoall", "send")};

            // Both lookups are keyed by each item's TKey; Dictionary.Add throws ArgumentException
            // on a repeated key, so the TKey values inside each tool list must be distinct.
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

            // Built outside menuItems; its key and action strings are the off/on counterparts of
            // the fourth menuItems entry, which uses "ondanmu" and "danmuon".
            danmuSwitch = new MenuItem("offdanmu", "menuitem_danmuon", null, "danmuoff", true);

            pictextDic = new Dictionary<string, ToolItem> { { "toolshowtext", new ToolItem("toolshowtext", "text") }, { "toolshowpic", new ToolItem("toolshowpic", "pic") } };
            // Four entries, each ending with false where every menuItems entry ends with true.
            problemMenus = new List<MenuItem> { new MenuItem("sendproblem", "fason", null, "sendproblem", false), //发布问题
                                                new MenuItem("answerdetail", "menu_n_detail", null,"showprobresult",false), //查看答题
                                                new MenuItem("prolongtime", "menu_n_prolong", null,"limitprolong",false), //延长时间
                                                new MenuItem("endproblem", "menu_n_end", null,"endproblem",false)};//结束问题

            // Only the first entry passes false as its last argument; the first two pass an empty
            // value with TimeScale.UNDEFINE and an image, and the rest pair a count with a unit
            // key and no image.
            probTimers = new List<ProblemTimerItem>{new ProblemTimerItem("", "selecttime", TimeScale.UNDEFINE, RainData.Properties.Resources.timeselect,false), //00:00:00
                                                    new ProblemTimerItem("", "unlimit", TimeScale.UNDEFINE, RainData.Properties.Resources.counting,true), //无限制,
                                                    new ProblemTimerItem("30", "unit_s", TimeScale.SECOND, null,true),
                                                    new ProblemTimerItem("1", "unit_m", TimeScale.MINUTE, null,true),
                                                    new ProblemTimerItem("2", "unit_m", TimeScale.MINUTE, null,true),
                                                    new ProblemTimerItem("3", "unit_m", TimeScale.MINUTE, null,true),
                                                    new ProblemTimerItem("4", "unit_m", TimeScale.MINUTE, null,true),
                                                    new ProblemTimerItem("5", "unit_m", TimeScale.MINUTE, null,true)}; //分钟 
            
            sProbTimers = new List<ProblemTimerItem> {new ProblemTimerItem("", "selecttime", TimeScale.UNDEFINE, RainData.Properties.Resources.timeselect, false), //00:00:00
                                                        new ProblemTimerItem("", "unlimit", TimeScale.UNDEFINE, RainData.Properties.Resources.counting, true), //无限制
                                                        new ProblemTimerItem("1", "unit_m", TimeScale.MINUTE, null, true),
                                                        new ProblemTimerItem("3", "unit_m", TimeScale.MINUTE, null, true),
                                                        new ProblemTimerItem("5", "unit_m", TimeScale.MINUTE, null, true),
                                                        new ProblemTimerItem("10", "unit_m", TimeScale.MINUTE, null, true),
                                                        new ProblemTimerItem("15", "unit_m", TimeScale.MINUTE, null, true),
                                                        new ProblemTimerItem("20","unit_m", TimeScale.MINUTE, null, true)}; //分钟
            
            // ItemsSource is set before SelectedIndex, because selecting index 0 on an empty list
            // would select nothing; here it selects the first entry, "qrcode".
            timerList.ItemsSource = probTimers;
            menuList.ItemsSource = menuItems;
            menuList.SelectedIndex = 0;

            InitMagicBox();
            InitWhiteBoardTool();
            curPage.MouseLeftButtonUp += this.CanvasStrokes_MouseLeftButtonUp;
            curPage.MouseLeftButtonDown += this.CanvasStrokes_MouseLeftButtonDown;
            curPage.PreviewMouseLeftButtonDown += CanvasStrokes_PreviewMouseLeftButtonDown;
            // Setting this.DataContext lets descendants inherit CVM unless they override it, and
            // paperGrid is also given CVM directly.
            CVM = new ContainerVM();
            this.DataContext = CVM;
            paperGrid.DataContext = CVM; //resize

            CDVM = new CountDownVM();
            countDownPanel.DataContext = CDVM;
            countingPanel.DataContext = CDVM;
            PRVM = new PaperResVM();
            collectPanel.DataContext = PRVM; //统计图
            statusPanel.DataContext = PRVM; //无人答题
            zCountPanel.DataContext = PRVM; //等待倒计时
            noResPanel.DataContext = PRVM;
            pieChart.DataContext = PRVM;
            collectBtn.DataContext = PRVM;
            quizResSucGrid.DataContext = PRVM;
            quizResFailedGrid.DataContext = PRVM;

            //随手贴
            PVM = this.Resources["PVM"] as PostVM;
            postGrid.DataContext = PVM;
            SRVM = this.Resources["SRVM"] as SubjReplyVM;
            subjQuesReplyGrid.DataContext = SRVM;
            replyGrid.DataContext = null;
            // This runs after collectBtn was given PRVM above, so the button ends the constructor
            // with no DataContext.
            collectBtn.DataContext = null;
            SAVM = this.Resources["SAVM"] as ShowVM;
            SAVM.ShowDetail = RainClassroom.Globals.ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer;

            SDVM = this.Resources["SDVM"] as ShowVM;
            SDVM.ShowDetail = RainClassroom.Globals.ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;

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
            AppBVM.MouseCapture = false;
            TipVM = this.Resources["TipVM"] as TooltipVM;
            BSVM = this.Resources["BSVM"] as BoardStatusVM;
            BSVM.BoardChecked = false;
            TaVM = this.Resources["TaVM"] as ToastVM;
            RCTVM = this.Resources["RCTVM"] as TransformVM;
            TipVM.TipText = RainData.Properties.Resources.boardswitchtip1;
            // A due time and a period of Timeout.Infinite create each timer stopped; a later
            // Timer.Change call is needed before any callback runs.
            doubtsUpdateTimer = new System.Threading.Timer(DoubtsUpdate_Tick, null, Timeout.Infinite,
                                                                                     Timeout.Infinite);

            colChartUpdateTimer = new System.Threading.Timer(ColChartUpdate_Tick, null, Timeout.Infinite,
                                                                                        Timeout.Infinite);

            synCountDownTimer = new System.Threading.Timer(SynCountDown_Tick, null, Timeout.Infinite,
                                                                                     Timeout.Infinite);

            paperQuizTimer = new System.Threading.Timer(PaperQuizTimer_Tick, null, Timeout.Infinite,
                                                                                   Timeout.Infinite);

            quizListTimer = new System.Threading.Timer(QuizListTimer_Tick, null, Timeout.Infinite,
                                                                                 Timeout.Infinite);

            pieChartUpdateTimer = new System.Threading.Timer(PieChartUpdate_Tick, null, Timeout.Infinite,
                                                                                        Timeout.Infinite);

            // TimeSpan(0, 0, 1) is read as hours, minutes, seconds, giving 1 second; the
            // four-argument form used below is days, hours, minutes, seconds, so (0, 0, 0, 3)
            // gives 3 seconds.
            popupTimer = new DispatcherTimer();
            popupTimer.Interval = new TimeSpan(0, 0, 1);
            popupTimer.Tick += PopupTimer_Tick;

            toastTimer = new DispatcherTimer();
            toastTimer.Interval = new TimeSpan(0, 0, 2);
            toastTimer.Tick += ToastTimer_Tick;

            // TimeSpan(0, 0, 0, 0, 300) adds milliseconds, giving 300 ms; delayMaskTimer uses the
            // same short delay.
            delayScrollTimer = new DispatcherTimer();
            delayScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            delayScrollTimer.Tick += DelayScrollTimer_Tick;

            laserTipTimer = new DispatcherTimer();
            laserTipTimer.Interval = new TimeSpan(0, 0, 0, 3);
            laserTipTimer.Tick += LaserTipTimer_Tick;

            BtnEnableTimer = new DispatcherTimer();
            BtnEnableTimer.Interval = new TimeSpan(0, 0, 0, 3);
            BtnEnableTimer.Tick += BtnEnableTimer_Tick;

            // At 5 seconds this is the longest interval among these DispatcherTimers; the others
            // run at 300 ms, 1 s, 2 s or 3 s.
            RollCallTimer = new DispatcherTimer();
            RollCallTimer.Interval = new TimeSpan(0, 0, 0, 5);
            RollCallTimer.Tick += RollCallTimer_Tick;

            RollCallTipTimer = new DispatcherTimer();
            RollCallTipTimer.Interval = new TimeSpan(0, 0, 0, 3);
            RollCallTipTimer.Tick += RollCallTipTimer_Tick;

            delayMaskTimer = new DispatcherTimer();
            delayMaskTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            delayMaskTimer.Tick += DelayMaskTimer_Tick;

            inkSyncTimer = new DispatcherTimer();
            inkSyncTimer.Interval = new TimeSpan(0, 0, 0, 1);
            inkSyncTimer.Tick += InkSyncTimer_Tick;

            postToolList.ItemsSource = postToolItems;
            subjToolList.ItemsSource = subjToolItems;
            // Subscribed last, after bitmapDict and the view models exist, so the handler never
            // sees fields that are still unset.
            this.SizeChanged += DanmakuCurtain_SizeChanged;
        }

        private void DanmakuCurtain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ResetDPIScale runs before the loop, so the scale is updated before any bitmap is
            // compared.
            ResetDPIScale();
            // The loop copies the keys with ToList because writing through the indexer during a
            // plain Keys enumeration would invalidate the enumerator and throw.
            foreach (int key in bitmapDict.Keys.ToList())
            {
                System.Drawing.Bitmap bitmap = bitmapDict[key];
                // A gap of up to 1 unit is tolerated: at an ActualWidth of 1280.6, a 1280-wide
                // bitmap is kept; at 1280 against a 1920 x 1080 bitmap, it is redrawn.
                bool widthDiffers = Math.Abs(this.ActualWidth - bitmap.Width) > 1;
                bool heightDiffers = Math.Abs(this.ActualHeight - bitmap.Height) > 1;
                if (widthDiffers || heightDiffers)
                {
                    // The (int) cast truncates, so an ActualWidth of 1280.6 asks for a
                    // 1280-pixel-wide image; the old bitmap object is simply replaced in the
                    // dictionary.
                    bitmapDict[key] = ImageUtils.DrawImageS(bitmap, (int)this.ActualWidth, (int)this.ActualHeight);
                }
            }
        }

        /// <summary>
        /// With the default always = true the button is repositioned on every call; with false it
        /// is placed only while _magicBoxPosNeedInit is still true, which means only on the first
        /// such call.
        /// </summary>
        public void SetMagicBoxPos(bool always = true)
        {
            if (always || _magicBoxPosNeedInit)
            {
                // The box is closed each time the button is moved, so a reposition never leaves it
                // open at the old place.
                MCBVM.BoxOpen = false;
                // The button sits 68 units in from the right edge and is centred vertically: for
                // WidthScale 1000 and HeightScale 600, Left is 932 and Top is (600 - 68) / 2 =
                // 266.
                Canvas.SetLeft(appBtn, CVM.WidthScale - 68);
                Canvas.SetTop(appBtn, (CVM.HeightScale - 68) / 2);
                mCanvas.Visibility = Visibility.Visible;
                // Clearing the flag makes later calls with always = false do nothing, while calls
                // with always = true still reposition the button.
                _magicBoxPosNeedInit = false;
            }
        }
    }
}
