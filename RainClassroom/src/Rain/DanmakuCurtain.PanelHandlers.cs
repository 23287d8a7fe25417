/*
 * Event handlers and helpers for the lesson control panel's overlay panels: the command menu,
 * slide thumbnails, paper and quiz folders, posts, subjective replies, danmu and problem timers.
 * Menu commands and mouse or button handlers decide which panel is shown, and GridVisibleChanged
 * stops the periodic timers of any panel that is no longer visible. Actions that need a yes or no
 * first store their worker in SendMethod and open the shared confirm grid; SendConfirm_Click then
 * runs whichever worker was stored last. Viewing or sending a post or reply is also reported
 * through ThisAddIn.RainMessager, and the post and reply viewers share a pattern: a view model
 * holds the state and a tool dictionary holds the enabled buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using static RainClassroom.Globals;
using RainClassroom;
using RainClassroom.Lesson;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Diagnostics.PerformanceData;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : System.Windows.Controls.UserControl, IWin
    {
        /// <summary>
        /// Dispatches a menu entry by its Command string; a string that matches no case does
        /// nothing.
        /// </summary>
        private void ExeMenuCommand(MenuItem item)
        {
            switch (item.Command)
            {
                // "sendproblem" and "limitprolong" both open the same timer option list, where the
                // time limit is first set or later changed.
                case "sendproblem": ShowTimerOptions(); break;
                case "showprobresult":
                    {
                        // HasCountableAnswers is a nullable bool here, so only an explicit true
                        // gets the column chart; false or null falls through to the reply list.
                        if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.HasCountableAnswers == true)
                        {
                            // The second argument is the user's PPT config flag
                            // problem_show_answer, passed through unchanged.
                            ShowColumnChart(ProblemSlide.Problem.ProblemID.Value, ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer);
                        }
                        else
                        {
                            ShowReplyList();
                            if (subjReList.Items.Count > 0)
                            {
                                // Preselecting the first reply gives keyboard navigation a
                                // starting point; an empty list is shown with nothing selected.
                                subjReList.SelectedIndex = 0;
                                subjReList.ScrollIntoView(subjReList.Items[0]); 

                            }
                        }
                        break;
                    }
                case "limitprolong": ShowTimerOptions(); break;
                case "endproblem": 
                    {
                        // With no current problem slide or problem, the command does nothing.
                        if (ProblemSlide != null && ProblemSlide.Problem != null)
                        {
                            EndProblemNow(ProblemSlide.Problem.ProblemID.Value);
                        }
                        break;
                    }
                case "showqrcode": ThisAddIn.ShowQRCode(99); break;
                case "showpaper": ShowPaperList(); break;
                // The danmu state changes first; DanmuSwitch then gets the clicked item so the
                // menu can reflect the new state.
                case "danmuon": ThisAddIn.TurnOnDanmu(true, true); DanmuSwitch(item); break;
                case "danmuoff": ThisAddIn.TurnOnDanmu(false, true); DanmuSwitch(item); break;
                case "showdanmu":
                    {
                        ShowDanmuList();
                        if (danmuList.Items.Count > 0)
                        {
                            danmuList.SelectedIndex = 0;
                            danmuList.ScrollIntoView(danmuList.Items[0]);
                        }

                        break;
                    }
                case "showpost":
                    {
                        ShowPostList();
                        if (postList.Items.Count > 0)
                        {
                            postList.SelectedIndex = 0;
                            postList.ScrollIntoView(postList.Items[0]);
                        }
                        break;
                    }
                case "showthumb":
                    {
                        HideMenu();
                        ShowThumbnail();
                        break;
                    }
                case "rollingcall":
                    {
                        // The roll call panel gets the current participant count when it opens.
                        ShowRollCallReady(ThisAddIn.Participations.Count);
                        break;
                    }
                case "endshow":
                    // Any exception from ending the slide show is swallowed, so this menu command
                    // never raises.
                    try
                    {
                        ThisAddIn.SlideShowWnd_EndShow();
                    }
                    catch { }
                        break;
            }
        }

        /// <summary>
        /// Hides the panel that holds the clicked button, found by walking up exactly Button,
        /// StackPanel, Viewbox and then the element to hide; the XAML must keep that nesting,
        /// because each step uses "as" and a different parent type gives null.
        /// </summary>
        private void HideParent(object sender, RoutedEventArgs e)
        {
            ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
            (((((Button)sender).Parent as StackPanel).Parent as Viewbox).Parent as UIElement).Visibility = Visibility.Hidden;
            // After the panel is hidden, focus goes back to the slide show window so slide keys
            // reach the presentation again.
            ThisAddIn.log("HideParent activate slide window", Rain.Conf.Config.LogLevel.INFO);
            ActiveSlideShowWnd();
        }

        private void DanmuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The Grid's Tag acts as the enable flag: only a boxed true lets the click through;
            // null or false is ignored.
            bool? enable = (bool?)((Grid)sender).Tag;
            if (enable == true && danmuList.SelectedItem != null)
            {
                DanmuItemClick();
            }
        }

        private void DanmuItemClick()
        {
            // Danmu list items are KeyValuePair<int, string>; the key and value go to
            // ShowDanmuStill with the active lesson ID and a fresh message ID.
            KeyValuePair<int, string> speaker = (KeyValuePair<int, string>)danmuList.SelectedItem;
            // The list grid is hidden before the still view is shown, so only one of the two is on
            // screen.
            danmuListGrid.Visibility = Visibility.Hidden;
            ShowDanmuStill(ThisAddIn.ActiveLesson.ID, speaker.Key, speaker.Value, RainProtocol.NewMsgID());

        }

        private void HideParentWithAnimation(object sender, RoutedEventArgs e)
        {
            AnimateSlideOut();
        }
        /// <summary>
        /// Grows the slide strip horizontally from 0 to 1 over 0.2 s with a cubic ease-out.
        /// FillBehavior.Stop hands ScaleX back to its base value when the animation ends.
        /// </summary>
        public void AnimateSlideIn()
        {
            var ease = new CubicEase();
            ease.EasingMode = EasingMode.EaseOut;
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = ease
            };
            // Scrolling waits until the strip has finished growing; SelectedIndex must point at an
            // item when this runs.
            animation.Completed += (s, a) =>
            {
                slideList.ScrollIntoView(slideList.Items[slideList.SelectedIndex]);
            };
            slideScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
        }
        /// <summary>
        /// Shrinks the slide strip from 1 to 0 in 0.2 s, then hides the thumbnails; because of
        /// FillBehavior.Stop the scale returns to its base value, and HideThumbnail does the actual
        /// hiding.
        /// </summary>
        public void AnimateSlideOut()
        {
            var ease = new CubicEase();
            ease.EasingMode = EasingMode.EaseOut;
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = ease
            };
            animation.Completed += (s, a) =>
            {
                // The completion work goes through ThisAddIn.Dispatcher.Invoke, so the hide, the
                // timer stop and the window activation run on that dispatcher's thread in this
                // order.
                ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
                    HideThumbnail();
                    // The doubts refresh only serves the thumbnail view, so it is stopped (both
                    // periods infinite) once the strip is gone.
                    doubtsUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    ActiveSlideShowWnd();
                }));
            };
            slideScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
        }

        /// <summary>
        /// Shared IsVisibleChanged handler for the overlay grids; it keeps VisibleElement pointing
        /// at the grid most recently shown and stops refresh timers whose panels are hidden.
        /// </summary>
        private void GridVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                VisibleElement = sender as System.Windows.UIElement;
            }
            else
            {
                // When a grid hides, each timer is checked against its own panel, so a timer keeps
                // running while its panel is still visible even if another grid sent this event.
                VisibleElement = null;
                if (columnChartGrid.Visibility != Visibility.Visible)
                {
                    colChartUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                if (slidesGrid.Visibility != Visibility.Visible)
                {
                    doubtsUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                if (pieChartGrid.Visibility != Visibility.Visible)
                {
                    pieChartUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    // The pie chart panel owns two timers, so both stop together when it hides.
                    paperQuizTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                if (paperGrid.Visibility != Visibility.Visible)
                {
                    quizListTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                // The countdown sync keeps running while a problem is loaded, even when its panel
                // is hidden; only with no problem is it stopped and countTimerStarted reset.
                if (ProblemSlide == null || ProblemSlide.Problem == null)
                {
                    countTimerStarted = false;
                    synCountDownTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }

            // This check runs on both show and hide: whenever the paper grid is visible, the quiz
            // list refresh restarts at once and then repeats every 500 ms.
            if (paperGrid.Visibility == Visibility.Visible)
            {
                quizListTimer.Change(0, 500);
            }
        }



        /// <summary>
        /// Adds the problem commands to the menu when the problem canvas appears and removes them
        /// all when it disappears.
        /// </summary>
        private void ProblemCanvas_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                if (ProblemSlide != null && ProblemSlide.Problem != null)
                {
                    // IsSend chooses between the single pre-send entry and the post-send entries;
                    // the menu cursor then goes to the first row, where those entries were
                    // inserted.
                    SwitchProbMenu(ProblemSlide.Problem.IsSend);
                    menuList.SelectedIndex = 0;
                }
            }
            else
            {
                // On hide, every problemMenus entry is removed from the menu, whichever set was
                // shown.
                for (int i = 0; i < problemMenus.Count; i++)
                {
                    if (menuItems.Contains(problemMenus[i]))
                    {
                        menuItems.Remove(problemMenus[i]);
                    }
                }
            }
            // ItemsSource is assigned again in both branches so the list shows the changed
            // menuItems.
            menuList.ItemsSource = menuItems;
        }

        private void SendProblem_Checked(object sender, RoutedEventArgs e)
        {
            SwitchProbMenu(true);
            menuList.ItemsSource = menuItems;
        }

        private void SendProblem_Unchecked(object sender, RoutedEventArgs e)
        {
            SwitchProbMenu(false);
            menuList.ItemsSource = menuItems;
        }
        /// <summary>
        /// Removes every problemMenus entry that is currently in menuItems and leaves all other
        /// menu entries as they are.
        /// </summary>
        private void ClearProbMenu()
        {
            for (int i = 0; i < problemMenus.Count; i++)
            {
                if (menuItems.Contains(problemMenus[i]))
                {
                    menuItems.Remove(problemMenus[i]);
                }
            }
        }
        /// <summary>
        /// Rebuilds the problem entries at the top of the menu. Before sending, only
        /// problemMenus[0] is shown. After sending, index 1 is always shown, index 2 only when
        /// CDVM.HasLimit, index 3 only while CDVM.Ended is false, and index 0 or any index from 4
        /// up never. Example: sent with no limit and not ended gives [1, 3], inserted at rows 0 and
        /// 1.
        /// </summary>
        private void SwitchProbMenu(bool probSended)
        {
            // Clearing first is what lets the insert loop put the new entries at rows 0 to n-1 in
            // order; without it, stale entries from the other state would stay in the menu.
            ClearProbMenu();
            sendProblemMenu.Clear();
            if (probSended)
            {
                for (int i = 1; i < problemMenus.Count; i++)
                {
                    switch (i)
                    {
                        case 1:
                            sendProblemMenu.Add(problemMenus[i]);
                            continue;
                        case 2:
                            if (CDVM.HasLimit)
                            {
                                sendProblemMenu.Add(problemMenus[i]);
                            }
                            continue;
                        case 3:
                            if (!CDVM.Ended)
                            {
                                sendProblemMenu.Add(problemMenus[i]);
                            }
                            continue;
                        default:
                            continue;
                    }
                }
            }
            else
            {
                sendProblemMenu.Add(problemMenus[0]);
            }
            for (int i = 0; i < sendProblemMenu.Count; i++)
            {
                if (!menuItems.Contains(sendProblemMenu[i]))
                {
                    menuItems.Insert(i, sendProblemMenu[i]);
                }
            }
        }

        /// <summary>
        /// Hides whichever overlay element is current; the full-screen flag that HideCurUIElement
        /// returns through ref is not used here.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            bool isfull = false;
            HideCurUIElement(ref isfull);
        }

        private void PaperFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool? enable = (bool?)((Grid)sender).Tag;
            if (enable == true && paperList.SelectedItem != null)
            {
                PaperFolderClick();
            }
        }
        /// <summary>
        /// Opens the selected folder: the folder ID is stored in QVM.UpperID and FolderLevel goes
        /// up by one, so BackPaperDirectory can undo both and reselect this folder.
        /// </summary>
        private void PaperFolderClick()
        {
            PaperQuizInfo folder = (PaperQuizInfo)paperList.SelectedItem;
            // The user's paper manager loads the folder contents first; the list is then bound to
            // its PaperQuizList.
            ThisAddIn.ActiveUser.PM.UpdatePaperQuizDirectory(folder.Direct_id);
            QVM.UpperID = folder.Direct_id;
            QVM.FolderLevel++;
            paperList.ItemsSource = ThisAddIn.ActiveUser.PM.PaperQuizList;
            // The confirm grid is hidden so an earlier send prompt does not stay over the new
            // folder view.
            sendCGrid.Visibility = Visibility.Hidden;
            paperGrid.Visibility = Visibility.Visible;

            ThisAddIn.NTWinActivate(true);
            if (paperList.Items.Count > 0)
            {
                paperList.SelectedIndex = 0;
                paperList.ScrollIntoView(paperList.Items[paperList.SelectedIndex]);
                // The refresh timer starts only when the folder has items; an empty folder shows
                // the folder-empty notice instead of the root one and focuses the back button.
                quizListTimer.Change(0, 500);
            }
            else
            {
                rootEmpty.Visibility = Visibility.Hidden;
                folderEmpty.Visibility = Visibility.Visible;
                pqBackListBtn.Focus();
            }
        }

        private void PaperItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool? enable = (bool?)((Grid)sender).Tag;
            if (enable == true && paperList.SelectedItem != null)
            {
                PaperItemClick();
            }
        }

        /// <summary>
        /// A paper asks for confirmation before sending, with SendPaper stored as the confirm
        /// action and focus on Cancel, so a stray Enter cancels; any other entry shows its pie
        /// chart straight away and keeps it in PieChartInfo.
        /// </summary>
        private void PaperItemClick()
        {
            PaperQuizInfo paper = (PaperQuizInfo)paperList.SelectedItem;
            if (paper.IsPaper)
            {
                SCVM.StatusClear();
                // The prompt joins the localized "sendconfirm" text with the paper title in 「」
                // brackets and a trailing question mark.
                SCVM.ConfirmText = LHO.GetMsgLableValue("sendconfirm", true) + "「" + paper.Title + "」?";
                SCVM.ConfirmVisible = true;
                SendMethod = new SendDelegate(SendPaper);
                ShowConfirm();
                sendCancelBtn.Focus();
            }
            else
            {
                PieChartInfo = paper;
                ShowPieChart(paper.Quiz_id);

            }
        }
        /// <summary>
        /// Goes up one level: rebinds the list to PM.PathList and selects the entry whose ID equals
        /// id, checking folders by Direct_id, papers by Paper_id and other entries by Quiz_id.
        /// </summary>
        private void BackPaperDirectory(int id)
        {
            QVM.FolderLevel--;
            paperList.ItemsSource = ThisAddIn.ActiveUser.PM.PathList;
            int index = 0;
            for (int i = 0;i < ThisAddIn.ActiveUser.PM.PathList.Count; i++)
            {
                // && binds tighter than ||, so the last two tests read as (IsPaper and Paper_id
                // matches) or (not IsPaper and Quiz_id matches).
                if ((ThisAddIn.ActiveUser.PM.PathList[i].IsFolder && ThisAddIn.ActiveUser.PM.PathList[i].Direct_id == id) || (ThisAddIn.ActiveUser.PM.PathList[i].IsPaper && ThisAddIn.ActiveUser.PM.PathList[i].Paper_id == id || !ThisAddIn.ActiveUser.PM.PathList[i].IsPaper && ThisAddIn.ActiveUser.PM.PathList[i].Quiz_id == id))
                {
                    // The first match wins; when nothing matches, index stays 0 and the first
                    // entry is selected.
                    index = i;break;
                }
            }
            paperList.SelectedIndex = index;
            ThisAddIn.NTWinActivate(true);
            quizListTimer.Change(0, 500);
        }
        private void BackPaperList_Click(object sender, RoutedEventArgs e)
        {
            // UpperID holds the folder most recently entered, so going back reselects that folder
            // in its parent list.
            BackPaperDirectory(QVM.UpperID);
        }

        private void SendConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Runs whichever action the last confirm prompt stored: SendPaper, CollectPaper or
            // SendPost.
            SendMethod.Invoke();

        }

        private void SendCancel_Click(object sender, RoutedEventArgs e)
        {
            sendCGrid.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Sends the selected paper. On success the dialog switches to its sending state and the
        /// list refresh restarts; on failure it shows the failed state and popupTimer starts.
        /// </summary>
        private void SendPaper()
        {
            PaperQuizInfo paper = (PaperQuizInfo)paperList.SelectedItem;
            if (paper.IsPaper)
            {
                // SendQuiz takes the paper by ref, so the paper manager may give back a different
                // PaperQuizInfo instance.
                if (ThisAddIn.ActiveUser.PM.SendQuiz(ref paper))
                {
                    SCVM.StatusClear();
                    SCVM.SendingVisible = true;
                    ShowConfirm();
                    quizListTimer.Change(0, 500);
                }
                else
                {
                    SCVM.StatusClear();
                    SCVM.FailedVisible = true;
                    ShowConfirm();
                    popupTimer.Start();
                }
            }
        }
        /// <summary>
        /// Called when a quiz has been sent; the success state is shown only if the confirm grid is
        /// still open, so a dialog the user already closed does not come back.
        /// </summary>
        public void QuizSended()
        {
            if (sendCGrid.Visibility == Visibility.Visible)
            {
                SCVM.StatusClear();
                SCVM.SuccessVisible = true;
                ShowConfirm();
                popupTimer.Start();
            }
        }
        private void TimerOption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only an item whose Viewbox is scaled above 1.0, the enlarged one, reacts to a click;
            // clicks on items at normal size are ignored.
            if (((((Grid)sender).Parent as Viewbox).LayoutTransform as ScaleTransform).ScaleX > 1.0)
            {
                TimerOptionClick();
            }
        }

        /// <summary>
        /// Sends the time limit chosen in the timer list. A seconds item sends Num as is, a minutes
        /// item sends Num multiplied by IVAL, and any other item, if sendable, clears the limit and
        /// sends -1.
        /// </summary>
        private void TimerOptionClick()
        {
            ProblemTimerItem timeritem = (ProblemTimerItem)timerList.SelectedItem;
            switch (timeritem.NumScale)
            {
                case TimeScale.SECOND:
                    {
                        // HasLimit is set before SendLimit, and SwitchProbMenu reads it later to
                        // decide whether to show problemMenus[2].
                        CDVM.HasLimit = true;
                        SendLimit(Convert.ToInt32(timeritem.Num));
                        break;
                    }
                case TimeScale.MINUTE:
                    {
                        CDVM.HasLimit = true;
                        SendLimit(Convert.ToInt32(timeritem.Num) * IVAL);
                        break;
                    }
                default:
                    {
                        if (timeritem.Sendable)
                        {
                            CDVM.HasLimit = false;
                            SendLimit(-1);
                        }
                        break;
                    }
            }
            // The problem grid closes only for sendable items, so seconds or minutes items that
            // are not marked sendable still send their limit but leave the grid open.
            if (timeritem.Sendable)
            {
                problemGrid.Visibility = Visibility.Hidden;
            }
        }

        private void Thumbnail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((((Grid)sender).LayoutTransform as ScaleTransform).ScaleX > 1.0)
            {
                ThumbnailClick();
            }
        }

        /// <summary>
        /// Jumps to the selected slide and closes the thumbnails, returning true; with no slide
        /// show window handle (0 or less) nothing happens and it returns false.
        /// </summary>
        private bool ThumbnailClick()
        {
            if (((NTWin)parentWin).SlideShowWndHandle > 0)
            {
                Slide slide = (Slide)slideList.SelectedItem;
                // GotoSlide is skipped when the selected slide is already the current one.
                if (slide.SlideIndex != ThisAddIn.CurrentSlideIndex)
                {
                    ThisAddIn.SlideShowWnd_GotoSlide(slide.SlideIndex);
                }
                HideThumbnail();
                return true;
            }
            return false;
        }

        private void PostItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((((Viewbox)sender).LayoutTransform as ScaleTransform).ScaleX > 1.0)
            {
                PostItemClick();
            }
        }

        /// <summary>
        /// ShowPost gets the list index, not the PostInfo, so it relies on postList and the
        /// lesson's post list being in the same order.
        /// </summary>
        private void PostItemClick()
        {
            PostInfo postInfo = (PostInfo)postList.SelectedItem;
            postListGrid.Visibility = Visibility.Hidden;
            ShowPost(postList.SelectedIndex);
        }



        private void RepoItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((((Viewbox)sender).LayoutTransform as ScaleTransform).ScaleX > 1.0)
            {
                ShowSubjQuesReply();
            }
        }

        private void CollectPaper_Click(object sender, RoutedEventArgs e)
        {
            SCVM.StatusClear();
            SCVM.ConfirmText = LHO.GetMsgLableValue("confirmcollect", true);
            SCVM.ConfirmTip = LHO.GetMsgLableValue("confirmcollecttip", true);
            SCVM.ConfirmVisible = true;
            SendMethod = new SendDelegate(CollectPaper);
            ShowConfirm();
            sendCancelBtn.Focus();
        }
        /// <summary>
        /// Ends collection of the lesson's current paper quiz with a POST to the quiz finish
        /// endpoint; no quiz ID (0 or less) means no request.
        /// </summary>
        private void CollectPaper()
        {
            if (ThisAddIn.ActiveLesson.PCRM.QuizID > 0)
            {
                RainUser user = ThisAddIn.ActiveUser;
                UploadResult ur = Utils.PostJSON("/api/quiz/quiz_finish_pc", new { uid = user.UserID, auth = user.Auth, version = "1.3", lng = ResourcesManager.CurrentUsedCultureName, quiz_id = ThisAddIn.ActiveLesson.PCRM.QuizID });
                // Only on success does the dialog close and the collect button turn off; on
                // failure the confirm grid stays as it was.
                if (ur.OK)
                {
                    SCVM.StatusClear();
                    sendCGrid.Visibility = Visibility.Hidden;
                    collectBtn.IsEnabled = false;
                }
            }


        }

        private void SubjReplyList_OnMouseMove(object sender, MouseEventArgs e)
        {
            // The navigation buttons show on any mouse move over the reply list when it has items,
            // and hide when it is empty.
            CVM.NavigateBtnVisible = subjReList.Items.Count>0;
        }

        /// <summary>
        /// With no selection (-1), nothing is selected and the list only scrolls to its first item;
        /// an empty list is left as it is.
        /// </summary>
        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            // Already on the first item: nothing to do.
            if (CurList != null && CurList.SelectedIndex == 0)
            {
                return;
            }
            if (CurList != null && CurList.SelectedIndex > 0)
            {
                CurList.SelectedIndex--;
                ListBox list = CurList as ListBox;
                list.ScrollIntoView(list.Items[list.SelectedIndex]);
            }
            else if (CurList != null && CurList.Items.Count > 0)
            {
                ListBox list = CurList as ListBox;
                list.ScrollIntoView(list.Items[0]);
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // This also returns for an empty list with no selection, because -1 equals Items.Count
            // - 1 when the count is 0.
            if (CurList != null && CurList.SelectedIndex == CurList.Items.Count - 1)
            {
                return;
            }
            if (CurList != null && CurList.SelectedIndex < CurList.Items.Count-1 && CurList.SelectedIndex >= 0 )
            {
                CurList.SelectedIndex++;
                ListBox list = CurList as ListBox;
                list.ScrollIntoView(list.Items[list.SelectedIndex]);
            }
            else if (CurList != null)
            {
                ListBox list = CurList as ListBox;
                list.ScrollIntoView(list.Items[list.Items.Count -1]);
            }
        }



        /// <summary>
        /// Disables Previous on the first post and Next on the last; it never enables them again.
        /// PreviousPost_Click and NextPost_Click do that for the opposite button, and with a single
        /// post both stay disabled.
        /// </summary>
        private void SetPostPNStatus()
        {
            PostTool item = (PostTool)postToolList.SelectedItem;
            if (postList.SelectedIndex == 0)
            {

                postToolDics["toolprevious"].IsEnabled = false;
            }
            if (postList.SelectedIndex == postList.Items.Count - 1)
            {
                postToolDics["toolnext"].IsEnabled = false;
            }
        }

        /// <summary>
        /// Same rule as SetPostPNStatus, applied to the reply tools and subjReList.
        /// </summary>
        private void SetSubjPNStatus()
        {
            SubjTool item = (SubjTool)subjToolList.SelectedItem;
            if (subjReList.SelectedIndex == 0)
            {

                subjToolDics["toolprevious"].IsEnabled = false;
            }
            if (subjReList.SelectedIndex == subjReList.Items.Count - 1)
            {
                subjToolDics["toolnext"].IsEnabled = false;
            }
        }

        /// <summary>
        /// Steps back one post if possible, shows it, and reports it as shown. Stepping back always
        /// makes a next post available, so Next is enabled without a check.
        /// </summary>
        private void PreviousPost_Click(object sender, RoutedEventArgs e)
        {
            object item = postList.SelectedItem;
            if (postList.Items.Count > 0 && postList.SelectedIndex > 0)
            {
                postList.SelectedIndex--;

            }
            postToolDics["toolnext"].IsEnabled = true;
            SetPostItem(postList.SelectedItem as PostInfo);
            SetPostTools();
            postToolList.Focus();
            // The reported ID comes from PM.PostList at postList's index, which needs both lists
            // in the same order; it is sent even when the index did not change.
            ThisAddIn.RainMessager.Send(new
            {
                action = "postshown",
                lesson_id = ThisAddIn.ActiveLesson.ID,
                id = ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID,
                version = RainProtocol.NewMsgID()
            });
        }

        /// <summary>
        /// Mirror of PreviousPost_Click: steps forward, enables Previous and reports the post now
        /// at the selected index.
        /// </summary>
        private void NextPost_Click(object sender, RoutedEventArgs e)
        {
            object item = postList.SelectedItem;
            if (postList.Items.Count > 0 && postList.SelectedIndex < postList.Items.Count - 1)
            {
                postList.SelectedIndex++;

            }
            postToolDics["toolprevious"].IsEnabled = true;
            SetPostItem(postList.SelectedItem as PostInfo);
            SetPostTools();
            postToolList.Focus();
            ThisAddIn.RainMessager.Send(new
            {
                action = "postshown",
                lesson_id = ThisAddIn.ActiveLesson.ID,
                id = ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID,
                version = RainProtocol.NewMsgID()
            });
        }

        /// <summary>
        /// Steps back one reply, enables Next and shows the reply; when already at the first reply
        /// the same reply is shown and reported again.
        /// </summary>
        private void PreviousReply_Click(object sender, RoutedEventArgs e)
        {
            object item = subjReList.SelectedItem;
            if (subjReList.Items.Count > 0 && subjReList.SelectedIndex > 0)
            {
                subjReList.SelectedIndex--;
            }
            subjToolDics["toolnext"].IsEnabled = true;
            ShowReplyItem(subjReList.SelectedItem as SubjQuesReplyInfo);
        }

        private void NextReply_Click(object sender, RoutedEventArgs e)
        {
            object item = subjReList.SelectedItem;
            if (subjReList.Items.Count > 0 && subjReList.SelectedIndex < subjReList.Items.Count - 1)
            {
                subjReList.SelectedIndex++;
            }
            subjToolDics["toolprevious"].IsEnabled = true;
            ShowReplyItem(subjReList.SelectedItem as SubjQuesReplyInfo);
        }
        /// <summary>
        /// Shows a reply in replyGrid, resets the tool cursor to the first tool and reports the
        /// reply as shown with a fresh message ID; a null item does nothing.
        /// </summary>
        private void ShowReplyItem(SubjQuesReplyInfo item)
        {
            if (item != null)
            {
                SetReplyItem(item);
                SetSubjTools();
                subjToolList.SelectedIndex = 0;
                replyGrid.DataContext = item;
                ThisAddIn.RainMessager.Send(new
                {
                    action = "sproblemshown",
                    lesson_id = ThisAddIn.ActiveLesson.ID,
                    id = item.ID,
                    version = RainProtocol.NewMsgID()
                });
                subjToolList.Focus();
            }
        }

        /// <summary>
        /// When the Viewbox is shorter than its text block, the bottom margin is lowered so the box
        /// grows by the ratio of their widths. Example: a 400×200 box over an 800-wide text gives
        /// scale 2 and height 400, so Bottom drops by 200.
        /// </summary>
        private void PostVb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (postTxtVb.ActualHeight < postTb.ActualHeight)
            {
                Thickness m = postTxtVb.Margin;
                // Each further SizeChanged repeats this while the box is still shorter than the
                // text.
                double scale = postTb.ActualWidth / postTxtVb.ActualWidth;
                double height = postTxtVb.ActualHeight * scale;
                m.Bottom -= (height - postTxtVb.ActualHeight);
                postTxtVb.Margin = m;
            }
        }
        /// <summary>
        /// Same margin correction as PostVb_SizeChanged, for the reply text viewbox.
        /// </summary>
        private void SubjVb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (subjTxtVb.ActualHeight < subjTb.ActualHeight)
            {
                Thickness m = subjTxtVb.Margin;
                double scale = subjTb.ActualWidth / subjTxtVb.ActualWidth;
                double height = subjTxtVb.ActualHeight * scale;
                m.Bottom -= (height - subjTxtVb.ActualHeight);
                subjTxtVb.Margin = m;
            }
        }
        /// <summary>
        /// Loads the post into PVM and resets the text margins, which were laid out for a 1366×768
        /// design and are scaled by CVM.WidthScale and HeightScale; with WidthScale 1366 and
        /// HeightScale 768 they are exactly 60, 120, 146 and 88.
        /// </summary>
        private void SetPostItem(PostInfo item)
        {
            PVM.SetModel(item);
            postTxtVb.Margin = new Thickness(
                   60.0 * CVM.WidthScale / 1366.0,
                   120.0 * CVM.HeightScale / 768.0,
                   146.0 * CVM.WidthScale / 1366.0,
                   88.0 * CVM.HeightScale / 768.0);
        }

        private void ShowPostPic_Click(object sender, RoutedEventArgs e)
        {
            ShowPostPic(true);

        }

        private void ShowPostText_Click(object sender, RoutedEventArgs e)
        {
            ShowPostPic(false);

        }
        /// <summary>
        /// Switches between picture and text view: status is cleared, the tools are rebuilt for the
        /// new mode and tool 2 is selected.
        /// </summary>
        private void ShowPostPic(bool showpic)
        {
            ClearPostStatus();
            PVM.ShowPic = showpic;
            SetPostTools();
            postToolList.SelectedIndex = 2;
        }
        private void ClearPostStatus()
        {
            PVM.ClearStatus();
        }

        /// <summary>
        /// Updates the zoom buttons after a zoom change: DoubleScale.Compare sets ReachMax and
        /// ReachMin for the new scale, and the enlarge and narrow tools follow them. Any pan offset
        /// is reset.
        /// </summary>
        private void SetPostZoomStatus()
        {
            DoubleScale.Compare(PVM.ZoomScale);
            PVM.MaxScaleEnable = !DoubleScale.ReachMax;
            PVM.MinScaleEnable = !DoubleScale.ReachMin;
            postToolDics["toolenlarge"].IsEnabled = PVM.MaxScaleEnable;
            postToolDics["toolnarrow"].IsEnabled = PVM.MinScaleEnable;
            PVM.TranslateX = 0.0;
            PVM.TranslateY = 0.0;
            if (postTxtVb.ActualHeight < postTb.ActualHeight)
            {
                Thickness m = postTxtVb.Margin;
                // Text taller than its box is shifted up by half of (Top + box height −
                // HeightScale). Example: Top 120, height 700, HeightScale 768 gives TranslateY
                // −26.
                PVM.TranslateY = -(m.Top + postTxtVb.ActualHeight - CVM.HeightScale) / 2;
            }
        }

        private void PostEnlarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An error from GetNext or from the status update is logged, and the zoom stays as
                // it was.
                PVM.ZoomScale = DoubleScale.GetNext(PVM.ZoomScale);
                SetPostZoomStatus();
            }
            catch (Exception ex)
            {
                ThisAddIn.log(ex.Message, Rain.Conf.Config.LogLevel.ERROR);
            }
        }

        private void PostNarrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PVM.ZoomScale = DoubleScale.GetPrevious(PVM.ZoomScale);
                SetPostZoomStatus();
            }
            catch (Exception ex)
            {
                ThisAddIn.log(ex.Message, Rain.Conf.Config.LogLevel.ERROR);
            }
        }

        private void RotatePostPic_Click(object sender, RoutedEventArgs e)
        {
            // Rotation steps through DoubleAngle's sequence; the pan is reset so the rotated
            // picture starts centred.
            PVM.RotateAngle = DoubleAngle.GetNext(PVM.RotateAngle);
            PVM.TranslateX = 0.0;
            PVM.TranslateY = 0.0;
        }

        private void SendPost_Click(object sender, RoutedEventArgs e)
        {
            
            // Nothing happens while SendEnable is false, for example during the cooldown that
            // SendPost starts.
            if (PVM.SendEnable)
            {
                SCVM.StatusClear();
                SCVM.ConfirmText = LHO.GetMsgLableValue("sendpostconfirm", true);
                SCVM.ConfirmVisible = true;
                SendMethod = new SendDelegate(SendPost);
                ShowConfirm();
                sendCancelBtn.Focus();
            }
        }
        /// <summary>
        /// Sends the selected post to the class. Send is disabled and BtnEnableTimer starts, and
        /// the current view model is kept in ptVM for that timer's callback.
        /// </summary>
        private void SendPost()
        {
            postToolDics["toolsendtoall"].IsEnabled = false;
            sendCGrid.Visibility = Visibility.Hidden;
            ptVM = PVM;
            PVM.SendEnable = false;
            BtnEnableTimer.Start();
            PostInfo item = postList.SelectedItem as PostInfo;
            if (item != null)
            {
                // Unlike the "postshown" messages, "sendpost" carries no version field.
                ThisAddIn.RainMessager.Send(new
                {
                    action = "sendpost",
                    lesson_id = ThisAddIn.ActiveLesson.ID,
                    id = item.ID
                });
                // IsSend is set only after the message has been handed to RainMessager.
                item.IsSend = true;
            }

        }

        private void ShowTimerOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowTimerOptions();
        }

        private void EndProblem_Click(object sender, RoutedEventArgs e)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            { 
                EndProblemNow(ProblemSlide.Problem.ProblemID.Value);
            }
        }

        private void ShowReplyPic_Click(object sender, RoutedEventArgs e)
        {
            ShowReplyPic(true);
        }

        private void ShowReplyText_Click(object sender, RoutedEventArgs e)
        {
            ShowReplyPic(false);
        }
        private void ClearReplyStatus()
        {
            SRVM.ClearStatus();
        }
        /// <summary>
        /// Reply version of ShowPostPic: clears SRVM status, sets the view mode, rebuilds the reply
        /// tools and selects tool 2.
        /// </summary>
        private void ShowReplyPic(bool showpic)
        {
            ClearReplyStatus();
            SRVM.ShowPic = showpic;
            SetSubjTools();
            subjToolList.SelectedIndex = 2;
        }
    }
}
