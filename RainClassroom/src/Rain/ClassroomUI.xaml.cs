/*
 * Drives an overlay that sits over a running slide show and shows one panel at a time: the menu,
 * lists of danmu, posts, papers and short-answer replies, a single post or reply, timer options
 * and slide thumbnails. Each Show method hides the other panels, fills its list from the active
 * lesson or user, sets CurList, selects and scrolls to an item, activates the overlay window and,
 * for single items, reports the shown item through RainMessager. The Hide methods hide their panel
 * and, when asked, hand focus back to the slide show window once no tracked element is visible.
 * HideCurUIElement uses the visible grid's name to choose between closing a panel and stepping
 * back to its parent screen. SetParent must run before any method that casts parentWin to NTWin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Conf;
using Rain.Data;
using RainClassroom.Lesson;
using Rain;
using RainClassroom;
using static RainClassroom.Globals;

namespace Rain
{
    public partial class DanmakuCurtain : System.Windows.Controls.UserControl, IWin
    {
        /// <summary>
        /// Also stops the periodic update that ShowThumbnail starts with Change(0, 3000);
        /// Change(-1, -1) turns the timer off.
        /// </summary>
        public void HideThumbnail(bool activateSlideShow = true)
        {
            // The timer is stopped first, so it stops even when the grid is already hidden.
            doubtsUpdateTimer.Change(-1, -1);
            if (slidesGrid.Visibility == Visibility.Visible)
            {
                slidesGrid.Visibility = Visibility.Hidden;
                // Callers pass false when another panel will open next, so that focus does not
                // jump to the slide show window in between.
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }
        /// <summary>
        /// Does nothing if the list is not visible, so it can be called whatever the current state,
        /// as HideAll does.
        /// </summary>
        public void HideDanmuList(bool activateSlideShow)
        {
            if (danmuListGrid.Visibility == Visibility.Visible)
            {
                danmuListGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }
        /// <summary>
        /// Same pattern as HideDanmuList, for the post list.
        /// </summary>
        public void HidePostList(bool activateSlideShow)
        {
            if (postListGrid.Visibility == Visibility.Visible)
            {
                postListGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }
        /// <summary>
        /// Same pattern, for the paper grid; the current folder level in QVM is left as it is.
        /// </summary>
        public void HidePaperList(bool activateSlideShow)
        {
            if (paperGrid.Visibility == Visibility.Visible)
            {
                paperGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }
        /// <summary>
        /// Same pattern, for the timer options grid that ShowTimerOptions opens.
        /// </summary>
        public void HideProblemGrid(bool activateSlideShow)
        {
            if (problemGrid.Visibility == Visibility.Visible)
            {
                problemGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }
        /// <summary>
        /// Shows one danmu on its own. There is no list to navigate, so CurList is cleared and the
        /// deferred focus logic in DelayedAction skips this panel.
        /// </summary>
        public void ShowDanmuStill(int lessonid, int danmuid, string danmu, int msgid)
        {
            HideUIExcept(danmuGrid);
            danmuGrid.Visibility = Visibility.Visible;
            VisibleElement = danmuGrid;
            CurList = null;
            ThisAddIn.NTWinActivate(true);
            DVM.Danmu = danmu;
            DVM.ID = danmuid;
            // The acknowledgement echoes the lessonid, danmuid and msgid it received, rather than
            // making a new msgid.
            ThisAddIn.RainMessager.Send(new { op = "danmushown", lessonid, danmuid, msgid });
        }

        /// <summary>
        /// Opens the paper and quiz browser at its root folder and reloads the directory before
        /// binding PathList.
        /// </summary>
        public void ShowPaperList()
        {
            HideUIExcept(paperGrid);
            CurList = paperList;
            // Level 0 marks the root. HideCurUIElement checks it to decide whether Back leaves the
            // paper grid or moves up one folder.
            QVM.FolderLevel = 0;
            ThisAddIn.ActiveUser.PM.GetPaperQuizDirectory();
            paperList.ItemsSource = ThisAddIn.ActiveUser.PM.PathList;
            sendCGrid.Visibility = Visibility.Hidden;
            paperGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);

            if (paperList.Items.Count > 0)
            {
                paperList.SelectedIndex = 0;
                paperList.ScrollIntoView(paperList.Items[paperList.SelectedIndex]);
                // Starts quizListTimer at once and then every 500 ms, but only when there is
                // something to select.
                quizListTimer.Change(0, 500);
            }
            else
            {
                // With an empty root, the empty-root label is shown and focus goes to the back
                // button, so the keyboard still has a target.
                rootEmpty.Visibility = Visibility.Visible;
                folderEmpty.Visibility = Visibility.Hidden;
                pqBackBtn.Focus();
            }
        }
        /// <summary>
        /// With an id, selects the danmu whose key matches it. If no key matches, it keeps the
        /// index that was selected before the reload. With the default -1 it selects the first
        /// item.
        /// </summary>
        public void ShowDanmuList(int id = -1)
        {
            HideUIExcept(danmuListGrid);

            // The previous selection is read before the list is reloaded. A SelectedIndex of -1
            // (nothing selected) becomes 0.
            int selectedindex = 0;
            if (danmuList.Items.Count > 0)
            {
                selectedindex = danmuList.SelectedIndex > 0 ? danmuList.SelectedIndex : 0;
            }
            ThisAddIn.ActiveLesson.DM.GetDanmuList();
            danmuList.ItemsSource = ThisAddIn.ActiveLesson.DM.DanmuList;
            CurList = danmuList;
            danmuListGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            if (danmuList.Items.Count > 0)
            {
                if (id != -1)
                {
                    for (int j = 0; j < danmuList.Items.Count; j++)
                    {
                        // Items are KeyValuePair<int, string> entries, and only the Key is
                        // compared with the requested id.
                        if (((KeyValuePair<int, string>)danmuList.Items[j]).Key == id)
                        {
                            selectedindex = j;
                            break;
                        }
                    }
                }
                else
                {
                    selectedindex = 0;
                }
                danmuList.SelectedIndex = selectedindex;
                danmuList.ScrollIntoView(danmuList.Items[danmuList.SelectedIndex]);
            }
            else
            {
                // With an empty list, the label text comes from the "danmutip1" key while danmu is
                // on and from "danmutip2" while it is off.
                if (ThisAddIn.ActiveLesson.DanmuOn)
                {
                    noDanmuLabel.Content = LHO.GetMsgLableValue("danmutip1", true);
                }
                else
                {
                    noDanmuLabel.Content = LHO.GetMsgLableValue("danmutip2", true);
                }
                dBackBtn.Focus();
            }
        }

        /// <summary>
        /// Keeps the selection at the same distance from the end of the list across a reload. The
        /// old count and selected index are captured before PostList is rebound.
        /// </summary>
        public void ShowPostList(bool refresh = true)
        {
            HideUIExcept(postListGrid);
            CurList = postList;
            int selectedindex = 0;
            // The count taken here, before the reload, is the baseline for shifting the index
            // below.
            int itemscount = postList.Items.Count;
            if (postList.Items.Count > 0)
            {
                selectedindex = postList.SelectedIndex > 0 ? postList.SelectedIndex : 0;
            }
            postListGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            // With refresh, the posts are reloaded and profile visibility comes from the lesson's
            // post manager. Without it, the existing list is reused and the user's
            // show_user_profile setting applies. Back from a single post calls this with false.
            if (refresh)
            {
                ThisAddIn.ActiveLesson.PM.GetPostList();
                SDVM.ShowDetail = ThisAddIn.ActiveLesson.PM.ShowProfile;//刷新列表的时候更新是否显示
            }
            else
            {
                SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
            }
            postList.ItemsSource = ThisAddIn.ActiveLesson.PM.PostList;
            if (postList.Items.Count > 0)
            {
                // When the list was empty before, there is no old position to keep, so the first
                // post is selected.
                if (itemscount == 0)
                {
                    postList.SelectedIndex = 0;
                }
                else
                {
                    // The index moves by the number of posts added. With index 2, 5 posts before
                    // and 8 after, 2 + 8 - 5 = 5 is selected.
                    postList.SelectedIndex = Math.Max(selectedindex + postList.Items.Count - itemscount, 0);
                }
                // If the list shrank, the shifted index can go negative and is clamped to 0 before
                // it is set. With index 3, 10 posts before and 5 after, 3 + 5 - 10 = -2, so 0 is
                // selected.
                postList.SelectedIndex = postList.SelectedIndex > 0 ? postList.SelectedIndex : 0;
                postList.ScrollIntoView(postList.Items[postList.SelectedIndex]);
            }
            else
            {
                pBackBtn.Focus();
            }
        }

        /// <summary>
        /// Updates the send state only when the affected post is the one open now; the post manager
        /// is updated in every case.
        /// </summary>
        public void PostSend(int lessonid, int postid, bool issend)
        {
            if (PVM.ID == postid)
            {
                PVM.SendEnable = !issend;
                // The last entry of postToolItems carries the send state; SetPostTools sets it the
                // same way.
                postToolItems[postToolItems.Count - 1].IsEnabled = PVM.SendEnable;
            }
            ThisAddIn.ActiveLesson.PM.PostSend(postid, issend);
        }

        /// <summary>
        /// Works only while the current slide holds a ShortAnswer problem. Otherwise the notice is
        /// dropped and no manager is updated.
        /// </summary>
        public void SubjQuesReplySend(int lessonid, int spid, bool issend)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                RainClassroom.Problem.RainProblem pro = ProblemSlide.Problem;
                // The reply manager is created the first time it is needed and then reused by
                // every reply method here.
                if (pro.SQM == null)
                {
                    pro.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, pro.ProblemID.Value);
                }
                pro.SQM.SubjReplySend(spid, issend);
                // Only the reply on screen has its send button changed.
                if (SRVM.ID == spid)
                {
                    SRVM.SendEnable = !issend;
                    subjToolItems[subjToolItems.Count - 1].IsEnabled = SRVM.SendEnable;
                }
            }
        }

        /// <summary>
        /// Reloads the posts around postid, selects it (or the first post if the manager returns a
        /// negative index) and acknowledges with a new msgid. With an empty list, the grid is shown
        /// but no post is bound and nothing is sent.
        /// </summary>
        public void ShowPost(int lessonid, int postid, bool showProfile)
        {
            HideUIExcept(postGrid);
            CurList = postToolList;
            postToolList.SelectedIndex = 0;
            // This requires postToolList to have at least one item, because Items[0] is read
            // directly.
            postToolList.ScrollIntoView(postToolList.Items[0]);
            SDVM.ShowDetail = showProfile;
            postGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            ThisAddIn.ActiveLesson.PM.GetPostList(postid);
            postList.ItemsSource = ThisAddIn.ActiveLesson.PM.PostList;
            if (ThisAddIn.ActiveLesson.PM.PostList.Count > 0)
            {
                int index = ThisAddIn.ActiveLesson.PM.GetSelectedIndex(postid);
                postList.SelectedIndex = index >= 0 ? index : 0;
                SetPostItem(postList.SelectedItem as PostInfo);
                SetPostTools();
                postToolList.Focus();
                // The id sent is that of the selected post, which is the first post whenever
                // postid was not found.
                ThisAddIn.RainMessager.Send(new { op = "postshown", lessonid = ThisAddIn.ActiveLesson.ID,
                    postid = ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID, msgid = RainProtocol.NewMsgID() });
            }
        }
        /// <summary>
        /// Shows the post at index in the current PostList without reloading it. index must be
        /// valid there, because it also indexes PostList for the message.
        /// </summary>
        public void ShowPost(int index)
        {
            HideUIExcept(postGrid);
            CurList = postToolList;
            postToolList.SelectedIndex = 0;
            postToolList.ScrollIntoView(postToolList.Items[0]);
            // Profile visibility comes from the user's setting here, not from a value passed by
            // the caller.
            SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
            postGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            postList.ItemsSource = ThisAddIn.ActiveLesson.PM.PostList;
            postList.SelectedIndex = index;
            SetPostItem(postList.SelectedItem as PostInfo);
            SetPostTools();
            postToolList.Focus();
            ThisAddIn.RainMessager.Send(new { op = "postshown", lessonid = ThisAddIn.ActiveLesson.ID,
                    postid = ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID, msgid = RainProtocol.NewMsgID() });
        }

        /// <summary>
        /// Rebuilds the post toolbar for the bound post. Any picture/text toggle is removed first,
        /// every tool is enabled except rotate while text is shown, then the matching toggle is put
        /// back only when the post has both a picture and text.
        /// </summary>
        private void SetPostTools()
        {
            for (int i = 0; i < pictextDic.Count; i++)
            {
                // The loop runs over pictextDic, not over postToolItems, so removing entries
                // cannot skip a tool. Removing first keeps repeated calls from stacking toggles.
                if (postToolItems.Contains(pictextDic.ElementAt(i).Value))//移除图文切换按钮
                {
                    postToolItems.Remove(pictextDic.ElementAt(i).Value);
                }
            }
            for (int i = 0; i < postToolItems.Count; i++)
            {
                // Rotate makes sense only while the picture is shown, so it is disabled in text
                // view.
                if (!PVM.ShowPic && postToolItems[i].TKey == "toolrotate")//设置禁用项
                {
                    postToolItems[i].IsEnabled = false;
                }
                else
                {
                    postToolItems[i].IsEnabled = true;
                }
            }
            // In picture view the "toolshowtext" entry goes in, and in text view the "toolshowpic"
            // entry. Position 2 needs at least two tools in the list.
            if (PVM.HasPic && PVM.HasText)//修改并加入图文切换按钮
            {
                if (PVM.ShowPic)
                {
                    postToolItems.Insert(2, pictextDic["toolshowtext"]);
                }
                else
                {
                    postToolItems.Insert(2, pictextDic["toolshowpic"]);
                }
            }
            // Set after the loop, because the loop enabled every tool, including the last one.
            postToolItems[postToolItems.Count - 1].IsEnabled = PVM.SendEnable;
            SetPostPNStatus();
        }

        /// <summary>
        /// Mirrors SetPostTools for the reply toolbar, using SRVM and SetSubjPNStatus.
        /// </summary>
        private void SetSubjTools()
        {
            for (int i = 0; i < pictextDic.Count; i++)
            {
                if (subjToolItems.Contains(pictextDic.ElementAt(i).Value))//移除图文切换按钮
                {
                    subjToolItems.Remove(pictextDic.ElementAt(i).Value);
                }
            }
            for (int i = 0; i < subjToolItems.Count; i++)
            {
                if (!SRVM.ShowPic && subjToolItems[i].TKey == "toolrotate")//设置禁用项
                {
                    subjToolItems[i].IsEnabled = false;
                }
                else
                {
                    subjToolItems[i].IsEnabled = true;
                }
            }
            if (SRVM.HasPic && SRVM.HasText)//修改并加入图文切换按钮
            {
                if (SRVM.ShowPic)
                {
                    subjToolItems.Insert(2, pictextDic["toolshowtext"]);
                }
                else
                {
                    subjToolItems.Insert(2, pictextDic["toolshowpic"]);
                }
            }
            subjToolItems[subjToolItems.Count - 1].IsEnabled = SRVM.SendEnable;
            SetSubjPNStatus();
        }

        /// <summary>
        /// Marks the quiz as collected, clears the send status and closes the send confirmation
        /// grid.
        /// </summary>
        public void QuizCollected()
        {
            PRVM.IsCollected = true;
            SCVM.StatusClear();
            sendCGrid.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Opens one short-answer reply by id: it fetches and binds the reply, reloads the reply
        /// list, rebuilds the tools and acknowledges with the caller's msgid. If the slide has no
        /// ShortAnswer problem, the grid still opens with only the toolbar focused and nothing is
        /// sent.
        /// </summary>
        public void ShowSubjQuesReply(int lessonid, int spid, int msgid, bool showProfile)
        {
            HideUIExcept(subjQuesReplyGrid);
            CurList = subjToolList;
            subjToolList.ItemsSource = subjToolItems;
            subjToolList.SelectedIndex = 0;
            subjToolList.ScrollIntoView(subjToolList.Items[0]);
            SDVM.ShowDetail = showProfile;
            subjQuesReplyGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                RainClassroom.Problem.RainProblem pro = ProblemSlide.Problem;
                if (pro.SQM == null)
                {
                    pro.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, pro.ProblemID.Value);
                }
                // GetReplyInfo must come before ReplyItem is read, and GetReplyList before
                // ReplyList is bound.
                pro.SQM.GetReplyInfo(spid);
                replyGrid.DataContext = pro.SQM.ReplyItem;
                pro.SQM.GetReplyList();
                subjReList.ItemsSource = pro.SQM.ReplyList;
                SetReplyItem(pro.SQM.ReplyItem);
                SetSubjTools();
                // Selection is set again after SetSubjTools, because that call removes and inserts
                // entries in subjToolItems.
                subjToolList.SelectedIndex = 0;
                subjToolList.ScrollIntoView(subjToolList.Items[0]);
                ThisAddIn.RainMessager.Send(new { op = "sproblemshown", lessonid, spid, msgid });
            }
            subjToolList.Focus();
        }
        /// <summary>
        /// Opens whatever reply is selected in subjReList, without fetching. It depends on
        /// ShowReplyList having filled and selected that list, and it sends nothing if no reply is
        /// selected.
        /// </summary>
        public void ShowSubjQuesReply()
        {
            HideUIExcept(subjQuesReplyGrid);
            CurList = subjToolList;
            subjToolList.ItemsSource = subjToolItems;
            subjToolList.SelectedIndex = 0;
            SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
            subjQuesReplyGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                RainClassroom.Problem.RainProblem pro = ProblemSlide.Problem;
                if (pro.SQM == null)
                {
                    pro.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, pro.ProblemID.Value);
                }
                SubjQuesReplyInfo item = subjReList.SelectedItem as SubjQuesReplyInfo;
                if (item != null)
                {
                    SetReplyItem(item);
                    SetSubjTools();
                    subjToolList.SelectedIndex = 0;
                    replyGrid.DataContext = item;
                    ThisAddIn.RainMessager.Send(new { op = "sproblemshown", lessonid = ThisAddIn.ActiveLesson.ID, spid = item.ID,
                        msgid = RainProtocol.NewMsgID() });
                }
            }
            subjToolList.Focus();
        }
        /// <summary>
        /// Like ShowDanmuList, but for short-answer replies, matched by ID. The navigate button is
        /// hidden first and shown again only when the list has items and no USB device is attached.
        /// </summary>
        public void ShowReplyList(int spid = -1)
        {
            CVM.NavigateBtnVisible = false;
            HideUIExcept(subjReListGrid);
            int selectedindex = 0;
            if (subjReList.Items.Count > 0)
            {
                selectedindex = subjReList.SelectedIndex > 0 ? subjReList.SelectedIndex : 0;
            }
            CurList = subjReList;

            subjReListGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.Type == "ShortAnswer")
            {
                RainClassroom.Problem.RainProblem pro = ProblemSlide.Problem;
                if (pro.SQM == null)
                {
                    pro.SQM = new SubjQuesManager(ThisAddIn.ActiveLesson.ID, pro.ProblemID.Value);
                }
                // Profile detail stays off while the list reloads, then follows the manager's
                // ShowProfile.
                SDVM.ShowDetail = false;
                subjReList.ItemsSource = pro.SQM.ReplyList;
                pro.SQM.GetReplyList();
                SDVM.ShowDetail = pro.SQM.ShowProfile;
            }
            if (subjReList.Items.Count > 0)
            {
                if (spid != -1)
                {
                    for (int j = 0; j < subjReList.Items.Count; j++)
                    {
                        if ((subjReList.Items[j] as SubjQuesReplyInfo).ID == spid)
                        {
                            selectedindex = j;
                            break;
                        }
                    }
                }
                else
                {
                    selectedindex = 0;
                }
                subjReList.SelectedIndex = selectedindex;
                subjReList.ScrollIntoView(subjReList.Items[subjReList.SelectedIndex]);
                // parentWin is cast to NTWin here, so SetParent must have been called.
                if (!((NTWin)parentWin).HasRainUSBDevice)//修改“下一页”按钮的可见性
                {
                    CVM.NavigateBtnVisible = true;
                }
            }
        }
        /// <summary>
        /// Same pattern as the other Hide methods, for the reply list.
        /// </summary>
        public void HideReplyList(bool activateSlideShow)
        {
            if (subjReListGrid.Visibility == Visibility.Visible)
            {
                subjReListGrid.Visibility = Visibility.Hidden;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
        }

        /// <summary>
        /// Binds the reply and scales the text margins from a 1366 x 768 base. With WidthScale
        /// 2732, the left margin is 60 * 2732 / 1366 = 120.
        /// </summary>
        private void SetReplyItem(SubjQuesReplyInfo item)
        {
            SRVM.SetModel(item);
            subjTxtVb.Margin = new Thickness(60d * CVM.WidthScale / 1366d, 120d * CVM.HeightScale / 768d, 146d * CVM.WidthScale / 1366d, 88d * CVM.HeightScale / 768d);
        }

        /// <summary>
        /// Handles close and back keys for whichever panel is visible. With back false, the panel
        /// closes and focus may return to the slides. With back true, the parent screen opens
        /// instead: the menu, the post list, the danmu list at the same danmu, the parent folder or
        /// the reply list at the same reply.
        /// </summary>
        public void HideCurUIElement(ref bool handled, bool back = false)
        {
            // An open send confirmation is closed on its own, and handled is left untouched.
            if (sendCGrid.Visibility == Visibility.Visible)
            {
                sendCGrid.Visibility = Visibility.Hidden;
                return;
            }

            if (VisibleElement != null)
            {
                // The cases match the grids' element names, so renaming a grid in XAML silently
                // drops it into default, where handled stays unchanged.
                switch ((VisibleElement as FrameworkElement).Name)
                {
                    case "menuGrid":
                        HideMenu(true);
                        handled = true;
                        break;
                    case "callGrid":
                        if (!back)
                        {
                            HideRollCall(true, true);
                        }
                        else
                        {
                            HideRollCall(true, false);
                            ShowMenu();
                        }
                        handled = true;
                        break;
                    case "postGrid":
                        if (!back)
                        {
                            HidePost(true, true);
                        }
                        else
                        {
                            HidePost(true, false);
                            // false reuses the loaded posts, so the list position survives
                            // returning from a post.
                            ShowPostList(false);
                        }
                        handled = true;
                        break;
                    case "danmuGrid":
                        if (!back)
                        {
                            HideDanmu(true, true);
                        }
                        else
                        {
                            HideDanmu(true,false);
                            // DVM.ID still holds the danmu that was just shown, so the list
                            // reopens on it.
                            ShowDanmuList(DVM.ID);
                        }
                        handled = true;
                        break;
                    case "slidesGrid":
                        HideThumbnail(true);
                        handled = true;
                        break;
                    case "danmuListGrid":
                        if (!back)
                        {
                            HideDanmuList(true);
                        }
                        else
                        {
                            HideDanmuList(false);
                            ShowMenu();
                        }
                        handled = true;
                        break;
                    case "postListGrid":
                        if (!back)
                        {
                            HidePostList(true);
                        }
                        else
                        {
                            HidePostList(false);
                            ShowMenu();
                        }
                        handled = true;
                        break;
                    case "paperGrid":
                        // At the root, Back leaves the paper grid for the menu. Deeper, Back moves
                        // up to QVM.UpperID and the paper grid stays open.
                        if (QVM.FolderLevel == 0)
                        {
                            if (!back)
                            {
                                HidePaperList(true);
                            }
                            else
                            {
                                HidePaperList(false);
                                ShowMenu();
                            }
                            handled = true;
                        }
                        else
                        {
                            if (!back)
                            {
                                HidePaperList(true);
                            }
                            else
                            {
                                BackPaperDirectory(QVM.UpperID);
                            }
                            handled = true;
                        }
                        break;
                    case "problemGrid":
                        if (!back)
                        {
                            HideProblemGrid(true);
                        }
                        else
                        {
                            HideProblemGrid(false);
                            ShowMenu();
                        }
                        handled = true;
                        break;
                    case "columnChartGrid":
                        if (!back)
                        {
                            HideColumnChart(true, true);
                        }
                        else
                        {
                            HideColumnChart(true, false);
                            ShowMenu();
                        }
                        handled = true;
                        break;
                    case "pieChartGrid":
                        if (!back)
                        {
                            HidePieChart(true, true);
                        }
                        else
                        {
                            HidePieChart(true, false);
                            // Returns to the paper grid without reloading or reselecting, unlike
                            // ShowPaperList.
                            HideUIExcept(paperGrid);
                            CurList = paperList;
                            paperGrid.Visibility = Visibility.Visible;
                            ThisAddIn.NTWinActivate(true);
                        }
                        handled = true;
                        break;
                    case "subjReListGrid":
                        if (!back)
                        {
                            HideReplyList(true);
                        }
                        else
                        {
                            HideReplyList(false);
                            ShowMenu();
                        }
                        handled = true;
                        break;
                    case "subjQuesReplyGrid":
                        if (!back)
                        {
                            HideSubjQuesReply(true, true);
                        }
                        else
                        {
                            HideSubjQuesReply(true, false);
                            // The DataContext was set by ShowSubjQuesReply, so the reply list
                            // reopens on the same reply.
                            SubjQuesReplyInfo info = replyGrid.DataContext as SubjQuesReplyInfo;
                            ShowReplyList(info.ID);
                        }
                        handled = true;
                        break;
                    default:
                        break;
                }
                // The device-changed refresh runs only after a plain close, because back
                // navigation has already opened another panel.
                if(handled && !back)
                {
                    ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
                }
            }
        }

        /// <summary>
        /// Every Hide call gets false, so no single one activates the slide show window; activation
        /// happens once afterwards. With wsSend, the server is told that "all" masks closed.
        /// </summary>
        public void HideAll(bool wsSend)
        {
            HideRollCall(false, false);
            HidePost(false, false);
            HideDanmu(false, false);
            HideSubjQuesReply(false, false);
            HideThumbnail(false);
            HideColumnChart(false, false);
            HidePieChart(false, false);
            HidePostList(false);
            HideDanmuList(false);
            HidePaperList(false);
            HideReplyList(false);
            HideProblemGrid(false);
            HideMenu(false);
            ThisAddIn.log("HideAll activate slide window", Config.LogLevel.DEBUG);
            ActiveSlideShowWnd();
            if (wsSend)
            {
                RainProtocol.WSSend_ClosedMask(ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "all");
            }
        }

        /// <summary>
        /// Hides the problem canvas along with its send and counting viewboxes; VisibleElement is
        /// not touched.
        /// </summary>
        public void HideProblemCanvas()
        {
            moocCanvas.Visibility = Visibility.Hidden;
            sendViewbox.Visibility = Visibility.Hidden;
            countingViewbox.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// The slide show window is activated only when no tracked element is still visible, so
        /// hiding one panel while another shows keeps the overlay focused.
        /// </summary>
        private void ResetPointerType()
        {
            if (VisibleElement == null || VisibleElement.Visibility != Visibility.Visible)
            {
                ThisAddIn.SlideShowWndActivate((parentWin as NTWin).SlideShowWndHandle);
            }
        }
        /// <summary>
        /// Same check as ResetPointerType; HideAll calls this one.
        /// </summary>
        internal void ActiveSlideShowWnd()
        {
            if (VisibleElement == null || VisibleElement.Visibility != Visibility.Visible)
            {
                ThisAddIn.SlideShowWndActivate((parentWin as NTWin).SlideShowWndHandle);
            }
        }

        private void ShowStartRolling_Click(object sender, RoutedEventArgs e)
        {
            ShowRollCallStart(ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
        }

        /// <summary>
        /// For "call": -1 when the roll-call grid is collapsed, 0 while the ready panel shows, 1
        /// while rolling with rollBtn checked and 2 while rolling with it unchecked. Any other
        /// type, or a grid that is hidden rather than collapsed with neither panel visible, gives
        /// -1.
        /// </summary>
        public int GetStatusCode(string type)
        {
            int statusCode = -1;
            if (type == "call")
            {
                if (callGrid.Visibility == Visibility.Collapsed)
                {
                    statusCode = -1;
                }
                else if (ReadyPanel.Visibility == Visibility.Visible)
                {
                    statusCode = 0;
                }
                else if (RollingGrid.Visibility == Visibility.Visible)
                {
                    if (rollBtn.IsChecked == true)
                    {
                        statusCode = 1;
                    }
                    else
                    {
                        statusCode = 2;
                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Removes the danmu elements from the curtain and, if dm exists, clears its in-line state.
        /// </summary>
        public void ClearDanmu()
        {
            curtain.Children.Clear();
            if (dm != null)
            {
                dm.ClearInLine();
            }
        }

        /// <summary>
        /// Opens the main menu, selecting the first entry if nothing is selected, and refreshes the
        /// unread post count.
        /// </summary>
        public void ShowMenu()
        {
            HideUIExcept(menuGrid);
            CurList = menuList;
            menuGrid.Visibility = Visibility.Visible;
            if (menuList.SelectedIndex < 0)
            {
                menuList.SelectedIndex = 0;
            }
            menuList.ScrollIntoView(menuList.Items[menuList.SelectedIndex]);
            ThisAddIn.log("ShowMenu activate parent window", Config.LogLevel.DEBUG);
            ThisAddIn.NTWinActivate(true);
            int unreadNum = ThisAddIn.ActiveLesson.PM.GetUnreadPostNum();
            // The count is capped at 99, so 150 unread shows as 99.
            if (unreadNum > 99)
            {
                unreadNum = 99;
            }
            // The unread count goes on the third entry from the end, so the menu needs at least
            // three items.
            menuItems[menuItems.Count - 3].UnreadNum = unreadNum;
        }

        /// <summary>
        /// Focus cannot move to an item until its container exists. Once the generator reports
        /// ContainersGenerated, the focus move is queued at Input priority.
        /// </summary>
        private void CurItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (CurList != null && VisibleElement != null && CurList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && CurList.SelectedIndex >= 0)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(DelayedAction));
            }
        }

        /// <summary>
        /// The conditions are checked again because the panel or selection may change before the
        /// queued call runs. Logical focus in VisibleElement's scope moves to the selected
        /// container, then keyboard focus goes to the list.
        /// </summary>
        private void DelayedAction()
        {
            if (CurList != null && VisibleElement != null && CurList.SelectedIndex >= 0)
            {
                var curItem = CurList.ItemContainerGenerator.ContainerFromIndex(CurList.SelectedIndex) as ListBoxItem;
                FocusManager.SetFocusedElement(VisibleElement, curItem);
                CurList.Focus();
            }
        }

        /// <summary>
        /// Returns without showing anything when the slide has no problem. Short-answer problems
        /// get sProbTimers and others get probTimers.
        /// </summary>
        public void ShowTimerOptions()
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
            {
                return;
            }
            if (ProblemSlide.Problem.Type == "ShortAnswer")
            {
                timerList.ItemsSource = sProbTimers;
            }
            else
            {
                timerList.ItemsSource = probTimers;
            }
            HideUIExcept(problemGrid);
            CurList = timerList;
            timerList.SelectedIndex = 0;
            timerList.ScrollIntoView(timerList.Items[timerList.SelectedIndex]);//修改当前视角
            problemGrid.Visibility = Visibility.Visible;
            ThisAddIn.NTWinActivate(true);
        }

        /// <summary>
        /// Copies the presentation's slides into the bound collection, selects the current slide
        /// and starts the periodic update every 3000 ms. CurrentSlideIndex is treated as 1-based,
        /// so slide 3 selects index 2.
        /// </summary>
        public void ShowThumbnail()
        {
            slides.Clear();
            for (int i = 0; i < ThisAddIn.ActivePres.Slides.Count; i++)
            {
                slides.Add(ThisAddIn.ActivePres.Slides[i]);
            }
            slideList.ItemsSource = slides;
            CurList = slideList;
            slidesGrid.Visibility = Visibility.Visible;
            AnimateSlideIn();
            ThisAddIn.NTWinActivate(true);
            slideList.SelectedIndex = ThisAddIn.CurrentSlideIndex - 1;
            doubtsUpdateTimer.Change(0, 3000);
        }

        /// <summary>
        /// Stores the owning window and subscribes to its USB device changes; every later NTWin
        /// cast depends on this.
        /// </summary>
        public void SetParent(Window win)
        {
            parentWin = win;
            ((NTWin)parentWin).RainUSBDeviceChanged += DanmakuCurtain_RainUSBDeviceChanged;
        }

        /// <summary>
        /// The page-turn notice is visible while a device is present, and focus is restored
        /// afterwards.
        /// </summary>
        private void DanmakuCurtain_RainUSBDeviceChanged(object sender, EventArgs e)
        {
            CVM.NoticeBarVisible = ((NTWin)parentWin).HasRainUSBDevice;//修改“使用教鞭翻页”提示的可见性
            SetFocus();
        }

        /// <summary>
        /// Acts only on an item whose Viewbox is scaled above 1; a click on an unscaled item does
        /// nothing here.
        /// </summary>
        private void menuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (((((sender as Grid).Parent as Viewbox).LayoutTransform) as ScaleTransform).ScaleX > 1)
            {
                selectedMenu = menuList.SelectedItem as MenuItem;
                if (selectedMenu != null)
                {
                    menuGrid.Visibility = Visibility.Hidden;
                    ExeMenuCommand(selectedMenu);
                }
            }
        }

        /// <summary>
        /// Swaps the menu entry whose Command matches the new state with the spare danmuSwitch
        /// entry. The button then takes the off resources while danmu is on, and the on resources
        /// otherwise.
        /// </summary>
        public void DanmuSwitch(bool danmuOn)
        {
            string toolSwitch = "danmuoff";
            if (danmuOn)
            {
                toolSwitch = "danmuon";
            }
            // Only the first matching entry is swapped. If none matches, the menu stays the same
            // but the button is still updated.
            for (int i = 0; i < menuItems.Count; i++)
            {
                if (menuItems[i].Command == toolSwitch)
                {
                    DanmuSwitch(menuItems[i]);
                    break;
                }
            }
            if (danmuOn)
            {
                DanmuBtn.Text = RainData.Properties.Resources.offdanmu;
                DanmuBtn.Image = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.offdmu);
            }
            else
            {
                DanmuBtn.Text = RainData.Properties.Resources.ondanmu;
                DanmuBtn.Image = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.ondmu);
            }
        }

        /// <summary>
        /// Exchanges keys and command between a menu entry and the spare danmuSwitch item. The
        /// item's values are copied into locals first, because SetSwitch overwrites them.
        /// </summary>
        private void DanmuSwitch(MenuItem item)
        {
            string tKey = item.TKey;
            string pKey = item.PKey;
            string command = item.Command;
            item.SetSwitch(danmuSwitch.TKey, danmuSwitch.PKey, danmuSwitch.Command, null);
            danmuSwitch.SetSwitch(tKey, pKey, command, null);
        }

        /// <summary>
        /// Swaps only TKey and PKey between two tool items; IsEnabled and any other state stay on
        /// their own items.
        /// </summary>
        private void ToolItemSwitch(ToolItem itemA, ToolItem itemB)
        {
            string tkey = itemA.TKey;
            string pkey = itemA.PKey;
            itemA.TKey = itemB.TKey;
            itemA.PKey = itemB.PKey;
            itemB.TKey = tkey;
            itemB.PKey = pkey;
        }
    }
}
