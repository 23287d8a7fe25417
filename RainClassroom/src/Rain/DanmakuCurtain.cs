/*
 * Places and drives the classroom overlay that sits over a running slide show. It maps slide-space
 * rectangles of the problem's submit area and of video shapes onto this window's canvas, sends
 * problems to the server, and keeps their countdown or elapsed time current. It also shows and
 * hides the result charts, the reply list, roll call and other panels. The current problem is held
 * in ProblemSlide, and its IsSend and time fields reach the CDVM view model through
 * SwitchSendStatus and SetTimeLimitContent. Network replies are applied to the UI through
 * Dispatcher.Invoke, and closing a panel can notify the lesson through RainMessager or
 * RainProtocol.
 */
using Rain.Data;
using Rain.Data.Lesson;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xaml;

namespace Rain
{
    public partial class DanmakuCurtain 
    {
        #region 教学面板定位
        /// <summary>
        /// Converts the problem's submit rectangle from slide units into canvas coordinates. Each
        /// value is scaled by the ratio of on-screen slide size to slide size and then offset from
        /// the window's origin. Example: PPTWidth 1920 and slideWidth 960 give xRatio 2, so
        /// Submit.Left 100 with PPTLeft 50 and parentWin.Left 0 lands at 250. When the problem has
        /// no Submit, the send viewbox gets size 0 at 0,0.
        /// </summary>
        public void SetCtrlPosition(RainClassroom.Lesson.Slide slide, double slideWidth, double slideHeight)
        {
            double xRatio = CVM.PPTWidth / slideWidth;
            double yRatio = CVM.PPTHeight / slideHeight;
            double submitLeft = 0, submitTop = 0, submitWidth = 0, submitHeight = 0;
            if (slide.Problem.Submit != null)
            {
                // Adding PPTLeft and subtracting parentWin.Left turns a screen-relative slide
                // position into a position relative to this window, which is the space the canvas
                // uses.
                submitLeft = slide.Problem.Submit.Left * xRatio + CVM.PPTLeft - parentWin.Left;
                submitTop = slide.Problem.Submit.Top * yRatio + CVM.PPTTop - parentWin.Top;
                submitWidth = slide.Problem.Submit.Width * xRatio;
                submitHeight = slide.Problem.Submit.Height * yRatio;
            }

            // The slide object is replaced only when the SlideID changes. Re-positioning the same
            // slide therefore keeps the existing Problem with its IsSend, time fields and RM
            // result manager.
            if (ProblemSlide == null || ProblemSlide.SlideID != slide.SlideID)
                ProblemSlide = slide;
            // Must run after ProblemSlide is set, because it reads that slide's IsSend to set the
            // send button and menu.
            SwitchSendStatus();
            sendViewbox.Width = submitWidth;
            sendViewbox.Height = submitHeight;
            Canvas.SetLeft(sendViewbox, submitLeft);
            Canvas.SetTop(sendViewbox, submitTop);
            SetBtnVisible(true);

            // The countdown box is 40 slide units tall. It is anchored 10 pixels inside the
            // slide's right edge (via Canvas.SetRight) and 5 slide units below the slide's top.
            countingViewbox.Height = 40 * yRatio;
            double countingTop = CVM.PPTTop - parentWin.Top + 5 * yRatio;
            Canvas.SetRight(countingViewbox, 10 + CVM.PPTRight);
            Canvas.SetTop(countingViewbox, countingTop);
            // SetTimeLimitContent returns true only when a time limit has already run out.
            // Otherwise the countdown timer is started at once with a 500 ms period, unless it is
            // already running.
            if (!SetTimeLimitContent() && !countTimerStarted)
                synCountDownTimer.Change(0, 500);
        }

        /// <summary>
        /// Shows or collapses the video canvas, send area, send button and countdown together.
        /// Showing them also moves keyboard focus to moocCanvas.
        /// </summary>
        public void SetBtnVisible(bool state)
        {
            if (state)
            {
                moocCanvas.Visibility = Visibility.Visible;
                sendViewbox.Visibility = Visibility.Visible;
                sendBtn.Visibility = Visibility.Visible;
                countingViewbox.Visibility = Visibility.Visible;
                moocCanvas.Focus();
            }
            else
            {
                moocCanvas.Visibility = Visibility.Collapsed;
                sendViewbox.Visibility = Visibility.Collapsed;
                sendBtn.Visibility = Visibility.Collapsed;
                countingViewbox.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 教室交互指令
        /// <summary>
        /// Applies a problem state pushed from outside: sent flag, end time and optional start
        /// time. A null startTime keeps the stored start time, while endTime is always overwritten,
        /// so null clears the limit. Nothing happens when there is no current problem.
        /// </summary>
        public void SetProblemTime(bool isSend, DateTime? endTime, DateTime? startTime)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                // IsSend is written before SwitchSendStatus because that method copies
                // Problem.IsSend into the button and CDVM.
                ProblemSlide.Problem.IsSend = isSend;
                CDVM.IsSend = isSend;
                SwitchSendStatus();
                SCVM.StatusClear();
                if (sendCGrid.Visibility == Visibility.Visible)
                    sendCGrid.Visibility = Visibility.Collapsed;
                ProblemSlide.Problem.EndTime = endTime;
                if (startTime != null)
                    ProblemSlide.Problem.StartTime = startTime;
                // Only a problem whose limit has not expired restarts the periodic work. That is
                // the countdown timer (first tick after 500 ms) and, if the column chart is open
                // and not ended, a chart refresh every 3000 ms starting now.
                if (!SetTimeLimitContent())
                {
                    if (!countTimerStarted)
                        synCountDownTimer.Change(500, 500);
                    if (!CDVM.Ended && columnChartGrid.Visibility == Visibility.Visible)
                        colChartUpdateTimer.Change(0, 3000);
                }
            }
        }
        #endregion

        #region 沉浸式课件

        #region 视频按钮
        /// <summary>
        /// Places a round play button over a video shape, using the same slide-to-canvas mapping as
        /// SetCtrlPosition. Buttons are pooled in MOOCPlayBtns. An index already in the list reuses
        /// that button, and any other index creates a new button, appended to both moocCanvas and
        /// the list, wired to MOOCPlayBtn_Click.
        /// </summary>
        internal void MOOCPlayBtns_Show(int btnIndex, ShapeBase shape, double slideWidth, double slideHeight)
        {
            double xRatio = CVM.PPTWidth / slideWidth;
            double yRatio = CVM.PPTHeight / slideHeight;
            double submitLeft = 0, submitTop = 0, submitWidth = 0, submitHeight = 0;
            submitLeft = shape.Left * xRatio + CVM.PPTLeft - parentWin.Left;
            submitTop = shape.Top * yRatio + CVM.PPTTop - parentWin.Top;
            submitWidth = shape.Width * xRatio;
            submitHeight = shape.Height * yRatio;
            Button mb = null;
            if (MOOCPlayBtns.Count > btnIndex)
            {
                mb = MOOCPlayBtns[btnIndex];
            }
            else
            {
                mb = new Button();
                mb.Style = Resources["PlainBtnStyle"] as Style;
                mb.Background = Data.ImageUtils.BitmapToImageBrush(global::RainData.Properties.Resources.VideoBack_Shape);
                mb.Click += MOOCPlayBtn_Click;
                mb.Cursor = Cursors.Hand;

                moocCanvas.Children.Add(mb);
                MOOCPlayBtns.Add(mb);
            }
            // The shape's URL is kept in Tag; MOOCPlayBtn_Click and DoControlAction read it back
            // from there.
            mb.Tag = shape.URL;
            mb.Width = submitWidth;
            mb.Height = submitHeight;
            Canvas.SetLeft(mb, submitLeft);
            Canvas.SetTop(mb, submitTop);
            // The clickable area is a circle centred in the button with radius width / 8.8. For
            // example, a 176-pixel-wide button gets a 20-pixel radius. Clicks outside the circle
            // fall through the clip.
            double clipSize = submitWidth / 8.8; //按钮外径系数
            mb.Clip = new EllipseGeometry(new Point(submitWidth / 2, submitHeight / 2), clipSize, clipSize);

            moocCanvas.Visibility = Visibility.Visible;
            mb.Visibility = Visibility.Visible;
        }

        private void MOOCPlayBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = sender as FrameworkElement;
            string url = btn.Tag as string;
            if (url.StartsWith("rain://xtvideo/id/"))
            {
                url = url.Substring(18);
                int vid = 0;
                if (int.TryParse(url, out vid))
                {
                    CallRet jsonRet = RainClassroom.Utils.GetJSON("/api/" + string.Format("XTVideoInfo?id={0}", vid),10000);
                    string errorMsg = null;
                    if (jsonRet.OK)
                    {
                        string response = jsonRet.Response;
                        if (!string.IsNullOrEmpty(response))
                        {
                            try
                            {
                                var xtVideo = Newtonsoft.Json.JsonConvert.DeserializeObject<Rain.Video.MOOCVideo>(response);
                                if (xtVideo.ID == vid.ToString() && !string.IsNullOrEmpty(xtVideo.URL))
                                {
                                    RainClassroom.Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            // The button's canvas position is treated as a point
                                            // in parentWin and converted to screen pixels. Width
                                            // and height are taken from the two converted corners,
                                            // so any display scaling is included in the player
                                            // rectangle.
                                            var p1 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn), Canvas.GetTop(btn)));
                                            var p2 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn) + btn.Width, Canvas.GetTop(btn) + btn.Height));
                                            RainClassroom.Globals.ThisAddIn.ShowMediaPlayer(xtVideo, new System.Drawing.Rectangle((int)p1.X, (int)p1.Y,(int)(p2.X- p1.X), (int)(p2.Y - p1.Y)));
                                        }
                                        catch { }
                                    }));
                                }
                                else
                                {
                                    errorMsg = "未找到视频";
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                errorMsg = ex.ToString();
                            }
                        }
                        else
                        {
                            errorMsg = "未得到结果";
                        }
                    }
                    else
                    {
                        errorMsg = "连接失败";
                    }
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        RainClassroom.Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(errorMsg, RainData.Properties.Resources.String_GENERAL_ERROR,
                                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error,
                                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Simulates a click on the first canvas child whose Tag equals the given tag, compared as
        /// strings. When several buttons share a URL, only the first is triggered. No match does
        /// nothing.
        /// </summary>
        internal void DoControlAction(string tag)
        {
            foreach (FrameworkElement btn in moocCanvas.Children)
            {
                string url = btn.Tag as string;
                if (string.Equals(url, tag))
                {
                    MOOCPlayBtn_Click(btn, new RoutedEventArgs());
                    break;
                }
            }

        }

        /// <summary>
        /// Only collapses the pooled buttons and keeps them in MOOCPlayBtns, so MOOCPlayBtns_Show
        /// can reuse them by index. An exception on one button does not stop the others from being
        /// hidden.
        /// </summary>
        internal void MOOCPlayBtns_HideAll()
        {
            try
            {
                if (MOOCPlayBtns != null && MOOCPlayBtns.Count > 0)
                {
                    for (int i = 0; i < MOOCPlayBtns.Count; i++)
                    {
                        try
                        {
                            if (MOOCPlayBtns[i].Visibility == Visibility.Visible)
                                MOOCPlayBtns[i].Visibility = Visibility.Collapsed;
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// True while no panel is recorded in VisibleElement. ShowColumnChart and ShowPieChart set
        /// that field when they open their panels.
        /// </summary>
        internal bool CanMenuActive
        {
            get
            {
                return VisibleElement == null;
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the CDVM countdown from the current problem and returns true only when an end
        /// time exists and has passed. With an end time, CDTime shows the time left, and AlmostEnd
        /// becomes true at 10 seconds or less; for example, 8 seconds left sets it and 11 does not.
        /// Without an end time but with a start time, CDTime shows the time elapsed and HasLimit is
        /// false. Times are compared with DateTime.UtcNow, so stored times are expected in UTC.
        /// </summary>
        internal bool SetTimeLimitContent()
        {
            var ended = false;
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                if (ProblemSlide.Problem.EndTime != null)
                {
                    CDVM.HasLimit = true;
                    TimeSpan ts = ProblemSlide.Problem.EndTime.Value - DateTime.UtcNow;
                    if (ts.TotalMilliseconds > 0)
                    {
                        CDVM.Ended = ended = false;
                        CDVM.CDTime = GetFormatTimeString(ts);
                        if (ts.TotalSeconds <= 10)
                            CDVM.AlmostEnd = true;
                        else
                            CDVM.AlmostEnd = false;
                    }
                    else
                    {
                        // Dispatcher.Invoke runs synchronously, so the local ended is already true
                        // when the method returns. The expiry branch stops the countdown timer
                        // and, if the column chart is open, switches the problem menu to its sent
                        // state.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            CDVM.Ended = ended = true;
                            CDVM.CDTime = "00:00";
                            CDVM.AlmostEnd = false;
                            if (countTimerStarted)
                                synCountDownTimer.Change(-1, -1);
                            if (columnChartGrid.Visibility == Visibility.Visible)
                                SwitchProbMenu(true);
                        }));
                    }
                }
                else if (ProblemSlide.Problem.StartTime != null)
                {
                    CDVM.HasLimit = false;
                    CDVM.AlmostEnd = false;
                    CDVM.Ended = false;
                    TimeSpan ts = DateTime.UtcNow - ProblemSlide.Problem.StartTime.Value;
                    // A start time in the future leaves CDTime unchanged.
                    if (ts.TotalMilliseconds > 0)
                        CDVM.CDTime = GetFormatTimeString(ts);
                }
            }
            return ended;
        }

        /// <summary>
        /// Acts as a two-state action for the current problem. If the problem is not sent yet, the
        /// timer options are shown. Once it is sent, the results are shown instead: a column chart
        /// for choice, polling and fill-blank types, or the reply list with its first item selected
        /// for ShortAnswer. Other types do nothing.
        /// </summary>
        internal void Send()
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
            {
                return;
            }

            if (!ProblemSlide.Problem.IsSend)
            {
                ShowTimerOptions();
            }
            else
            {
                if (ProblemSlide.Problem.Type == "MultipleChoice"
                    || ProblemSlide.Problem.Type == "MultipleChoiceMA"
                    || ProblemSlide.Problem.Type == "Polling"
                    || ProblemSlide.Problem.Type == "AnonymousPolling"
                    || ProblemSlide.Problem.Type == "FillBlank")
                    ShowColumnChart(ProblemSlide.Problem.ProblemID.Value, RainClassroom.Globals.ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer);
                else if (ProblemSlide.Problem.Type == "ShortAnswer")
                {
                    ShowReplyList(-1);
                    if (subjReList.Items.Count > 0)
                    {
                        subjReList.SelectedIndex = 0;
                        subjReList.ScrollIntoView(subjReList.Items[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the checked state that the click produced: true becomes false, null becomes
        /// true and false stays false. The parent NTWin is notified and Send runs.
        /// </summary>
        private void sendBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sendBtn.IsChecked == true)
                sendBtn.IsChecked = false;
            else if (sendBtn.IsChecked == null)
                sendBtn.IsChecked = true;

            ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
            Send();
        }

        private void closeDanmuStillBtn_Click(object sender, RoutedEventArgs e)
        {
            HideDanmu(true, true);
        }

        private void closePostBtn_Click(object sender, RoutedEventArgs e)
        {
            HidePost(true, true);
        }

        private void closePaperlistBtn_Click(object sender, RoutedEventArgs e)
        {
            HidePaperList(true);
        }

        private void closeReplyBtn_Click(object sender, RoutedEventArgs e)
        {
            HideSubjQuesReply(true, true);
        }

        private void closePieChart_Click(object sender, RoutedEventArgs e)
        {
            HidePieChart(true, true);
        }

        private void closeColumnChart_Click(object sender, RoutedEventArgs e)
        {
            HideColumnChart(true, true);
        }

        /// <summary>
        /// Unlocks the problem on the server with the given time limit, passed as limit. The
        /// confirm grid shows a "sending" status while a worker thread posts the request. The
        /// server reply is then applied on the UI thread.
        /// </summary>
        private void SendProblem(int limit)
        {
            SCVM.StatusClear();
            SCVM.SendingText = LHO.GetMsgLableValue("sending");
            SCVM.SendingTip = LHO.GetMsgLableValue("sendsuccesstip1");
            SCVM.SendingVisible = true;
            ShowConfirm();
            cancelBtn.Focus();
            // The worker reads ProblemSlide when it builds the request, not when SendProblem was
            // called. Exceptions from the post are swallowed and leave postRet null.
            sendThread = new Thread(() =>
            {
                CallRet postRet = null;
                try
                {
                    var user = RainClassroom.Globals.ThisAddIn.ActiveUser;
                    postRet = RainClassroom.Utils.PostJSON("/api/lesson_unlock_problem", new
                    {
                        uid = user.UserID,
                        auth = user.Auth,
                        version = "1.3",
                        lang = ResourcesManager.CurrentUsedCultureName,
                        LessonID = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                        PresentationID = RainClassroom.Globals.ThisAddIn.ActivePres.PresentationID,
                        SlideIndex = ProblemSlide.SlideIndex,
                        SlideID = ProblemSlide.SlideID,
                        ProblemID = ProblemSlide.Problem.ProblemID,
                        limit = limit
                    },100000);
                }
                catch (ThreadAbortException) { throw; }
                catch (Exception ex)
                {

                }

                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // A failed post leaves postRet null and counts as not sent.
                        if (postRet != null && postRet.OK)
                        {
                            try
                            {
                                RainRet rainRet = new RainRet();
                                // The response is parsed into RainRet. Status 201 is accepted like
                                // OK, and on 201 a non-empty Msg is additionally shown for 3000.
                                Newtonsoft.Json.JsonConvert.PopulateObject(postRet.Response, rainRet);
                                if (rainRet.OK || rainRet.Status == 201)
                                {
                                    if (sendBtn.Visibility != Visibility.Visible)
                                        sendBtn.Visibility = Visibility.Visible;
                                    // Marks the problem sent and resets the countdown flags.
                                    // HasLimit is true only for a positive limit, so 0 means no
                                    // time limit.
                                    ProblemSlide.Problem.IsSend = true;
                                    CDVM.IsSend = true;
                                    CDVM.HasLimit = limit > 0;
                                    CDVM.AlmostEnd = false;
                                    CDVM.Ended = false;
                                    sendCGrid.Visibility = Visibility.Collapsed;
                                    SwitchSendStatus();
                                    if (rainRet.Status == 201 && !string.IsNullOrEmpty(rainRet.Msg))
                                        RainClassroom.Globals.ThisAddIn.ShowMessage(rainRet.Msg,null,false,3000);
                                }
                                else
                                {
                                    // Every reply branch calls SwitchSendStatus, which re-enables
                                    // the send button and restores its checked state from
                                    // Problem.IsSend.
                                    SwitchSendStatus();
                                    RainClassroom.Globals.ThisAddIn.ShowMessage(rainRet.Msg);
                                }
                            }
                            catch (ThreadAbortException) { throw; }
                            catch (Exception ex)
                            {
                                SwitchSendStatus();
                                RainClassroom.Globals.ThisAddIn.ShowMessage(LHO.GetMsgLableValue("failedtip1"));
                            }
                        }
                        else
                        {
                            SwitchSendStatus();
                            RainClassroom.Globals.ThisAddIn.ShowMessage(LHO.GetMsgLableValue("failedtip2"));
                        }
                    }
                    catch (ThreadAbortException) { throw; }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        try
                        {
                            // Runs in finally so the pointer is reset whatever the reply was.
                            ResetPointerType();
                        }
                        catch (ThreadAbortException) { throw; }
                        catch (Exception ex)
                        {
                        }
                    }
                }));
            });
            // Before the thread starts, the button is put into the indeterminate state and
            // disabled. It stays that way until SwitchSendStatus runs in the reply handler.
            sendBtn.IsChecked = null;
            sendBtn.IsEnabled = false;
            sendThread.Start();
        }

        /// <summary>
        /// The else belongs to the inner if. With a current problem, an already-sent problem has
        /// its time extended by limit, and an unsent one is sent with that limit. Without a current
        /// problem nothing happens.
        /// </summary>
        private void SendLimit(int limit)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
                if (CDVM.IsSend)
                    ProblemLimitProlong((int)ProblemSlide.Problem.ProblemID, limit);
                else
                    SendProblem(limit);
        }

        /// <summary>
        /// Copies Problem.IsSend into the send button, CDVM and the problem menu on the UI thread,
        /// and re-enables the button. Dispatcher.Invoke makes it callable from worker threads and
        /// the timer. Callers must update Problem.IsSend first.
        /// </summary>
        private void SwitchSendStatus()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (ProblemSlide != null && ProblemSlide.Problem != null)
                {
                    sendBtn.IsEnabled = true;
                    sendBtn.IsChecked = ProblemSlide.Problem.IsSend;
                    CDVM.IsSend = ProblemSlide.Problem.IsSend;
                    SwitchProbMenu(ProblemSlide.Problem.IsSend);
                }
            }));
        }

        #region 游戏功能 - 点名

        private void CallPanelClose(object sender, RoutedEventArgs e)
        {
            HideRollCall(true, true);
        }
        /// <summary>
        /// 设置点名容器中的内容（带头像）
        /// </summary>
        /// <param name="siList">要设置的列表</param>
        /// <param name="sp">装载容器</param>
        public void AddCardToPanel(List<StudentInfo> siList, StackPanel sp)
        {
            // The panel is cleared first, so each call replaces the cards instead of adding to
            // them.
            sp.Children.Clear();
            // Horizontal margins scale with window width against a 1366-pixel baseline. A
            // 2732-pixel window gives rx 2 and margins of 60 on each side.
            double rx = parentWin.Width / 1366.0;//水平方向比例
            for (int i = 0; i < siList.Count; i++)
            {
                ImageTextBlock card = new ImageTextBlock();
                // Horizontal panels get fixed-width cards without the divider line. Vertical
                // panels keep the default width and show the line. Every card is 102 high.
                if (sp.Orientation == System.Windows.Controls.Orientation.Horizontal)
                {
                    card.LineVisibility = Visibility.Collapsed;
                    card.Width = 221;
                    card.Margin = new Thickness(30 * rx, 0, 30 * rx, 0);
                }
                else
                {
                    card.LineVisibility = Visibility.Visible;
                }
                card.Height = 102;
                card.Image = siList[i].AvatarImage;
                card.Text = siList[i].Name;
                card.Text2 = siList[i].SID;
                sp.Children.Add(card);
            }
        }//点击开始(暂停)滚动回调函数

        /// <summary>
        /// The toggle's checked state after the click decides the action. Checked starts rolling.
        /// Unchecked disables the button, starts RollCallTimer and sends a pause for the active
        /// lesson. The button is enabled again by SetRollingBtn(false) or HideRollCall.
        /// </summary>
        private void StartRolling_Click(object sender, RoutedEventArgs e)
        {
            if (rollBtn.IsChecked == true)
            {
                //开始(暂停)滚动
                ShowRollCallStart(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID());
            }
            else
            {
                rollBtn.IsEnabled = false;
                RollCallTimer.Start();
                SignInList.CallPause(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID());
            }
        }

        /// <summary>
        /// 滚动结束函数
        /// </summary>
        public void RollStop(int lessonid, int? msgid, int uid, long dt)
        {
            // Only records the chosen participant card, the slow-down flag, the message id and dt;
            // it shows nothing itself. ShowRollCallStart clears slowDown again.
            csi = RainClassroom.Globals.ThisAddIn.Participations.GetCardByUID(uid);
            slowDown = true;
            msgID = msgid;
            DT = dt;
        }

        /// <summary>
        /// 设定抽人按钮的当前状态
        /// </summary>
        /// <param name="started">开始(或暂停)</param>
        public void SetRollingBtn(bool started)
        {
            if(started)//如果开始抽人
            {
                rollBtn.Content = LHO.GetMsgLableValue("pause");
                rollBtn.IsChecked = true;
                rollBtn.Focus();
                tip.Text = LHO.GetMsgLableValue("rollcalling");
            }
            else　//如果暂停抽人
            {
                rollBtn.Content = LHO.GetMsgLableValue("rolling");
                rollBtn.IsChecked = false;
                rollBtn.IsEnabled = true;
                rollBtn.Focus();
                tip.Text = LHO.GetMsgLableValue("theone");
            }
        }

        /// <summary>
        /// The tip and laserTipTimer start only when the tip is not already visible, so repeated
        /// calls do not restart the timer.
        /// </summary>
        public void ShowLaserTip()
        {
            if(tipGrid.Visibility != Visibility.Visible) {
                tipGrid.Visibility = Visibility.Visible;
                laserTipTimer.Start();
            }
        }
        #endregion 游戏 - 点名

        #region 练习题
        /// <summary>
        /// Shows the send/extend status grid and activates the NTWin.
        /// </summary>
        public void ShowConfirm()
        {
            if(sendCGrid.Visibility != Visibility.Visible)
                sendCGrid.Visibility = Visibility.Visible;
            RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
        }
        /// <summary>
        /// Opens the result chart only for problems whose HasCountableAnswers is true. All other
        /// panels are hidden, and the chart is cleared and marked as loading. Fill-blank results
        /// are drawn vertically. The problem's RM result manager is created on first use and reused
        /// later after ResumeErrorRecord. Refresh then starts at once and repeats every 3000 ms.
        /// </summary>
        public void ShowColumnChart(int problemid, bool showAnswer)
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
                return;
            if (ProblemSlide.Problem.HasCountableAnswers == true)
            {
                HideUIExcept(columnChartGrid);
                ClearColumnScaleStatus();
                colChart.ClearData();
                if (ProblemSlide.Problem.Type == "FillBlank")
                {
                    colChart.IsVerticle = true;
                }
                else
                {
                    colChart.IsVerticle = false;
                }
                colChartLoading.Visibility = Visibility.Visible;
                columnChartGrid.Visibility = Visibility.Visible;
                VisibleElement = columnChartGrid;
                CurList = null;
                RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
                var problem = ProblemSlide.Problem;
                if (problem.RM == null)
                {
                    problem.RM = new Rain.ColCResManager();
                }
                else
                {
                    problem.RM.ResumeErrorRecord();
                }
                problem.RM.ShowAnswer = showAnswer;

                //false显示进度，true显示答案{multiple - false, polling - true}
                if (ProblemSlide.Problem.Type == "Polling" || ProblemSlide.Problem.Type == "AnonymousPolling")
                    SAVM.ShowDetail = true;
                else
                    SAVM.ShowDetail = showAnswer;

                SetColumnChartZoom();
                colChartUpdateTimer.Change(0, 3000);
            }
        }

        /// <summary>
        /// Asks the server to extend a sent problem's time limit by limit. The status grid and
        /// focus are set directly before the post, so this expects the UI thread, and the post
        /// blocks the caller until it returns. On success the countdown flags are reset and the
        /// status grid is closed. On failure the grid stays open with the failed state.
        /// </summary>
        public void ProblemLimitProlong(int problemid, int limit)
        {
            SCVM.StatusClear();
            SCVM.SendingText = LHO.GetMsgLableValue("pending");
            SCVM.SendingTip = LHO.GetMsgLableValue("pendingsuccess");
            SCVM.SendingVisible = true;
            ShowConfirm();
            cancelBtn.Focus();
            var user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            CallRet jsonRet = RainClassroom.Utils.PostJSON("/api/lesson/ppt_delay_problem", new
            {
                uid = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                type = "extendtime",
                limit = limit,
                problemid = problemid
            },100000);
            if (jsonRet.OK)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // HasLimit follows the same rule as in SendProblem: only a positive limit
                    // counts as a time limit.
                    CDVM.HasLimit = limit > 0;
                    CDVM.AlmostEnd = false;
                    CDVM.Ended = false;
                    sendCGrid.Visibility = Visibility.Collapsed;
                    SwitchProbMenu(true);
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    SCVM.StatusClear();
                    SCVM.FailedVisible = true;
                    ShowConfirm();
                }));
            }
        }

        /// <summary>
        /// Uses the same endpoint as ProblemLimitProlong with type "problemfinished" to end the
        /// problem at once. Success marks CDVM ended and sets the problem menu; failure shows the
        /// failed status in the confirm grid. It touches no controls before the post.
        /// </summary>
        public void EndProblemNow(int problemid)
        {
            var user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            CallRet jsonRet = RainClassroom.Utils.PostJSON("/api/lesson/ppt_delay_problem", new
            {
                uid = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                type = "problemfinished",
                problemid = problemid
            },100000);
            if (jsonRet.OK)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    CDVM.Ended = true;
                    SwitchProbMenu(true);
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    SCVM.StatusClear();
                    SCVM.FailedVisible = true;
                    ShowConfirm();
                }));
            }
        }

        /// <summary>
        /// Stops the chart refresh and collapses the chart if it is open. The pointer is reset only
        /// when the chart was open and activateSlideShow is true. The close message goes out only
        /// when wsSend is true and the current problem has a positive ProblemID, even if the chart
        /// was already hidden.
        /// </summary>
        public void HideColumnChart(bool wsSend, bool activateSlideShow = true)
        {
            if (columnChartGrid.Visibility == Visibility.Visible)
            {
                colChartUpdateTimer.Change(-1, -1);
                columnChartGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                    ResetPointerType();
            }
            if (wsSend && ProblemSlide != null && ProblemSlide.Problem != null)
            {
                if (ProblemSlide.Problem.ProblemID != null && ProblemSlide.Problem.ProblemID > 0)
                {
                    RainClassroom.Globals.ThisAddIn.RainMessager.Send(new
                    {
                        type = "closeproblemresult",
                        lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                        problemid = ProblemSlide.Problem.ProblemID,
                        msgid = RainClassroom.RainProtocol.NewMsgID()
                    });
                }
            }
        }

        /// <summary>
        /// Opens the quiz pie chart alone and starts its refresh at once, repeating every 3000 ms.
        /// The PCRM result manager lives on ActiveLesson, so it is shared across quizzes of the
        /// lesson. It is created on first use and afterwards only has its error record resumed and
        /// its QuizID replaced.
        /// </summary>
        public void ShowPieChart(int quizid)
        {
            HideUIExcept(pieChartGrid);
            pieChartGrid.Visibility = Visibility.Visible;
            VisibleElement = pieChartGrid;
            CurList = null;
            RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
            if (RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM == null)
            {
                RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM = new Rain.PieCResManager();
            }
            else
            {
                RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM.ResumeErrorRecord();
            }
            RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM.QuizID = quizid;
            dataLoadPanel.Visibility = Visibility.Visible;
            pieChartUpdateTimer.Change(0, 3000);
        }
        /// <summary>
        /// When wsSend is true, the close message reads ActiveLesson.PCRM.QuizID. PCRM must already
        /// exist, which ShowPieChart ensures.
        /// </summary>
        public void HidePieChart(bool wsSend, bool activateSlideShow)
        {
            if (pieChartGrid.Visibility == Visibility.Visible)
            {
                pieChartGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                    ResetPointerType();
            }
            if (wsSend)
            {
                RainClassroom.Globals.ThisAddIn.RainMessager.Send(new
                {
                    type = "closequizresult",
                    lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                    quizid = RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM.QuizID,
                    msgid = RainClassroom.RainProtocol.NewMsgID()
                });
            }
        }
        /// <summary>
        /// SAVM.ShowDetail is updated in every case. The result manager's ShowAnswer changes, and
        /// the chart refreshes immediately, only while the column chart is visible.
        /// </summary>
        public void ShowAnswer(bool show)
        {
            SAVM.ShowDetail = show;
            if (columnChartGrid.Visibility == Visibility.Visible)
            {
                RainClassroom.Problem.RainProblem problem = ProblemSlide.Problem;
                if (problem.RM != null && problem != null)
                {
                    problem.RM.ShowAnswer = show;
                    colChartUpdateTimer.Change(0, 3000);
                }
            }
        }
        public void ShowProfile(bool show)
        {
            SDVM.ShowDetail = show;
        }
        #endregion

        #region 游戏 - 点名
        /// <summary>
        /// A count of 0 shows the not-ready panel with focus on the back button. A positive count
        /// shows the ready panel with the count and focuses the ready button. When earlier called
        /// students exist, up to four of them are listed and the ready button moves up to 80;
        /// otherwise the name area is hidden and the button sits at 152.
        /// </summary>
        public void ShowRollCallReady(int num)
        {
            RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
            callGrid.Visibility = Visibility.Visible;
            RollingGrid.Visibility = Visibility.Collapsed;
            RCTipGrid.Visibility = Visibility.Collapsed;
            SetRollCallUnzoom();
            if (num == 0)
            {
                NotReadyPanel.Visibility = Visibility.Visible;
                ReadyPanel.Visibility = Visibility.Collapsed;
                BackBtn.Focus();
            }
            else
            {
                List<StudentInfo> l = RainClassroom.Globals.ThisAddIn.Participations.GetCalledListTop(4);
                if (l.Count>0)
                {
                    nameGrid.Visibility = Visibility.Visible;
                    ReadyBtn.Margin = new Thickness(0,80,0,0);
                    // ItemsSource is reset to null first so the list rebuilds even if the same
                    // list instance is assigned again.
                    nameList2.ItemsSource = null;
                    nameList2.ItemsSource = l;
                }
                else
                {
                    nameGrid.Visibility = Visibility.Hidden;
                    ReadyBtn.Margin = new Thickness(0, 152, 0, 0);
                }

                ReadyPanel.Visibility = Visibility.Visible;
                NotReadyPanel.Visibility = Visibility.Collapsed;
                countLabel.Content = num.ToString();
                ReadyBtn.Focus();
            }
        }

        /// <summary>
        /// Switches to the rolling view and starts the parent window's rolling timer with IVAL as
        /// both due time and period. Setting slowDown to false cancels any earlier RollStop. The
        /// start is reported with the given message id, or without one when msgid is null.
        /// </summary>
        public void ShowRollCallStart(int lessonid, int? msgid)
        {
            ReadyPanel.Visibility = Visibility.Collapsed;
            NotReadyPanel.Visibility = Visibility.Collapsed;
            RollingGrid.Visibility = Visibility.Visible;
            interval = IVAL;
            SetRollingBtn(true);//将滚动按钮的值设定位“暂停”
            nameList.ItemsSource = null;
            nameList.ItemsSource = RainClassroom.Globals.ThisAddIn.Participations.GetCalledListTop(4);
            ((NTWin)parentWin).timerRolling.Change(interval, interval);//开始滚动
            slowDown = false;

            if (msgid != null)
                SignInList.CallStarted(lessonid, (int)msgid);
            else
                SignInList.CallStarted(lessonid);
        }

        /// <summary>
        /// The rolling timer is always stopped and the roll button re-enabled, even when the panel
        /// is already hidden. The "call" close message is sent only when wsSend is true.
        /// </summary>
        public void HideRollCall(bool wsSend, bool activateSlideShow)
        {
            ((NTWin)parentWin).timerRolling.Change(-1, -1);//停止滚动
            rollBtn.IsEnabled = true;
            if (callGrid.Visibility == Visibility.Visible)
            {
                callGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                    ResetPointerType();
            }
            if (wsSend)
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "call");
        }

        
        
        #endregion

        #region 课件工具
        /// <summary>
        /// Follows the same close pattern as the other Hide methods. Collapse and pointer reset
        /// happen only if the panel was open, and the close notice, here tagged "post", depends
        /// only on wsSend.
        /// </summary>
        public void HidePost(bool wsSend, bool activateSlideShow)
        {
            if (postGrid.Visibility == Visibility.Visible)
            {
                postGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                    ResetPointerType();
            }
            if (wsSend)
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "post");
        }

        /// <summary>
        /// Same close pattern; the close notice is tagged "subjective".
        /// </summary>
        public void HideSubjQuesReply(bool wsSend, bool activateSlideShow)
        {
            if (subjQuesReplyGrid.Visibility == Visibility.Visible)
            {
                subjQuesReplyGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                    ResetPointerType();
            }
            if (wsSend)
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "subjective");
        }
        /// <summary>
        /// Same close pattern; the close notice is tagged "danmu".
        /// </summary>
        public void HideDanmu(bool wsSend, bool activateSlideShow)
        {
            if (danmuGrid.Visibility == Visibility.Visible)
            {
                danmuGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                    ResetPointerType();
            }
            if (wsSend)
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "danmu");
        }
        #endregion

        /// <summary>
        /// Only collapses the menu. It sends no close message, and by default it leaves the pointer
        /// as it is.
        /// </summary>
        public void HideMenu(bool activateSlideShow = false)
        {
            if (menuGrid.Visibility == Visibility.Visible)
            {
                menuGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                    ResetPointerType();
            }
        }
        #endregion
    }
}
