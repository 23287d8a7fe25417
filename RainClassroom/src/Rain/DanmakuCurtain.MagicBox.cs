/*
 * Builds the floating app button's pop-up menu of image buttons and runs each button's action:
 * live streaming and mute, danmaku on/off, screen capture and sharing, the QR code panel, the
 * whiteboard with its pot engine, and random roll call. InitMagicBox must run first, because it
 * creates the buttons, subscribes to the screen-capture events and binds btList to boxList. Most
 * handlers first close the menu through MCBVM.BoxOpen, then update the shared flags liveON,
 * liveMute, whiteBoardOpen or SWndActive, and then usually hand focus back to the slide show
 * through ActiveSlideShowWnd. The mouse handlers drag and edge-snap the app button, and drag or
 * corner-resize the QR code panel inside CVM.WidthScale and CVM.HeightScale.
 */
using Newtonsoft.Json;
using Rain;
using Rain.Conf;
using Rain.Data;
using Rain.Extensions;
using RainClassroom;
using RainClassroom.Lesson;
using RainClassroom.Pot;
using RainClassroom.Problem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Properties = RainData.Properties;
using SysForm = System.Windows.Forms;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        public void InitMagicBox()
        {
            // A finished capture goes to OnScreenCaputred, which saves, uploads and shares the
            // image; a cancelled one only restores the canvas and focus.
            screenCaputre.ScreenCaputred += OnScreenCaputred;
            screenCaputre.ScreenCaputreCancelled += OnScreenCaputreCancelled;

            // Every menu button uses these sizes: 72 high, 62 wide, 12-point text and a 38-high
            // image.
            double btHeight = 72,
            btWidth = 62,
            btFSize = 12,
            image_Height = 38;

            // The app button's tooltip is a white label with 24 units of horizontal margin, shown
            // 9 units below the pointer.
            appTipLabel = new Label
            {
                Margin = new Thickness(24, 0, 24, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.White),
                Content = Properties.Resources.appbtntip,
                FontSize = 14
            };
            appBtnTTip = new ToolTip();
            appBtnTTip.VerticalOffset = 9;
            appBtnTTip.Content = appTipLabel;
            appBtn.ToolTip = appBtnTTip; 

            // All button captions share this one brush.
            Brush textBrush = new SolidColorBrush(Colors.White);
            // LiveBtn starts in its "start live" state, and SwitchLiveStatus swaps its text and
            // image when live starts or stops.
            LiveBtn = new ImageVButton
            {
                Text = Properties.Resources.startonlive,
                Image = Properties.Resources.bonlive.BitmapToImageSource(),
                Height = btHeight,
                Width = btWidth,
                FontSize = btFSize,
                FontColor = textBrush,
                ImageHeight = image_Height
            };
            DanmuBtn = new ImageVButton
            {
                Text = Properties.Resources.ondanmu,
                Image = Properties.Resources.ondmu.BitmapToImageSource(),
                Height = btHeight,
                Width = btWidth,
                FontSize = btFSize,
                FontColor = textBrush,
                ImageHeight = image_Height
            };
            ScreenSBtn = new ImageVButton
            {
                Text = Properties.Resources.screensnap,
                Image = Properties.Resources.screenshot.BitmapToImageSource(),
                Height = btHeight,
                Width = btWidth,
                FontSize = btFSize,
                FontColor = textBrush,
                ImageHeight = image_Height
            };
            QRCodeBtn = new ImageVButton
            {
                Text =Properties.Resources.qrcode,
                Image = Properties.Resources.qr_code.BitmapToImageSource(),
                Height = btHeight,
                Width = btWidth,
                FontSize = btFSize,
                FontColor = textBrush,
                ImageHeight = image_Height
            };
            WhiteBoardBtn = new ImageVButton
            {
                Text = Properties.Resources.whiteboards ,
                Image = Properties.Resources.whiteboard.BitmapToImageSource(),
                Height = btHeight,
                Width = btWidth,
                FontSize = btFSize,
                FontColor = textBrush,
                ImageHeight = image_Height
            };
            // MuteBtn is built here but not put into btList; SwitchLiveStatus inserts it at the
            // front when live starts and removes it when live stops.
            MuteBtn = new ImageVButton
            {
                Text = Properties.Resources.onmute,
                Image = Properties.Resources.mute.BitmapToImageSource(),
                Height = btHeight,
                Width = btWidth,
                FontSize = btFSize,
                FontColor = textBrush,
                ImageHeight = image_Height
            };
            RandomCallBtn = new ImageVButton
            {
                Text = Properties.Resources.rollcall,
                Image = Properties.Resources.r_rollcall.BitmapToImageSource(),
                Height = btHeight,
                Width = btWidth,
                FontSize = btFSize,
                FontColor = textBrush,
                ImageHeight = image_Height
            };


            // The order of these Add calls is the menu order. WhiteBoardBtn joins only when the
            // whiteboard is supported, and InitPotEngine checks that membership.
            btList = new ObservableCollection<ImageVButton>();
            btList.Add(LiveBtn);
            btList.Add(DanmuBtn);
            btList.Add(ScreenSBtn);
            btList.Add(QRCodeBtn);
            if (FuncStatus.IsWhiteBoardSupported) btList.Add(WhiteBoardBtn);
            btList.Add(RandomCallBtn);


            LiveBtn.Click += LiveBtn_Click;
            MuteBtn.Click += LiveMuteBtn_Click;
            DanmuBtn.Click += DanmuBtn_Click;
            ScreenSBtn.Click += ScreenSBtn_Click;
            QRCodeBtn.Click += QRCodeBtn_Click;
            // The whiteboard handler is attached even when WhiteBoardBtn is left out of the menu.
            WhiteBoardBtn.Click += WhiteBoardBtn_Click;
            RandomCallBtn.Click += RandomCallBtn_Click;

            // btList is observable, so the later Insert and Remove of MuteBtn update the menu
            // without binding it again.
            boxList.ItemsSource = btList;
            // Passing true for handledEventsToo lets the drag handlers see mouse events that the
            // Button has already marked handled while it processes its own click.
            appBtn.AddHandler(MouseLeftButtonDownEvent,
                              new MouseButtonEventHandler(MagicBox_MouseLeftButtonDown),
                              true);
            appBtn.AddHandler(MouseMoveEvent,
                              new MouseEventHandler(MagicBox_MouseMove),
                              true);
            appBtn.AddHandler(MouseLeftButtonUpEvent,
                              new MouseButtonEventHandler(MagicBox_MouseLeftButtonUp),
                              true);

        }

        void RandomCallBtn_Click(object sender, RoutedEventArgs e)
        {
            // With SWndActive false, QRCodePanelClose_Click and AppVisibleChanged no longer pull
            // focus back to the slide show while the roll call is up.
            SWndActive = false;
            MCBVM.BoxOpen = false;
            ShowRollCallReady(Globals.ThisAddIn.Participations.Count);
            return;
        }

        /// <summary>
        /// Location 1 shows the tip at the top, 2 in the centre and 3 at the bottom; any other
        /// value leaves all three flags false but still shows the toast grid and starts toastTimer.
        /// </summary>
        void ShowToast(string text, int location)
        {
            // The work is marshalled to the UI thread because SendScreenShot calls this from the
            // upload thread.
            Dispatcher.Invoke((Action)delegate ()
            {
                // All three position flags are cleared before one is set, so at most one of them
                // is true.
                TaVM.TipText = text;
                TaVM.TopTip = false;
                TaVM.CenterTip = false;
                TaVM.BottomTip = false;
                switch (location)
                {
                    case 1:
                        TaVM.TopTip = true; break;
                    case 2:
                        TaVM.CenterTip = true; break;
                    case 3:
                        TaVM.BottomTip = true; break;
                }
                sendToastGrid.Visibility = Visibility.Visible;
                toastTimer.Start();
            });
        }

        void OnScreenCaputreCancelled(object sender, EventArgs e)
        {
            // ScreenSBtn_Click may have hidden mCanvas, so both capture outcomes make it visible
            // again and then restore focus to the slide show.
            MCBVM.BoxOpen = false;
            mCanvas.Visibility = Visibility.Visible;
            Focus();

            SWndActive = true;
            ActiveSlideShowWnd();
        }

        void OnScreenCaputred(object sender, ScreenCaputredEventArgs e)
        {
            // lastSize keeps the pixel size of the latest capture.
            lastSize = new Size(e.Bmp.Width, e.Bmp.Height);
            MCBVM.BoxOpen = false;
            mCanvas.Visibility = Visibility.Visible;

            var bmp = e.Bmp;
            // The bitmap is saved as a JPEG under a new GUID name in a temporary directory, which
            // gives the upload a file path that does not clash with earlier captures.
            string temDir = Utils.GetTemporaryDirectory();
            string file = Guid.NewGuid().ToString() + ".jpg";
            string path = System.IO.Path.Combine(temDir, file);
            bmp.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);

            // Upload and sharing run on their own thread so the UI does not wait. A null or empty
            // URL means nothing is posted and no toast appears.
            Thread thread = new Thread(() =>
            {
                string url = Utils.UploadImage(path);
                if (!String.IsNullOrEmpty(url)) { SendScreenShot(url); }
            });

            // The slide show is made active again before the upload thread starts.
            SWndActive = true;
            ActiveSlideShowWnd();
            thread.Start();
        }

        void SendScreenShot(string url)
        {
            // Posts the user ID, auth token, culture, lesson ID and uploaded URL with show_prompt
            // false. Only an OK result shows the centred "send success" toast; any other result
            // shows nothing here.
            var user = Globals.ThisAddIn.ActiveUser;
            var res = Utils.PostJSON("/api/lesson/file_sharing/share_screenshot",
                new { user_id = user.UserID, auth = user.Auth, version = "1.3", culture = ResourcesManager.CurrentUsedCultureName, lesson_id = Globals.ThisAddIn.ActiveLesson.ID, file_url = url },
                time_out: 100000, show_prompt: false);
            if (res.OK)
            {
                ShowToast(Properties.Resources.sendsuccess , 2);
            }
        }

        internal void PotServerApplySetings()
        {
            // Settings are forwarded only when a pot server exists, and any exception from
            // ApplySettings is swallowed.
            if (_potServer != null)
            {
                try { _potServer.ApplySettings(); } catch { }
            }
        }

        internal void WhiteBoardBtn_Click(object sender, RoutedEventArgs e)
        {
            // When the board is visible and the current page has strokes, that page is cached as
            // an image before the toggle. A failure is logged at Error level and the toggle still
            // goes on.
            if (WhiteBoardVisible)
            {
                try
                {
                    if (curPage.Strokes.Count > 0)
                    {
                        CacheToImage(curPage);
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("CacheToImage for new WhiteBoard Failed. " + ex.ToString(), Config.LogLevel.Error);
                }
            }

            MCBVM.BoxOpen = false;
            // SwitchBoardStatus flips whiteBoardOpen and the button's label, and the branch below
            // reads the new value.
            SwitchBoardStatus(!whiteBoardOpen);
            if (whiteBoardOpen)
            {
                boardGrid.Visibility = Visibility.Visible;

                // An empty bitmapDict means no page exists yet, so the pen button gets its pen_m
                // image.
                if (bitmapDict.Count == 0)
                { penBtn.Background = new ImageBrush(Properties.Resources.pen_m.BitmapToImageSource()); }

                // WhiteBoard_TryGoToEnd yields a page number. If bitmapDict already has that page
                // it is reused; otherwise NewWhitePage is tried, and because of the short-circuit
                // it runs only when the page is missing.
                int _newNum = WhiteBoard_TryGoToEnd(true);

                if (bitmapDict.ContainsKey(_newNum) || NewWhitePage())
                {
                    // The cache timer is created once, disabled, and each time the board opens its
                    // due time and period are set to CACHEWBINTERVAL, which restarts the periodic
                    // CacheWBTimer_Ticks.
                    if (_cacheWBTimer == null)
                        _cacheWBTimer = new Timer(CacheWBTimer_Ticks, null, Timeout.Infinite, Timeout.Infinite);
                    _cacheWBTimer.Change(CACHEWBINTERVAL, CACHEWBINTERVAL);
                    // PostJsonList is created only when needed; ClosePotServer disposes it and
                    // sets it back to null.
                    if (_postJsonList == null) _postJsonList = new PostJsonList();
                    InitPotEngine(true);
                }
                else
                {
                    // When no page could be reached or created, a bottom toast is shown, the board
                    // is hidden and the status is reverted, so whiteBoardOpen is false again and
                    // the button offers to open the board.
                    ShowToast(Properties.Resources.boardnewfailed, 3);

                    boardGrid.Visibility = Visibility.Hidden;
                    SwitchBoardStatus(false);

                    ActiveSlideShowWnd();
                }
            }
            else
            {
                // Closing hides the board grid and returns focus to the slide show.
                boardGrid.Visibility = Visibility.Hidden;
                ActiveSlideShowWnd();
            }
        }

        /// <summary>
        /// 初始化投屏引擎。
        /// </summary>
        internal bool InitPotEngine(bool showPrompt)
        {
            // The pot engine runs only when it is supported and the whiteboard button is in the
            // menu list. InitMagicBox adds WhiteBoardBtn to btList only where the whiteboard is
            // supported.
            if (PotHelper.IsPotSupported && btList != null && btList.Contains(WhiteBoardBtn))
            {
                // A new PotServer is built and initialized when none exists or the current one
                // reports it is not working; a working server only has its client initialized
                // again. The method returns true in both cases.
                if (_potServer == null || !_potServer.ServerWorking)
                {
                    _potServer = new PotServer(this);
                    _potServer.Initialize();                    
                }
                else
                {
                    _potServer.InitPotClient();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each object is disposed and its field set to null. If Dispose throws, the exception is
        /// swallowed and the field keeps its reference, because the null assignment sits inside the
        /// try.
        /// </summary>
        internal void ClosePotServer()
        {
            if (_potServer != null)
            {
                try
                {
                    _potServer.Dispose();
                    _potServer = null;
                }
                catch { }
            }

            if (_postJsonList != null)
            {
                try
                {
                    _postJsonList.Dispose();
                    _postJsonList = null;
                }
                catch { }
            }
        }

        void QRCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            // The zoom button on the QR panel is shown only when an active presentation exists.
            SetQRCodePanel(Globals.ThisAddIn.ActivePres != null);
        }

        void ScreenSBtn_Click(object sender, RoutedEventArgs e)
        {
            SWndActive = false;
            MCBVM.BoxOpen = false;
            // mCanvas is hidden unless the whiteboard grid is visible. Both capture outcomes make
            // it visible again after delayMaskTimer has been started.
            if (boardGrid.Visibility != Visibility.Visible)
            { mCanvas.Visibility = Visibility.Hidden; }
            delayMaskTimer.Start();
            return;
        }

        void DanmuBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            // The toggle follows the lesson's current DanmuOn value: the add-in is told with
            // sendMessage true, and DanmuSwitch updates this control.
            if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
            {
                Globals.ThisAddIn.TurnOnDanmu(false, sendMessage: true);
                DanmuSwitch(false);
                return;
            }

            Globals.ThisAddIn.TurnOnDanmu(true, sendMessage: true);
            DanmuSwitch(true);
        }


        /// <summary>
        /// Turning live on sets the status icon and caption, shows them, turns LiveBtn into "turn
        /// off live" and puts MuteBtn first in the menu. Turning it off hides the status caption,
        /// restores LiveBtn and removes MuteBtn.
        /// </summary>
        void SwitchLiveStatus(bool liveOn)
        {
            liveON = liveOn;
            if (liveON)
            {
                MCBVM.IconImage = Properties.Resources.onlive.BitmapToImageSource();
                MCBVM.Content = Properties.Resources.on_live;
                MCBVM.ShowContent = true;
                LiveBtn.Text = Properties.Resources.turnofflive;
                LiveBtn.Image = Properties.Resources.offlive.BitmapToImageSource();
                btList.Insert(0, MuteBtn);
            }
            else
            {
                MCBVM.ShowContent = false;
                LiveBtn.Text = Properties.Resources.startonlive;
                LiveBtn.Image = Properties.Resources.bonlive.BitmapToImageSource();
                btList.Remove(MuteBtn);
            }
            return;
        }

        /// <summary>
        /// Both branches leave ShowContent true. Muting shows the live-mute icon and caption and
        /// offers "off mute"; unmuting returns to the live icon and the "on mute" button.
        /// </summary>
        void SwitchMuteStatus(bool mute)
        {
            liveMute = mute;
            if (liveMute)
            {
                MCBVM.IconImage = Properties.Resources.livemute.BitmapToImageSource();
                MCBVM.Content = Properties.Resources.live_mute;
                MCBVM.ShowContent = true;
                MuteBtn.Text = Properties.Resources.off_mute;
                MuteBtn.Image = Properties.Resources.offmute.BitmapToImageSource();
            }
            else
            {
                MCBVM.IconImage = Properties.Resources.onlive.BitmapToImageSource();
                MCBVM.Content = Properties.Resources.on_live;
                MCBVM.ShowContent = true;
                MuteBtn.Text = Properties.Resources.onmute;
                MuteBtn.Image = Properties.Resources.mute.BitmapToImageSource();
            }
            return;
        }

        /// <summary>
        /// Only whiteBoardOpen and the button's text and image change here; the board grid's
        /// visibility is set by the callers.
        /// </summary>
        void SwitchBoardStatus(bool open)
        {
            whiteBoardOpen = open;
            if (open)
            {
                WhiteBoardBtn.Text = Properties.Resources.offwhiteboards;
                WhiteBoardBtn.Image = Properties.Resources.offwhiteboard.BitmapToImageSource();
            }
            else
            {
                WhiteBoardBtn.Text = Properties.Resources.whiteboards;
                WhiteBoardBtn.Image = Properties.Resources.whiteboard.BitmapToImageSource();
            }
            return;
        }

        /// <summary>
        /// When live is off, LiveForm runs as a modal dialog on the UI thread. It is shown only if
        /// CheckPermission passes, and only DialogResult.Yes sets liveON; any other result drops
        /// the form. When live is on, the form's CloseLive must return true before the status
        /// reverts.
        /// </summary>
        void LiveBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            if (liveON == false)
            {
                Dispatcher.Invoke((Action)delegate ()
                {
                    try
                    {
                        _LiveForm = new LiveForm();
                        if (_LiveForm.CheckPermission())
                        {
                            _LiveForm.TopMost = true;
                            if (_LiveForm.ShowDialog() == SysForm.DialogResult.Yes)
                            {
                                liveON = true;
                            }
                            else _LiveForm = null;
                        }
                    }
                    catch { }

                    // Focus goes back to the slide show when no VisibleElement is shown; otherwise
                    // the add-in's NTWinActivate(false) is called.
                    try
                    {
                        if (VisibleElement == null ||
                            VisibleElement.Visibility != Visibility.Visible)
                        { ActiveSlideShowWnd(); }
                        else { Globals.ThisAddIn.NTWinActivate(false); }
                    }
                    catch { }
                });
                // The dialog may have set liveON to true inside the Invoke call, so the menu and
                // status are updated only after it returns.
                if (liveON == true)
                {
                    SwitchLiveStatus(liveON);
                }
                return;
            }
            if(_LiveForm != null)
            {
                if (_LiveForm.CloseLive())
                {
                    liveON = false;
                    SwitchLiveStatus(liveON);
                }
            }
        }

        /// <summary>
        /// Does nothing without a live form. Because &amp;&amp; binds tighter than ||, SetMute is
        /// called when unmuted and SetCurrentVolume when muted, and the flag flips only if that
        /// call returns true. SwitchMuteStatus then redraws either way; for example, if SetMute
        /// returns false, liveMute stays false and the unmuted look is drawn again.
        /// </summary>
        void LiveMuteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_LiveForm != null)
            {
                MCBVM.BoxOpen = false;
                if (!liveMute && _LiveForm.SetMute() ||
                    liveMute && _LiveForm.SetCurrentVolume())
                {
                    liveMute = !liveMute;
                }
                SwitchMuteStatus(liveMute);
            }
        }

        /// <summary>
        /// Ends the live session on the form only; liveON and the menu are left as they are here.
        /// </summary>
        public void CloseLive()
        {
            if (liveON && _LiveForm != null)
            {
                _LiveForm.CloseLive();
            }
        }

        /// <summary>
        /// The image and invite code come from the active lesson when there is one. The panel is
        /// reset to its minimum size and placed in the bottom-right corner: with WidthScale 1920
        /// and a width of 300, the left edge is 1620.
        /// </summary>
        public void SetQRCodePanel(bool zoomVisible)
        {
            if (Globals.ThisAddIn.ActiveLesson != null)
            {
                qrImage.Source = Globals.ThisAddIn.ActiveLesson.QRCVM.QRcodeImage;
                codeTxt.Text = Globals.ThisAddIn.ActiveLesson.QRCVM.InviteCode;
            }
            if (zoomVisible)
            { showqrcodeBtn.Visibility = Visibility.Visible; }
            else
            { showqrcodeBtn.Visibility = Visibility.Hidden; }

            QRCodePanel.Width = qrMinWidth;
            QRCodePanel.Height = qrMinHeight;
            Canvas.SetLeft(QRCodePanel, CVM.WidthScale - QRCodePanel.Width);
            Canvas.SetTop(QRCodePanel, CVM.HeightScale - QRCodePanel.Height);

            QRCodePanel.Visibility = Visibility.Visible;
            return;
        }

        /// <summary>
        /// Does nothing when the problem has no RM. Otherwise the answer and detail are shown, and
        /// colChartUpdateTimer is set to fire at once and then every 3000.
        /// </summary>
        void ShowAnswer_Click(object sender, RoutedEventArgs e)
        {
            var _rsp = ProblemSlide.Problem;

            if (_rsp.RM == null) return;
            _rsp.RM.ShowAnswer = true;
            SAVM.ShowDetail = true;
            colChartUpdateTimer.Change(0, 3000);
        }

        public void HideCodePanelZoomBtn()
        {
            showqrcodeBtn.Visibility = Visibility.Hidden;
        }

        public void HideQRCodePanel()
        {
            QRCodePanel.Visibility = Visibility.Hidden;
        }

        void QRCodePanelScale_Click(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.ShowQRCode(99);
            return;
        }

        void QRCodePanelClose_Click(object sender, RoutedEventArgs e)
        {
            QRCodePanel.Visibility = Visibility.Hidden;
            // Focus goes back to the slide show only while SWndActive is true.
            if(SWndActive) ActiveSlideShowWnd();
            return;
        }

        /// <summary>
        /// Returns None outside the panel's bounds, which include the edges. A 10-unit band along
        /// each edge gives edge hits, and the left and right sides are tested before top and
        /// bottom, so corners win. With left 100, top 50, width 300 and height 200, the point
        /// (105,55) gives UL, (250,245) gives B and (250,150) gives Body.
        /// </summary>
        HitType SetHitType(Grid rect, Point point)
        {
            double left, top, right, bottom;
            left = Canvas.GetLeft(rect);
            top = Canvas.GetTop(rect);
            right = left + rect.Width;
            bottom = top + rect.Height;

            if (point.X < left) return HitType.None;
            if (point.X > right) return HitType.None;
            if (point.Y < top) return HitType.None;
            if (point.Y > bottom) return HitType.None;

            if (point.X - left < 10)
            {
                if (point.Y - top < 10)
                {
                    return HitType.UL;
                }
                if (bottom - point.Y < 10)
                {
                    return HitType.LL;
                }
                return HitType.L;
            }

            if (right - point.X < 10)
            {
                if (point.Y - top < 10)
                {
                    return HitType.UR;
                }
                if (bottom - point.Y < 10)
                {
                    return HitType.LR;
                }
                return HitType.R;
            }

            if (point.Y - top < 10)
            {
                return HitType.T;
            }

            if (bottom - point.Y < 10)
            {
                return HitType.B;
            }

            return HitType.Body;
        }

        /// <summary>
        /// Body hits get a hand and corners get diagonal resize cursors; the plain edge hits L, R,
        /// T and B have no case, so they keep the arrow.
        /// </summary>
        private void SetMouseCursor()
        {
            // See what cursor we should display.
            Cursor desired_cursor = Cursors.Arrow;
            switch (MouseHitType)
            {
                case HitType.None:
                    desired_cursor = Cursors.Arrow;
                    break;
                case HitType.Body:
                    desired_cursor = Cursors.Hand;
                    break;
                case HitType.UL:
                case HitType.LR:
                    desired_cursor = Cursors.SizeNWSE;
                    break;
                case HitType.UR:
                case HitType.LL:
                    desired_cursor = Cursors.SizeNESW;
                    break;
            }

            // Display the desired cursor.
            if (this.Cursor != desired_cursor) this.Cursor = desired_cursor;
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse-down on the canvas closes the open menu first, and a drag starts only when
            // the pointer is on the QR panel.
            if (MCBVM.BoxOpen)
            { MCBVM.BoxOpen = false; }
            MouseHitType = SetHitType(QRCodePanel, Mouse.GetPosition(mCanvas));
            SetMouseCursor();
            if (MouseHitType == HitType.None) return;

            // Start dragging.
            mCanvas.Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));
            LastPoint = Mouse.GetPosition(mCanvas);

            DragInProgress = true;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Without a drag in progress, moving the mouse only updates the hover hit type and
            // cursor.
            if (!DragInProgress)
            {
                MouseHitType = SetHitType(QRCodePanel, Mouse.GetPosition(mCanvas));
                SetMouseCursor();
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point point = Mouse.GetPosition(mCanvas);
                double xChange = point.X - LastPoint.X;
                double yChange = point.Y - LastPoint.Y;
                double left = Canvas.GetLeft(QRCodePanel);
                double top = Canvas.GetTop(QRCodePanel);
                double width = QRCodePanel.Width;
                double height = QRCodePanel.Height;
                double xAbsChange = Math.Abs(xChange);
                double yAbsChange = Math.Abs(yChange);
                double xCon = xChange, yCon = yChange;
                // For corner resizing, both deltas are cut to the smaller magnitude, and each
                // keeps its own sign. For example, x 4 and y -10 give xCon 4 and yCon -4, so the
                // corner moves diagonally.
                if (xAbsChange < yAbsChange)
                {
                    yCon = yAbsChange / yChange * xAbsChange;
                }
                else
                {
                    xCon = xAbsChange / xChange * yAbsChange;
                }
                // Body moves by the raw delta. Corners shift the left or top edge and change the
                // size by the opposite amount, so the opposite corner stays put. Edge hits have no
                // case and change nothing.
                switch (MouseHitType)
                {
                    case HitType.Body:
                        left += xChange;
                        top += yChange;
                        break;
                    case HitType.UL:
                        left += xCon;
                        top += yCon;
                        width -= xCon;
                        height -= yCon;
                        break;
                    case HitType.UR:
                        top += yCon;
                        width += xCon;
                        height -= yCon;
                        break;
                    case HitType.LR:
                        width += xCon;
                        height += yCon;
                        break;
                    case HitType.LL:
                        left += xCon;
                        width -= xCon;
                        height += yCon;
                        break;
                }
                // The new geometry is applied only if the width and height stay at or above the
                // minimum and the height fits within HeightScale. A rejected step leaves LastPoint
                // unchanged, so the next move measures from the last accepted point.
                if (width >= qrMinWidth && height >= qrMinHeight && height <= CVM.HeightScale)
                {
                    Canvas.SetLeft(QRCodePanel, left);
                    Canvas.SetTop(QRCodePanel, top);
                    QRCodePanel.Width = width;
                    QRCodePanel.Height = height;
                    LastPoint = point;
                }
            }
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends any drag or resize of the QR panel.
            DragInProgress = false;
            mCanvas.Background = new SolidColorBrush(Colors.Transparent);
        }

        void MagicBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only when the menu is closed does the app button capture the mouse and record its
            // own canvas position and the pointer's position. mouseDPos keeps that start position
            // so AppBox_Click can tell a click from a drag.
            if (MCBVM.BoxOpen == false)
            {
                source = (sender as UIElement);
                Mouse.Capture(source);
                captured = true;
                AppBVM.MouseCapture = true;
                x_shape = Canvas.GetLeft(source);
                x_canvas = e.GetPosition(mCanvas).X;
                y_shape = Canvas.GetTop(source);
                y_canvas = e.GetPosition(mCanvas).Y;
                mouseDPos.X = x_shape;
                mouseDPos.Y = y_shape;
            }
        }

        void MagicBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (captured)
            {
                double _x_canvas_c = e.GetPosition(mCanvas).X;
                double _y_canvas_c = e.GetPosition(mCanvas).Y;

                // x_shape keeps adding the pointer delta even when it is out of range, but
                // Canvas.SetLeft runs only within 0 to WidthScale - 60, so the button stops at the
                // edge and follows again once the sum is back in range.
                x_shape = x_shape + (_x_canvas_c - x_canvas);
                if (x_shape >= 0 && x_shape <= CVM.WidthScale - 60)
                {
                    Canvas.SetLeft(source, x_shape);
                }
                x_canvas = _x_canvas_c;

                // The same rule holds vertically, within 0 to HeightScale - 60.
                y_shape = y_shape + (_y_canvas_c - y_canvas);
                if (y_shape >= 0 && y_shape <= CVM.HeightScale - 60)
                {
                    Canvas.SetTop(source, y_shape);
                }
                y_canvas = _y_canvas_c;
            }
        }
        void MagicBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The button snaps to the nearer side with an 8-unit margin. With WidthScale 1920 and
            // a width of 60, a left of 1000 becomes 1852, and a left of 900 becomes 8.
            Mouse.Capture(null);
            captured = false;
            AppBVM.MouseCapture = false;
            if (Canvas.GetLeft(appBtn) < CVM.WidthScale / 2)
            {
                Canvas.SetLeft(appBtn, 8);
            }
            else
            {
                Canvas.SetLeft(appBtn, CVM.WidthScale - appBtn.Width - 8);
            }
           
            // Focus goes back to the slide show unless the menu is open.
            if (MCBVM.BoxOpen == false)
            { ActiveSlideShowWnd(); }
        }

        void AppBox_Click(object sender, RoutedEventArgs e)
        {
            // The menu opens only if the button has moved less than 2 units on both axes from
            // where the press started, so a drag does not count as a click.
            if (Math.Abs(Canvas.GetLeft(sender as Button) - mouseDPos.X) < 2 &&
                Math.Abs(Canvas.GetTop(sender as Button) - mouseDPos.Y) < 2)
            {
                MCBVM.BoxOpen = true;
            }
        }

        void AppVisibleChanged(object sender,
                DependencyPropertyChangedEventArgs e)
        {
            // A true NewValue sets a transparent background and, when SWndActive is true, gives
            // focus back to the slide show.
            if ((bool)e.NewValue)
            {
                mCanvas.Background = new SolidColorBrush(Colors.Transparent);
                if (SWndActive) ActiveSlideShowWnd();
                return;
            }

            mCanvas.Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));

            // Otherwise the 192-by-150 box panel is placed at the app button, clamped inside the
            // canvas. With WidthScale 1920, a left of 1800 becomes 1725, and with HeightScale
            // 1080, a top of 1000 becomes 930.
            double left = Canvas.GetLeft(appBtn);
            double top = Canvas.GetTop(appBtn);
            if (left + 192 > CVM.WidthScale)
                left = CVM.WidthScale - 192 - 3;
            else if (left <= 0)
                left = 3;
            if (top + 150 > CVM.HeightScale)
                top = CVM.HeightScale - 150;
            else if (top <= 0)
                top = 3;

            Canvas.SetLeft(boxPanel, left);
            Canvas.SetTop(boxPanel, top);

        }


        internal bool WhiteBoardVisible
        {
            get
            {
                bool ret = false;
                // The value is read through the dispatcher so that non-UI threads can query it. It
                // is true only when the board grid is visible and the switch is checked; a null
                // IsChecked counts as false.
                Dispatcher.Invoke((Action)(() =>
                {
                    ret = boardGrid.Visibility == Visibility.Visible &&
                            boardSwitchBtn.IsChecked == true;
                }));
                return ret;
            }
        }

    }
}
