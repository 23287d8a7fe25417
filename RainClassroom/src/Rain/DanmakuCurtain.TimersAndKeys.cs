/*
 * Runs the curtain overlay's timer ticks, keyboard navigation and language refresh during a
 * lesson. Two kinds of timers are used: DispatcherTimer-style ones with Stop() run their UI work
 * directly, while Threading-style ones driven by Change() call the server off the UI thread and
 * marshal results through Dispatcher.Invoke. The polling ticks (doubts, column chart, pie chart)
 * each disarm their timer with Change(-1, -1) first and re-arm it for 3000 ms only when polling
 * should continue, so a slow request never overlaps the next tick. Key presses funnel through
 * DoKeyDown into DoEnter, which picks an action by testing the overlay panels in a fixed order.
 */
using Newtonsoft.Json;
using Rain.Data;
using Rain.Lesson;
using RainClassroom;
using RainClassroom.Problem;
using RainData;
using RainData.Properties;
using RainUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace Rain
{
	public partial class DanmakuCurtain : UserControl, IWin, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Re-applies the selected language to every captioned item on the UI thread.
		/// LHO.SetLanguage must run first, because the self-assignments that follow only show new
		/// text if the setters resolve against the new language.
		/// </summary>
		public void SetLange()
		{
			base.Dispatcher.Invoke(new Action(() =>
			{
				LHO.SetLanguage(Globals.ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
				// Each TKey and PKey is assigned its own value so that its setter runs again under
				// the new language.
				for (int i = 0; i < this.menuItems.Count; i++)
				{
					this.menuItems[i].TKey = this.menuItems[i].TKey;
					this.menuItems[i].PKey = this.menuItems[i].PKey;
				}
				this.danmuSwitch.TKey = this.danmuSwitch.TKey;
				this.danmuSwitch.PKey = this.danmuSwitch.PKey;
				for (int j = 0; j < this.postToolItems.Count; j++)
				{
					this.postToolItems[j].TKey = this.postToolItems[j].TKey;
					this.postToolItems[j].PKey = this.postToolItems[j].PKey;
				}
				for (int k = 0; k < this.pictextDic.Count; k++)
				{
					this.pictextDic.ElementAt(k).Value.TKey = this.pictextDic.ElementAt(k).Value.TKey;
					this.pictextDic.ElementAt(k).Value.PKey = this.pictextDic.ElementAt(k).Value.PKey;
				}
				for (int l = 0; l < this.subjToolItems.Count; l++)
				{
					this.subjToolItems[l].TKey = this.subjToolItems[l].TKey;
					this.subjToolItems[l].PKey = this.subjToolItems[l].PKey;
				}
				for (int m = 0; m < this.problemMenus.Count; m++)
				{
					this.problemMenus[m].TKey = this.problemMenus[m].TKey;
					this.problemMenus[m].PKey = this.problemMenus[m].PKey;
				}
				for (int n = 0; n < this.probTimers.Count; n++)
				{
					// Timer items get their Unit rebuilt from UnitKey in the same way.
					this.probTimers[n].Unit = this.probTimers[n].UnitKey;
				}
				for (int n = 0; n < this.sProbTimers.Count; n++)
				{
					this.sProbTimers[n].Unit = this.sProbTimers[n].UnitKey;
				}
				// Toggle buttons take the caption of the action a click would do now, so the
				// current state picks the resource: with live on, the button offers to turn it
				// off.
				if (this.liveON)
				{
					this.LiveBtn.Text = RainData.Properties.Resources.turnofflive;
				}
				else
				{
					this.LiveBtn.Text = RainData.Properties.Resources.startonlive;
				}
				if (this.liveMute)
				{
					this.MuteBtn.Text = RainData.Properties.Resources.off_mute;
				}
				else
				{
					this.MuteBtn.Text = RainData.Properties.Resources.onmute;
				}
				if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
				{
					this.DanmuBtn.Text = RainData.Properties.Resources.offdanmu;
				}
				else
				{
					this.DanmuBtn.Text = RainData.Properties.Resources.ondanmu;
				}
				if (this.whiteBoardOpen)
				{
					this.WhiteBoardBtn.Text = RainData.Properties.Resources.offwhiteboards;
				}
				else
				{
					this.WhiteBoardBtn.Text = RainData.Properties.Resources.whiteboards;
				}
				this.ScreenSBtn.Text = RainData.Properties.Resources.screensnap;
				this.QRCodeBtn.Text = RainData.Properties.Resources.qrcode;
				this.RandomCallBtn.Text = RainData.Properties.Resources.rollcall;
				// Called last so the label swap sees the same culture name that was just applied.
				this.LangeReOrder(Globals.ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
			}), new object[0]);
		}

		/// <summary>
		/// Only Chinese (zh-Hans, zh-CN) and English (en-US, en) cultures switch the labels; any
		/// other culture leaves both labels as they were.
		/// </summary>
		private void LangeReOrder(string culname)
		{
			if (culname == "zh-Hans" || culname == "zh-CN")
			{
				this.enLabel.Visibility = Visibility.Collapsed;
				this.chLabel.Visibility = Visibility.Visible;
			}
			else
			{
				if (culname == "en-US" || culname == "en")
				{
					this.chLabel.Visibility = Visibility.Collapsed;
					this.enLabel.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Counts the confirm popup down one step per tick and shows the number through SCVM.
		/// Starting from 2, the first tick shows 1 and the second hides sendCGrid, stops the timer
		/// and resets secCount to 2 for the next popup.
		/// </summary>
		private void PopupTimer_Tick(object sender, EventArgs e)
		{
			if (this.secCount == 1)
			{
				this.popupTimer.Stop();
				this.sendCGrid.Visibility = Visibility.Collapsed;
				this.secCount = 2;
			}
			else
			{
				this.secCount--;
				this.SCVM.SecondCount = this.secCount;
			}
		}

		/// <summary>
		/// One-shot: hides the send toast the first time it fires.
		/// </summary>
		private void ToastTimer_Tick(object sender, EventArgs e)
		{
			this.toastTimer.Stop();
			this.sendToastGrid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// One-shot: scrolls the current list to its selected item once layout has settled. CurList
		/// is cast to ListBox here without a null check on the cast.
		/// </summary>
		private void DelayScrollTimer_Tick(object sender, EventArgs e)
		{
			this.delayScrollTimer.Stop();
			if (this.CurList != null)
			{
				ListBox listBox = this.CurList as ListBox;
				listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
			}
		}

		/// <summary>
		/// One-shot: hides the laser tip.
		/// </summary>
		private void LaserTipTimer_Tick(object sender, EventArgs e)
		{
			this.laserTipTimer.Stop();
			this.tipGrid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// One-shot: turns the send-to-all action back on in the view model and in both the post
		/// and subjective tool dictionaries, which must both hold the "toolsendtoall" key.
		/// </summary>
		private void BtnEnableTimer_Tick(object sender, EventArgs e)
		{
			this.BtnEnableTimer.Stop();
			this.ptVM.SendEnable = true;
			this.postToolDics["toolsendtoall"].IsEnabled = true;
			this.subjToolDics["toolsendtoall"].IsEnabled = true;
		}

		/// <summary>
		/// One-shot: if the roll button is still disabled when this fires, it is re-enabled and the
		/// roll-call tip is shown; RollCallTipTimer then hides the tip.
		/// </summary>
		private void RollCallTimer_Tick(object sender, EventArgs e)
		{
			this.RollCallTimer.Stop();
			if (!this.rollBtn.IsEnabled)
			{
				this.rollBtn.IsEnabled = true;
				this.RCTipGrid.Visibility = Visibility.Visible;
				this.RollCallTipTimer.Start();
			}
		}

		private void RollCallTipTimer_Tick(object sender, EventArgs e)
		{
			this.RollCallTipTimer.Stop();
			this.RCTipGrid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// One-shot: starts screen capture with the IVAL and lastSize values this control currently
		/// holds.
		/// </summary>
		private void DelayMaskTimer_Tick(object sender, EventArgs e)
		{
			this.delayMaskTimer.Stop();
			this.screenCaputre.StartCaputre(this.IVAL, this.lastSize);
		}

		/// <summary>
		/// One-shot: sends a "boardnav" packet with the lesson ID and the page number taken from
		/// curPage.Tag, which must convert to an int.
		/// </summary>
		private void InkSyncTimer_Tick(object sender, EventArgs e)
		{
			this.inkSyncTimer.Stop();
			int page = Convert.ToInt32(this.curPage.Tag);
			Globals.ThisAddIn.RainMessager.Send(new Packet<string, int, int>("boardnav", Globals.ThisAddIn.ActiveLesson.ID, page));
		}

		/// <summary>
		/// Polls the server for each slide's doubt count. The timer is disarmed first and re-armed
		/// for 3000 ms after the request, whether or not the request succeeded. With no active
		/// presentation it stays disarmed, so polling ends until something re-arms it.
		/// </summary>
		private void DoubtsUpdate_Tick(object sender)
		{
			this.doubtsUpdateTimer.Change(-1, -1);
			if (Globals.ThisAddIn.ActivePres != null)
			{
				RainUser user = Globals.ThisAddIn.ActiveUser;
				// A blocking POST with a 100000 timeout, run on the timer thread rather than the
				// UI thread.
				CallRet postRet = SignUtils.PostJSON("/api/show_teacher_ppt", new
				{
					user_id = user.UserID,
					user_key = user.Auth,
					PPT_Module_version = "1.3",
					locale = ResourcesManager.CurrentUsedCultureName,
					presentation_id = Globals.ThisAddIn.ActivePres.PresentationID
				}, 100000, 0, 0);
				if (postRet.OK)
				{
					base.Dispatcher.Invoke(new Action(() =>
					{
						try
						{
							PresentationInfoRet pirRet = new PresentationInfoRet();
							// Parse errors from the response land in the empty catch, so a bad
							// reply only skips this round's update.
							JsonConvert.PopulateObject(postRet.Response, pirRet);
							if (pirRet.OK && pirRet.LessonSlides != null)
							{
								base.Dispatcher.Invoke(new Action(() =>
								{
									// Matches server slides to local slides by ID and copies
									// Doubt_Count. The inner break stops at the first local slide
									// with that ID, and server slides with no local match are
									// ignored.
									for (int j = 0; j < pirRet.LessonSlides.Count; j++)
									{
										for (int i = 0; i < this.slides.Count; i++)
										{
											if (this.slides[i].SlideID == pirRet.LessonSlides[j].ID)
											{
												this.slides[i].Doubt_Count = pirRet.LessonSlides[j].Doubt_Count;
												break;
											}
										}
									}
								}), new object[0]);
							}
						}
						catch
						{
						}
					}), new object[0]);
				}
				this.doubtsUpdateTimer.Change(3000, 3000);
			}
		}

		/// <summary>
		/// Refreshes the elapsed "CDTime" text for quizzes in both lists that are neither papers
		/// nor collected. A publish time still in the future gives a negative delta and leaves the
		/// old text in place.
		/// </summary>
		private void QuizListTimer_Tick(object sender)
		{
			for (int i = 0; i < Globals.ThisAddIn.ActiveUser.PM.PathList.Count; i++)
			{
				if (!Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsPaper && !Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsCollected)
				{
					TimeSpan delta = DateTime.Now - Globals.ThisAddIn.ActiveUser.PM.PathList[i].LocalPublishTime;
					if (delta.TotalMilliseconds > 0.0)
					{
						Globals.ThisAddIn.ActiveUser.PM.PathList[i].CDTime = this.GetFormatTimeString(delta);
					}
				}
			}
			for (int i = 0; i < Globals.ThisAddIn.ActiveUser.PM.PaperQuizList.Count; i++)
			{
				if (!Globals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].IsPaper && !Globals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].IsCollected)
				{
					TimeSpan delta = DateTime.Now - Globals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].LocalPublishTime;
					if (delta.TotalMilliseconds > 0.0)
					{
						Globals.ThisAddIn.ActiveUser.PM.PaperQuizList[i].CDTime = this.GetFormatTimeString(delta);
					}
				}
			}
		}

		/// <summary>
		/// Updates the paper quiz clock every tick. Once the quiz is collected, it writes the final
		/// duration measured from LocalPublishTime and stops the timer itself; until then it shows
		/// the running elapsed time.
		/// </summary>
		private void PaperQuizTimer_Tick(object sender)
		{
			if (this.PRVM.IsCollected)
			{
				TimeSpan delta = DateTime.Now - this.PRVM.LocalPublishTime;
				this.PRVM.Duration = this.GetFormatDuration(delta);
				this.paperQuizTimer.Change(-1, -1);
			}
			else
			{
				TimeSpan delta = DateTime.Now - this.PRVM.LocalPublishTime;
				if (delta.TotalMilliseconds > 0.0)
				{
					this.PRVM.CDTime = this.GetFormatTimeString(delta);
				}
			}
		}

		/// <summary>
		/// Runs every 500 ms once ColChartUpdate_Tick arms it. countTimerStarted tells
		/// ColChartUpdate_Tick not to arm it again. When SetTimeLimitContent returns true the timer
		/// stops and the flag clears, so a later chart update can start it again.
		/// </summary>
		private void SynCountDown_Tick(object sender)
		{
			if (!this.countTimerStarted)
			{
				this.countTimerStarted = true;
			}
			if (this.SetTimeLimitContent())
			{
				this.synCountDownTimer.Change(-1, -1);
				this.countTimerStarted = false;
			}
		}

		/// <summary>
		/// Polls results for the problem on the current slide and redraws the column chart. The
		/// timer is re-armed only while the time limit has not ended, the chart grid is still
		/// visible, the slide still shows the same problem, and the server did not answer 401. Any
		/// of these failing ends polling.
		/// </summary>
		private void ColChartUpdate_Tick(object sender)
		{
			this.colChartUpdateTimer.Change(-1, -1);
			if (Globals.ThisAddIn.ActivePres != null && this.ProblemSlide != null && this.ProblemSlide.Problem != null)
			{
				// The problem is captured here so a slide change during the blocking result
				// request can be detected by the ProblemID comparison below.
				RainProblem problem = this.ProblemSlide.Problem;
				// A true return means the time limit has ended; it both skips the countdown timer
				// and stops further polling.
				bool ended = this.SetTimeLimitContent();
				if (!ended && !this.countTimerStarted)
				{
					this.synCountDownTimer.Change(0, 500);
				}
				problem.RM.GetProblemResult(problem.ProblemID.Value, this.ProblemSlide.Problem.Type);
				// Visibility is read through Dispatcher.Invoke because this tick runs off the UI
				// thread.
				if (base.Dispatcher.Invoke(() => this.columnChartGrid.Visibility == Visibility.Visible) && this.ProblemSlide != null && this.ProblemSlide.Problem != null)
				{
					if (this.ProblemSlide.Problem.ProblemID == problem.RM.ProblemID)
					{
						base.Dispatcher.Invoke(new Action(() =>
						{
							// The loading indicator is hidden only on a successful result, but the
							// chart is redrawn with whatever Collection holds either way.
							if (problem.RM.RetOK)
							{
								this.colChartLoading.Visibility = Visibility.Collapsed;
							}
							this.colChart.IsComColVisible = problem.RM.MultiAnswer;
							if (problem.RM.ShowAnswer)
							{
								this.colChart.DescriptVisible = Visibility.Visible;
							}
							else
							{
								this.colChart.DescriptVisible = Visibility.Collapsed;
							}
							this.colChart.CompareColumn = problem.RM.CompareCol;
							this.colChart.BtnPanelVisible = this.ColVM.Zoomed;
							this.colChart.ShowData(problem.RM.Collection);
						}), new object[0]);
						if (!ended && problem.RM.RequestStatus != 401)
						{
							this.colChartUpdateTimer.Change(3000, 3000);
						}
					}
				}
			}
		}

		/// <summary>
		/// Polls the paper quiz result and pushes it into PRVM on the UI thread. Polling repeats
		/// every 3000 ms until the quiz is finished or the server answers 401.
		/// </summary>
		private void PieChartUpdate_Tick(object sender)
		{
			this.pieChartUpdateTimer.Change(-1, -1);
			if (Globals.ThisAddIn.ActiveLesson != null)
			{
				Globals.ThisAddIn.ActiveLesson.PCRM.GetQuizResult();
				base.Dispatcher.Invoke(new Action(() =>
				{
					this.PRVM.HasResult = Globals.ThisAddIn.ActiveLesson.PCRM.HasScore;
					this.PRVM.NoTurnin = Globals.ThisAddIn.ActiveLesson.PCRM.NoTurnin;
					this.PRVM.IsCollected = Globals.ThisAddIn.ActiveLesson.PCRM.IsQuizFinished;
					this.PRVM.Deadline = Globals.ThisAddIn.ActiveLesson.PCRM.Deadline;
					this.PRVM.PublishTime = Globals.ThisAddIn.ActiveLesson.PCRM.PublishTime;
					this.PRVM.LocalPublishTime = Globals.ThisAddIn.ActiveLesson.PCRM.LocalPublishTime;
					this.PRVM.Failed = Globals.ThisAddIn.ActiveLesson.PCRM.Failed;
					this.dataLoadPanel.Visibility = Visibility.Collapsed;
					// While the quiz is open, the paper quiz clock ticks every 500 ms. Once
					// collected, the duration is fixed as Deadline minus PublishTime, both parsed
					// in "yyyy-MM-dd HH:mm:ss" form; for example 09:00:00 to 09:45:30 gives
					// "45"+unit_mm+"30"+unit_ss.
					if (!this.PRVM.IsCollected)
					{
						this.paperQuizTimer.Change(0, 500);
					}
					else
					{
						this.PRVM.CDTime = "";
						TimeSpan duration = DateTime.ParseExact(this.PRVM.Deadline, "yyyy-MM-dd HH:mm:ss", null) - DateTime.ParseExact(this.PRVM.PublishTime, "yyyy-MM-dd HH:mm:ss", null);
						this.PRVM.Duration = this.GetFormatDuration(duration);
					}
					this.pieChart.Data = Globals.ThisAddIn.ActiveLesson.PCRM.Collection;
					this.collectBtn.IsEnabled = !Globals.ThisAddIn.ActiveLesson.PCRM.IsQuizFinished;
					// Focus goes to the collect button only when the confirm popup is not covering
					// it. If the popup is open, ShowConfirm is called again instead.
					if (this.collectBtn.IsEnabled && this.sendCGrid.Visibility != Visibility.Visible)
					{
						this.collectBtn.Focus();
					}
					if (this.sendCGrid.Visibility == Visibility.Visible)
					{
						this.ShowConfirm();
					}
				}), new object[0]);
				// Any request status other than -1 brings the message window forward.
				if (Globals.ThisAddIn.ActiveLesson.PCRM.RequestStatus != -1)
				{
					Globals.ThisAddIn.MessageWinActive();
				}
				if (!Globals.ThisAddIn.ActiveLesson.PCRM.IsQuizFinished && Globals.ThisAddIn.ActiveLesson.PCRM.RequestStatus != 401)
				{
					this.pieChartUpdateTimer.Change(3000, 3000);
				}
			}
		}

		/// <summary>
		/// From one hour up, seconds round the minutes: 1h14m40s gives "1"+unit_hh+"15"+unit_mm,
		/// and 1h59m30s carries into "2"+unit_hh+"0"+unit_mm. Whole days count as 24 hours.
		/// Below an hour there is no rounding or padding: 4m9s gives "4"+unit_mm+"9"+unit_ss.
		/// </summary>
		private string GetFormatDuration(TimeSpan delta)
		{
			string str = "";
			if ((int)delta.TotalHours > 0)
			{
				int totalMinute = delta.Minutes;
				if (delta.Seconds >= 30)
				{
					totalMinute++;
				}
				str = string.Format("{0}{1}{2}{3}", new object[]
				{
					(int)delta.TotalHours + totalMinute / 60,
					LHO.GetMsgLableValue("unit_hh", true),
					totalMinute % 60,
					LHO.GetMsgLableValue("unit_mm", true)
				});
			}
			else
			{
				str = string.Format("{0}{1}{2}{3}", new object[]
				{
					delta.Minutes,
					LHO.GetMsgLableValue("unit_mm", true),
					delta.Seconds,
					LHO.GetMsgLableValue("unit_ss", true)
				});
			}
			return str;
		}

		/// <summary>
		/// 1h2m3s gives "01:02:03"; 5m7s gives "05:07"; 1d2h3m4s gives "26:03:04".
		/// </summary>
		private string GetFormatTimeString(TimeSpan delta)
		{
			// Whole days are folded into the hour field through TotalHours, so the hour part can
			// go past 24 and past two digits.
			string str = "";
			if ((int)delta.TotalHours > 0)
			{
				str = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)delta.TotalHours, delta.Minutes, delta.Seconds);
			}
			else
			{
				str = string.Format("{0:D2}:{1:D2}", delta.Minutes, delta.Seconds);
			}
			return str;
		}

		/// <summary>
		/// True while the slide thumbnail panel is visible.
		/// </summary>
		public bool ThumbnaiShown
		{
			get
			{
				return this.slidesGrid.Visibility == Visibility.Visible;
			}
		}

		/// <summary>
		/// Thumbnail actions are allowed only when no overlay panel is showing or the panel showing
		/// is the thumbnail grid itself.
		/// </summary>
		public bool CanThumbnailAct()
		{
			return this.VisibleElement == null || this.VisibleElement == this.slidesGrid;
		}

		/// <summary>
		/// The slide window may be activated when no overlay is showing, or when the column chart
		/// is visible and zoomed.
		/// </summary>
		public bool CanActiveSlideWnd()
		{
			return this.VisibleElement == null || (this.columnChartGrid.Visibility == Visibility.Visible && this.ColVM.Zoomed);
		}

		/// <summary>
		/// Collapses every visible child of container except the given one. The loop only covers
		/// indices 1 through Count-2, so the first and last children are never touched. For each
		/// Grid with a Tag that it collapses, a closed-mask message carrying that tag is sent for
		/// the lesson. If grid is not in container, IndexOf gives -1 and nothing is spared.
		/// </summary>
		private void HideUIExcept(UIElement grid)
		{
			int index = this.container.Children.IndexOf(grid);
			for (int i = 1; i > 0 && i < this.container.Children.Count - 1; i++)
			{
				if (this.container.Children[i].Visibility != Visibility.Collapsed && i != index)
				{
					this.container.Children[i].Visibility = Visibility.Collapsed;
					Grid g = this.container.Children[i] as Grid;
					if (g != null && g.Tag != null)
					{
						RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), g.Tag.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Handles arrow and Enter keys. With an overlay list active (VisibleElement shown and
		/// CurList set), arrows move the selection. Otherwise arrows only move focus between the
		/// confirm popup buttons or the unzoomed column chart's buttons. Sets handled when it acts,
		/// and does nothing if handled is already true.
		/// </summary>
		internal void DoKeyDown(System.Windows.Forms.Keys key, ref bool handled)
		{
			if (!handled && this.VisibleElement != null && this.VisibleElement.Visibility != Visibility.Collapsed && this.CurList != null)
			{
				// Passes only when key carries no modifier bits, so Shift or Ctrl combinations are
				// ignored.
				if ((key & System.Windows.Forms.Keys.KeyCode) == key)
				{
					switch (key)
					{
						case System.Windows.Forms.Keys.Right:
						case System.Windows.Forms.Keys.Down:
						{
							// While the send confirm panel is open, Down/Right moves focus to
							// Cancel instead of changing the list.
							if (this.sendCGrid.Visibility == Visibility.Visible && this.confirmPanel.Visibility == Visibility.Visible)
							{
								this.sendCancelBtn.Focus();
								handled = true;
								return;
							}
							// Lists other than the menu stop at the last item. The menu wraps:
							// with 4 items, index 3 goes to 0.
							if (this.CurList.SelectedIndex == this.CurList.Items.Count - 1 && this.CurList != this.menuList)
							{
								handled = true;
								return;
							}
							this.CurList.SelectedIndex = ((this.CurList.SelectedIndex < this.CurList.Items.Count - 1) ? (this.CurList.SelectedIndex + 1) : 0);
							handled = true;
							break;
						}
						case System.Windows.Forms.Keys.Left:
						case System.Windows.Forms.Keys.Up:
						{
							if (this.sendCGrid.Visibility == Visibility.Visible && this.confirmPanel.Visibility == Visibility.Visible)
							{
								this.sendConfirmBtn.Focus();
								handled = true;
								return;
							}
							// Lists other than the menu stop at the first item. On the menu, index
							// 0 wraps to the last item.
							if (this.CurList.SelectedIndex == 0 && this.CurList != this.menuList)
							{
								handled = true;
								return;
							}
							if (this.CurList.SelectedIndex == 0 && (this.CurList == this.menuList || this.CurList == this.timerList))
							{
								this.CurList.SelectedIndex = this.CurList.Items.Count - 1;
							}
							else
							{
								// Moves up by one; index 1 gives 0, the same as 1 - 1.
								this.CurList.SelectedIndex = ((this.CurList.SelectedIndex > 1) ? (this.CurList.SelectedIndex - 1) : 0);
							}
							handled = true;
							break;
						}
						case System.Windows.Forms.Keys.Return:
							this.DoEnter(ref handled);
							break;
					}
					// After any handled move or Enter, the selection is scrolled into view,
					// provided the overlay is still shown and the index is in range.
					ListBox listbox = this.CurList as ListBox;
					if (handled && this.VisibleElement != null && this.VisibleElement.Visibility != Visibility.Collapsed && listbox != null && listbox.SelectedIndex >= 0 && listbox.SelectedIndex < listbox.Items.Count)
					{
						listbox.ScrollIntoView(listbox.Items[listbox.SelectedIndex]);
					}
				}
			}
			else
			{
				if (!handled && (key & System.Windows.Forms.Keys.KeyCode) == key)
				{
					switch (key)
					{
						case System.Windows.Forms.Keys.Right:
						case System.Windows.Forms.Keys.Down:
						{
							if (this.sendCGrid.Visibility == Visibility.Visible && this.confirmPanel.Visibility == Visibility.Visible)
							{
								this.sendCancelBtn.Focus();
								handled = true;
							}
							else
							{
								// With the column chart unzoomed, Down/Right focuses the scale
								// button and Up/Left the show-answer button below.
								if (this.columnChartGrid.Visibility == Visibility.Visible && !this.ColVM.Zoomed)
								{
									this.colScaleBtn.Focus();
									handled = true;
								}
							}
							break;
						}
						case System.Windows.Forms.Keys.Left:
						case System.Windows.Forms.Keys.Up:
						{
							if (this.sendCGrid.Visibility == Visibility.Visible && this.confirmPanel.Visibility == Visibility.Visible)
							{
								this.sendConfirmBtn.Focus();
								handled = true;
							}
							else
							{
								if (this.columnChartGrid.Visibility == Visibility.Visible && !this.ColVM.Zoomed)
								{
									this.showAnsBtn.Focus();
									handled = true;
								}
							}
							break;
						}
						case System.Windows.Forms.Keys.Return:
							this.DoEnter(ref handled);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Maps WPF keys onto the Forms-key handler: Right shares Down's path and Left shares Up's,
		/// and e.Handled is set only when that handler acted.
		/// </summary>
		internal void DoKeyDown(KeyEventArgs e)
		{
			if (!e.Handled)
			{
				bool handled = false;
				switch (e.Key)
				{
					case Key.Right:
					case Key.Down:
						this.DoKeyDown(System.Windows.Forms.Keys.Down, ref handled);
						break;
					case Key.Left:
					case Key.Up:
						this.DoKeyDown(System.Windows.Forms.Keys.Up, ref handled);
						break;
					case Key.Return:
						this.DoKeyDown(System.Windows.Forms.Keys.Return, ref handled);
						break;
				}
				if (handled)
				{
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Runs the Enter action for the first visible panel in this order: send confirm,
		/// thumbnails, menu, post tools, subjective tools, danmu list, roll call, papers, post
		/// list, problem, pie chart, subjective replies, column chart. On the send confirm popup,
		/// Enter sends only when the confirm button has focus and otherwise just closes the popup;
		/// handled is not set in that branch.
		/// </summary>
		internal void DoEnter(ref bool handled)
		{
			if (this.sendCGrid.Visibility == Visibility.Visible)
			{
				if (this.sendConfirmBtn.IsFocused)
				{
					this.SendConfirm_Click(null, null);
				}
				else
				{
					this.sendCGrid.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				if (this.slidesGrid.Visibility == Visibility.Visible)
				{
					handled = this.ThumbnailClick();
				}
				else
				{
					if (this.menuGrid.Visibility == Visibility.Visible)
					{
						// The menu is collapsed before its command runs, so the command starts
						// with the menu hidden.
						this.selectedMenu = (this.menuList.SelectedItem as MenuItem);
						if (this.selectedMenu != null)
						{
							this.menuGrid.Visibility = Visibility.Collapsed;
							this.ExeMenuCommand(this.selectedMenu);
							handled = true;
						}
					}
					else
					{
						if (this.postGrid.Visibility == Visibility.Visible)
						{
							// The post and subjective tool lists are expected to have a selected
							// ToolItem; its TKey picks the command.
							ToolItem item = this.postToolList.SelectedItem as ToolItem;
							this.PostToolItemCmd(item.TKey);
							handled = true;
						}
						else
						{
							if (this.subjQuesReplyGrid.Visibility == Visibility.Visible)
							{
								ToolItem item = this.subjToolList.SelectedItem as ToolItem;
								this.SubjToolItemCmd(item.TKey);
								handled = true;
							}
							else
							{
								if (this.danmuListGrid.Visibility == Visibility.Visible)
								{
									// On an empty list, Enter closes the panel. The selected-item
									// check that follows then finds nothing to open.
									if (this.danmuList.Items.Count == 0)
									{
										this.HideCurUIElement(ref handled, true);
									}
									if (this.danmuList.SelectedItem != null)
									{
										this.DanmuItemClick();
										handled = true;
									}
								}
								else
								{
									if (this.callGrid.Visibility == Visibility.Visible)
									{
										// Roll call Enter follows the panel that is showing: Ready
										// starts the call, Rolling flips the roll toggle and runs
										// its click, NotReady hides the roll call.
										if (this.ReadyPanel.Visibility == Visibility.Visible)
										{
											this.ShowRollCallStart(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
											handled = true;
										}
										else
										{
											if (this.RollingGrid.Visibility == Visibility.Visible)
											{
												this.rollBtn.IsChecked = !this.rollBtn.IsChecked;
												this.StartRolling_Click(this.rollBtn, null);
												handled = true;
											}
											else
											{
												if (this.NotReadyPanel.Visibility == Visibility.Visible)
												{
													this.HideRollCall(true, true);
													handled = true;
												}
											}
										}
									}
									else
									{
										if (this.paperGrid.Visibility == Visibility.Visible)
										{
											if (this.sendCGrid.Visibility == Visibility.Visible)
											{
												if (this.sendConfirmBtn.IsFocused)
												{
													this.SendPaper();
												}
												this.sendCGrid.Visibility = Visibility.Collapsed;
											}
											else
											{
												// In an empty paper list, Enter goes up to the
												// parent folder when the folder-empty notice is
												// showing, and otherwise closes the panel.
												if (this.paperList.Items.Count == 0)
												{
													if (this.folderEmpty.Visibility == Visibility.Visible)
													{
														this.BackPaperDirectory(this.QVM.UpperID);
														handled = true;
													}
													else
													{
														this.HideCurUIElement(ref handled, true);
													}
												}
												else
												{
													if (this.paperList.SelectedItem != null)
													{
														// A selected folder opens into its contents; any
														// other entry opens as a paper.
														if ((this.paperList.SelectedItem as PaperQuizInfo).IsFolder)
														{
															this.PaperFolderClick();
														}
														else
														{
															this.PaperItemClick();
														}
														handled = true;
													}
												}
											}
										}
										else
										{
											if (this.postListGrid.Visibility == Visibility.Visible)
											{
												if (this.postList.Items.Count == 0)
												{
													this.HideCurUIElement(ref handled, true);
												}
												if (this.postList.SelectedItem != null)
												{
													this.PostItemClick();
													handled = true;
												}
											}
											else
											{
												if (this.problemGrid.Visibility == Visibility.Visible)
												{
													if (this.timerList.SelectedItem != null)
													{
														this.TimerOptionClick();
														handled = true;
													}
												}
												else
												{
													if (this.pieChartGrid.Visibility == Visibility.Visible)
													{
														if (this.collectBtn.IsEnabled)
														{
															this.CollectPaper_Click(this.collectBtn, null);
															handled = true;
														}
													}
													else
													{
														if (this.subjReListGrid.Visibility == Visibility.Visible)
														{
															if (this.subjReList.Items.Count == 0)
															{
																this.HideCurUIElement(ref handled, true);
															}
															if (this.subjReList.SelectedItem != null)
															{
																this.ShowSubjQuesReply();
																handled = true;
															}
														}
														else
														{
															if (this.columnChartGrid.Visibility == Visibility.Visible)
															{
																// Zoomed column chart: Enter unzooms and returns
																// focus to the scale button. Unzoomed: Enter shows
																// the answer if the show-answer button is visible
																// and focused, and otherwise zooms the chart.
																if (this.ColVM.Zoomed)
																{
																	this.ClearColumnScaleStatus();
																	this.colScaleBtn.Focus();
																	handled = true;
																}
																else
																{
																	if (this.showAnsBtn.Visibility == Visibility.Visible && this.showAnsBtn.IsFocused)
																	{
																		this.ShowAnswer_Click(null, null);
																		this.colScaleBtn.Focus();
																		handled = true;
																	}
																	else
																	{
																		this.ScaleColumnChart_Click(null, null);
																		handled = true;
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives keyboard focus to the panel's default control: the back button for empty lists,
		/// the button for the current roll-call stage, the collect button while it is enabled, or
		/// the chart's scale control. Non-empty lists are left as they are.
		/// </summary>
		internal void SetFocus()
		{
			if (this.danmuListGrid.Visibility == Visibility.Visible)
			{
				if (this.danmuList.Items.Count == 0)
				{
					this.dBackBtn.Focus();
				}
			}
			else
			{
				if (this.callGrid.Visibility == Visibility.Visible)
				{
					if (this.ReadyPanel.Visibility == Visibility.Visible)
					{
						this.ReadyBtn.Focus();
					}
					else
					{
						if (this.RollingGrid.Visibility == Visibility.Visible)
						{
							this.rollBtn.Focus();
						}
						else
						{
							if (this.NotReadyPanel.Visibility == Visibility.Visible)
							{
								this.BackBtn.Focus();
							}
						}
					}
				}
				else
				{
					if (this.paperGrid.Visibility == Visibility.Visible)
					{
						if (this.paperList.Items.Count == 0)
						{
							// Inside a subfolder the back-to-list button gets focus; at the top
							// level the button that leaves the paper panel gets it.
							if (this.QVM.FolderLevel > 0)
							{
								this.pqBackListBtn.Focus();
							}
							else
							{
								this.pqBackBtn.Focus();
							}
						}
					}
					else
					{
						if (this.postListGrid.Visibility == Visibility.Visible)
						{
							if (this.postList.Items.Count == 0)
							{
								this.pBackBtn.Focus();
							}
						}
						else
						{
							if (this.pieChartGrid.Visibility == Visibility.Visible)
							{
								if (this.collectBtn.IsEnabled)
								{
									this.collectBtn.Focus();
								}
							}
							else
							{
								if (this.columnChartGrid.Visibility == Visibility.Visible)
								{
									if (this.ColVM.Zoomed)
									{
										this.colChart.SetScaleFocus();
									}
									else
									{
										this.colScaleBtn.Focus();
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the next participant card for one roll step. While slowing down, each step adds
		/// IVAL to interval, so with IVAL 50 and interval 100 the next three steps give 150, 200,
		/// 250.
		/// </summary>
		public void RollOne()
		{
			this.SetCallCard(Globals.ThisAddIn.Participations.GetNextCard());
			if (this.slowDown)
			{
				this.interval += this.IVAL;
			}
		}

		/// <summary>
		/// Stops the roll on the chosen student csi: shows the card, re-enables the roll button,
		/// records the call, and reports the pause with msgID when one is set and with null
		/// otherwise.
		/// </summary>
		public void SetCallStop()
		{
			this.tip.Text = LHO.GetMsgLableValue("theone", true);
			this.SetCallCard(this.csi);
			this.rollBtn.IsEnabled = true;
			Globals.ThisAddIn.Participations.RollCall(this.csi.UID);
			if (this.msgID.HasValue)
			{
				SignInList.CallPaused(Globals.ThisAddIn.ActiveLesson.ID, this.msgID.Value, this.csi.UID, this.DT);
			}
			else
			{
				SignInList.CallPaused(Globals.ThisAddIn.ActiveLesson.ID, null, this.csi.UID, this.DT);
			}
		}

		/// <summary>
		/// A student with no SID gets an empty ID line rather than keeping the previous student's
		/// ID.
		/// </summary>
		public void SetCallCard(StudentInfo si)
		{
			this.iconImg.Source = si.AvatarImage;
			this.nameBlk.Text = si.Name;
			if (!string.IsNullOrEmpty(si.SID))
			{
				this.idBlk.Text = si.SID;
			}
			else
			{
				this.idBlk.Text = "";
			}
		}

		/// <summary>
		/// Fires a danmaku line across the curtain. The manager is created on first use and reused
		/// afterwards. It reads the window handle and speed ratio through callbacks, so speed
		/// changes in the user's config take effect without recreating it.
		/// </summary>
		public void Shoot(string text)
		{
			if (this.dm == null)
			{
				this.dm = new DanmakuManager(this.curtain, true, new DanmakuManager.GetHWndHandler(this.GetHWnd), new DanmakuManager.GetSpeedRatioHandler(this.GetSpeedRatio));
			}
			this.dm.Shoot(text);
			// While an overlay panel is visible, the window is activated again so the shot does
			// not leave the panel behind.
			if (this.VisibleElement != null && this.VisibleElement.Visibility == Visibility.Visible)
			{
				Globals.ThisAddIn.NTWinActivate(true);
			}
		}

		private double GetSpeedRatio()
		{
			return Globals.ThisAddIn.ActiveUser.PPT_Config_Data.DanmakuConfig.SpeedRatio;
		}

		private int GetHWnd()
		{
			return Globals.ThisAddIn.GetWndHandler();
		}
	}
}
