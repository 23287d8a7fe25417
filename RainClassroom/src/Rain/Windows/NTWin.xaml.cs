using System;
using System.Threading;
using System.Windows;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The overlay window over the slide show. It shows one of three pages as its Content: the
    /// DanmakuCurtain (RainPage.PAD), the lesson pad with the QR code (RainPage.QRCODE) or the
    /// shared view (RainPage.SHARED). App sets its bounds and shows, hides and activates it.
    /// </summary>
    public partial class NTWin : Window
    {
        /// <summary>
        /// The roll call stops once the slowed-down interval reaches this many milliseconds.
        /// </summary>
        private const int ROLLING_STOP_INTERVAL = 600;

        public DanmakuCurtain dc;
        public LessonPad p;
        public SharedView sv;

        public int SlideShowWndHandle { get; set; }
        public bool NeedToActiveSlideShowWnd { get; set; }
        public int ActivePageIndex { get; set; }

        public bool HasRainUSBDevice { get; private set; }
        public event EventHandler RainUSBDeviceChanged;

        /// <summary>
        /// Rolls the roll-call cards. The DanmakuCurtain starts it with its interval and stops it
        /// with Change(-1, -1).
        /// </summary>
        public System.Threading.Timer timerRolling;

        public NTWin()
        {
            InitializeComponent();
            dc = new DanmakuCurtain();
            dc.SetParent(this);
            p = new LessonPad();
            sv = new SharedView();
            timerRolling = new System.Threading.Timer(TimerRolling_Tick, null, Timeout.Infinite, Timeout.Infinite);
            this.Content = dc;
            ActivePageIndex = RainPage.PAD;
            this.Activated += NTWin_Activated;
            this.KeyDown += NTWin_KeyDown;
            this.Closed += NTWin_Closed;
        }

        /// <summary>
        /// Switches the page shown. No page has sub-pages, so index (-1 from every caller) is not
        /// used. With resetPos the page's own elements are placed again for the window size.
        /// Coming back to the DanmakuCurtain from another page hands the next activation of this
        /// window back to the slide show (NeedToActiveSlideShowWnd); the other pages keep focus.
        /// </summary>
        public void ShowWin(int page, int index, bool resetPos)
        {
            if (page == RainPage.QRCODE)
            {
                NeedToActiveSlideShowWnd = false;
                this.Content = p;
                p.IsActive = true;
                p.Visibility = Visibility.Visible;
                if (resetPos)
                {
                    p.AdjustComponent(this.Width, this.Height);
                }
            }
            else if (page == RainPage.SHARED)
            {
                NeedToActiveSlideShowWnd = false;
                this.Content = sv;
            }
            else
            {
                if (this.Content != dc)
                {
                    this.Content = dc;
                    NeedToActiveSlideShowWnd = true;
                }
                dc.SetMagicBoxPos(resetPos);
            }
            ActivePageIndex = page;
        }

        private void NTWin_Activated(object sender, EventArgs e)
        {
            if (NeedToActiveSlideShowWnd)
            {
                NeedToActiveSlideShowWnd = false;
                if (SlideShowWndHandle > 0)
                {
                    Globals.ThisAddIn.SlideShowWndActivate(SlideShowWndHandle);
                }
            }
        }

        public void HideTimeLimit()
        {
            dc.countingViewbox.Visibility = Visibility.Collapsed;
        }

        public void SetLange()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                dc.SetLange();
                p.SetLange();
            }));
        }

        public int GetStatusCode(string type)
        {
            return this.Dispatcher.Invoke(() => dc.GetStatusCode(type));
        }

        public void DoRainUSBDeviceChanged(bool hasDevice)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => DoRainUSBDeviceChanged(hasDevice)));
                return;
            }
            HasRainUSBDevice = hasDevice;
            if (RainUSBDeviceChanged != null)
            {
                RainUSBDeviceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One roll of the roll call. Once the server has picked a student, every roll lengthens
        /// the interval; when it reaches ROLLING_STOP_INTERVAL the picked card is shown and the
        /// rolling stops.
        /// </summary>
        private void TimerRolling_Tick(object state)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (dc.interval >= ROLLING_STOP_INTERVAL)
                    {
                        timerRolling.Change(Timeout.Infinite, Timeout.Infinite);
                        dc.SetCallStop();
                        dc.SetRollingBtn(false);
                    }
                    else
                    {
                        int interval = dc.interval;
                        dc.RollOne();
                        if (dc.interval != interval)
                        {
                            timerRolling.Change(dc.interval, dc.interval);
                        }
                    }
                }));
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.log("Roll call failed. " + e.ToString(), Rain.Conf.Config.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Arrow keys and Enter that no focused button or list took move through and choose in the
        /// overlay's lists and prompts while it is the page shown. Escape calls up the classroom
        /// menu while no panel is open; from a panel it goes back to the menu, from the menu it
        /// closes it.
        /// </summary>
        private void NTWin_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (this.Content == dc)
            {
                dc.DoKeyDown(e);
                if (!e.Handled && e.Key == System.Windows.Input.Key.Escape)
                {
                    bool handled = dc.CanMenuActive;
                    if (handled)
                    {
                        dc.ShowMenu();
                    }
                    else
                    {
                        dc.HideCurUIElement(ref handled, true);
                    }
                    e.Handled = handled;
                }
            }
        }

        /// <summary>
        /// The window closes with its lesson (or the program): the pen helper's server and the
        /// live end with it.
        /// </summary>
        private void NTWin_Closed(object sender, EventArgs e)
        {
            timerRolling.Dispose();
            dc.ClosePotServer();
            dc.CloseLive();
        }
    }
}
