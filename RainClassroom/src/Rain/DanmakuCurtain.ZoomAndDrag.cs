/*
 * Handles zoom, rotation, dragging and sending for the reply picture view, dragging for text and
 * the zoomed column chart, tool-item dispatch, horizontal scroll stepping, and the roll-call zoom
 * layout. Each drag follows the same pattern: the press stores a start point relative to the
 * parent Grid, and each move takes the pointer delta. It then checks the proposed offset against
 * bounds built from grid size, content size and zoom scale, adds the delta to the view model's
 * TranslateX or TranslateY when it fits, and makes the current point the new start. The release
 * clears the start point. The fields startPoint, txtStartPoint, colStartPoint and ptVM are shared
 * across these handlers, and several sizes are taken as ratios of CVM.WidthScale to 1366 and
 * CVM.HeightScale to 768.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Rain;
using System.Xml.Schema;
using Rain.Conf;
using System.Windows.Interop;
using Microsoft.Win32;
using static RainClassroom.Globals;

namespace Rain{
    public partial class DanmakuCurtain : UserControl, IWin {


        /// <summary>
        /// Called after every reply zoom change: it refreshes the enlarge and narrow tool states
        /// for the new ZoomScale and resets any drag offset, so a picture dragged at one scale is
        /// recentred at the next.
        /// </summary>
        private void SetReplyZoomStatus() {
            // Compare runs before ReachMax and ReachMin are read, and those two flags then drive
            // both the view-model flags and the "toolenlarge" and "toolnarrow" items.
            DoubleScale.Compare(SRVM.ZoomScale);
            SRVM.MaxScaleEnable = !DoubleScale.ReachMax;
            SRVM.MinScaleEnable = !DoubleScale.ReachMin;
            subjToolDics["toolenlarge"].IsEnabled = SRVM.MaxScaleEnable;
            subjToolDics["toolnarrow"].IsEnabled = SRVM.MinScaleEnable;
            SRVM.TranslateX = 0;
            SRVM.TranslateY = 0;
            // When the viewbox is shorter than the text block, TranslateY is shifted by half of
            // (top margin + viewbox height - CVM.HeightScale); e.g. margin 40, height 600,
            // HeightScale 768 gives (40+600-768)/2 = -64, so TranslateY becomes +64.
            if (subjTxtVb.ActualHeight < subjTb.ActualHeight) {
                Thickness margin = subjTxtVb.Margin;
                SRVM.TranslateY -= (margin.Top + subjTxtVb.ActualHeight - CVM.HeightScale) / 2;
            }
            
        }
        /// <summary>
        /// If GetNext throws, the assignment never happens, so ZoomScale and the tool states stay
        /// as they were and only the message is logged.
        /// </summary>
        private void ReplyEnlarge_Click(object sender, RoutedEventArgs e) {
            try {
                SRVM.ZoomScale = DoubleScale.GetNext(SRVM.ZoomScale);
                SetReplyZoomStatus();
            } catch (Exception exc) {
                ThisAddIn.log(exc.Message);
            }
        }
        private void ReplyNarrow_Click(object sender, RoutedEventArgs e) {
            try {
                SRVM.ZoomScale = DoubleScale.GetPrevious(SRVM.ZoomScale);
                SetReplyZoomStatus();
            } catch (Exception exc) {
                ThisAddIn.log(exc.Message);
            }
        }

        /// <summary>
        /// Translation is reset because Image_MouseMove reads TranslateX and TranslateY differently
        /// for each quarter turn, so an offset kept across a rotation would point in a new screen
        /// direction.
        /// </summary>
        private void RotateReplyPic_Click(object sender, RoutedEventArgs e) {
            SRVM.RotateAngle = DoubleAngle.GetNext(SRVM.RotateAngle);
            SRVM.TranslateX = 0;
            SRVM.TranslateY = 0;
        }


        /// <summary>
        /// Sends nothing itself: it stores SendSubjReply in SendMethod and opens the confirmation,
        /// which calls it later; when SendEnable is false the click is ignored.
        /// </summary>
        private void SendSubjReply_Click(object sender, RoutedEventArgs e) {
            if (SRVM.SendEnable) {
                SCVM.StatusClear();
                SCVM.ConfirmText = LHO.GetMsgLableValue("sendsubjreplyconfirm");
                SCVM.ConfirmVisible = true;
                SendMethod = SendSubjReply;
                ShowConfirm();
                sendCancelBtn.Focus();
            }
        }

        private void SendSubjReply() {
            // The send tool and SendEnable are turned off before sending, so a second confirmation
            // cannot send the same reply at once; BtnEnableTimer turns them on again after 3 s.
            subjToolDics["toolsendtoall"].IsEnabled = false;
            sendCGrid.Visibility = Visibility.Collapsed;
            // ptVM is set to SRVM so the shared picture/text view model refers to the reply view
            // during the send.
            ptVM = SRVM;
            SRVM.SendEnable = false;
            BtnEnableTimer.Start();
            // If the grid's DataContext is not a SubjQuesReplyInfo, no command is sent, yet the
            // tool and SendEnable stay off until the timer turns them on.
            SubjQuesReplyInfo replyInfo = replyGrid.DataContext as SubjQuesReplyInfo;
            if (replyInfo != null) {
                // The "sendsproblem" command carries the active lesson ID and the reply ID, and
                // the reply is then marked IsSend.
                ThisAddIn.RainMessager.Send(new Cmd<string, int, int>("sendsproblem", ThisAddIn.ActiveLesson.ID, replyInfo.ID));
                replyInfo.IsSend = true;
            }
        }

        /// <summary>
        /// The start point is taken relative to the image's parent Grid, the same element
        /// Image_MouseMove measures against, so both points share one coordinate space.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                Grid grid = ((sender as Image).Parent) as Grid;
                startPoint = e.GetPosition(grid);
                // The capture makes the release reach Image_MouseUp even outside the picture.
                (sender as Image).CaptureMouse();
            }
        }

        private void Image_MouseMove(object sender, MouseEventArgs e) {

            // startPoint is cleared on left button up, so a drag runs only between a left press
            // on the picture and its release.
            if (e.LeftButton == MouseButtonState.Pressed && (startPoint != null)) {
                // Pointer deltas are in grid pixels, while TranslateX and TranslateY are kept in
                // unscaled units: increments are divided by ZoomScale, and stored offsets are
                // multiplied by it before the bound check.
                Image image = sender as Image;
                Grid grid = (image.Parent) as Grid;
                curPoint = e.GetPosition(grid);
                ptVM = grid.Tag as PicTextVM;
                double newX, newY;
                // With padding 100, a small image stays 100 px inside the grid: grid 1000 wide,
                // image 400 at zoom 1 gives minX = -|-500+200+100| = -200 and maxX = |500-200-100|
                // = 200. A larger image can be dragged until its edge is 100 px inside.
                double selfPadding = 100;
                double xIncrement = (curPoint.Value.X - startPoint.Value.X) / ptVM.ZoomScale;
                double yIncrement = (curPoint.Value.Y - startPoint.Value.Y) / ptVM.ZoomScale;
                // The quarter-turn index truncates RotateAngle/90 and takes it modulo 4: 90 gives
                // 1, 270 gives 3, 450 gives 1 and 135 gives 1.
                switch ((int)((ptVM.RotateAngle / 90) % 4)) {
                    // Unrotated: screen x and y map directly to TranslateX and TranslateY, and the
                    // bounds use the image's own width and height.
                    case 0:
                        newX = ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        double minX = -Math.Abs(-grid.ActualWidth / 2 + image.ActualWidth / 2 * ptVM.ZoomScale + selfPadding);
                        double maxX = Math.Abs(grid.ActualWidth / 2 - image.ActualWidth / 2 * ptVM.ZoomScale - selfPadding);
                        double minY = -Math.Abs(-grid.ActualHeight / 2 + image.ActualHeight / 2 * ptVM.ZoomScale + selfPadding);
                        double maxY = Math.Abs(grid.ActualHeight / 2 - image.ActualHeight / 2 * ptVM.ZoomScale - selfPadding);
                        // Each axis is checked apart, so a drag blocked on one axis still moves on
                        // the other, and a blocked delta is dropped, not saved for later.
                        if (newX >= minX && newX <= maxX) {
                            ptVM.TranslateX += xIncrement;
                        }
                        if (newY >= minY && newY <= maxY) {
                            ptVM.TranslateY += yIncrement;
                        }
                        
                        break;
                    // At a quarter turn, horizontal motion is applied as -TranslateY and vertical
                    // motion as TranslateX, and image width and height swap in the bounds because
                    // the picture lies sideways on screen.
                    case 1:
                        newX = -ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        minX = -Math.Abs(-grid.ActualWidth / 2 + image.ActualHeight / 2 * ptVM.ZoomScale + selfPadding);
                        maxX = Math.Abs(grid.ActualWidth / 2 - image.ActualHeight / 2 * ptVM.ZoomScale - selfPadding);
                        minY = -Math.Abs(-grid.ActualHeight / 2 + image.ActualWidth / 2 * ptVM.ZoomScale + selfPadding);
                        maxY = Math.Abs(grid.ActualHeight / 2 - image.ActualWidth / 2 * ptVM.ZoomScale - selfPadding);
                        if (newX >= minX && newX <= maxX) {
                            ptVM.TranslateY += -xIncrement;
                        }
                        if (newY >= minY && newY <= maxY) {
                            ptVM.TranslateX += yIncrement;
                        }
                        break;
                    // At a half turn, both axes are negated, and width and height keep their
                    // places.
                    case 2:
                        newX = -ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = -ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        minX = -Math.Abs(-grid.ActualWidth / 2 + image.ActualWidth / 2 * ptVM.ZoomScale + selfPadding);
                        maxX = Math.Abs(grid.ActualWidth / 2 - image.ActualWidth / 2 * ptVM.ZoomScale - selfPadding);
                        minY = -Math.Abs(-grid.ActualHeight / 2 + image.ActualHeight / 2 * ptVM.ZoomScale + selfPadding);
                        maxY = Math.Abs(grid.ActualHeight / 2 - image.ActualHeight / 2 * ptVM.ZoomScale - selfPadding);
                        if (newX >= minX && newX <= maxX) {
                            ptVM.TranslateX += -xIncrement;
                        }
                        if (newY >= minY && newY <= maxY) {
                            ptVM.TranslateY += -yIncrement;
                        }
                        break;
                    // At three quarters, horizontal motion is applied as TranslateY and vertical
                    // motion as -TranslateX, with width and height swapped as in case 1.
                    case 3:
                        newX = ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        newY = -ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        minX = -Math.Abs(-grid.ActualWidth / 2 + image.ActualHeight / 2 * ptVM.ZoomScale + selfPadding);
                        maxX = Math.Abs(grid.ActualWidth / 2 - image.ActualHeight / 2 * ptVM.ZoomScale - selfPadding);
                        minY = -Math.Abs(-grid.ActualHeight / 2 + image.ActualWidth / 2 * ptVM.ZoomScale + selfPadding);
                        maxY = Math.Abs(grid.ActualHeight / 2 - image.ActualWidth / 2 * ptVM.ZoomScale - selfPadding);
                        if (newX >= minX && newX <= maxX) {
                            ptVM.TranslateY += xIncrement;
                        }
                        if (newY >= minY && newY <= maxY) {
                            ptVM.TranslateX += -yIncrement;
                        }
                        break;

                }
                // Moving the start point to the current point makes each move apply only the delta
                // since the last event, not since the press.
                startPoint = curPoint;
                
                
            }
        }

        /// <summary>
        /// Clearing startPoint ends the drag, and releasing the capture taken on press returns
        /// mouse input to other elements.
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                startPoint = null;
                (sender as Image).ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Snaps horizontal scrolling to fixed steps, and only for a left-to-right CurList.
        /// </summary>
        private void ScrollChanged(object sender, ScrollChangedEventArgs e) {
            if (e.HorizontalChange == 0) {
                return;
            }
            if (CurList != null && CurList.FlowDirection == System.Windows.FlowDirection.LeftToRight) {
                ScrollViewer scrollViewer = sender as ScrollViewer;
                double curOffset = scrollViewer.HorizontalOffset;
                // The step is the ScrollViewer's Tag scaled by WidthScale/1366; e.g. Tag 200 at
                // WidthScale 1920 gives about 281.1.
                double eachOffset = Convert.ToInt32(scrollViewer.Tag) * CVM.WidthScale / 1366;
                // The 0.5 margin keeps this from looping: the ScrollChanged raised by
                // ScrollToHorizontalOffset moves by at most one step, which never exceeds
                // eachOffset + 0.5. Changes within that band pass through unchanged.
                if (e.HorizontalChange > (eachOffset + 0.5)) {
                    curOffset += eachOffset;
                    scrollViewer.ScrollToHorizontalOffset(curOffset);
                } else if (e.HorizontalChange < (-eachOffset - 0.5)) {
                    curOffset -= eachOffset;
                    scrollViewer.ScrollToHorizontalOffset(curOffset);
                }
            }

        }

        /// <summary>
        /// Acts only when the clicked border's ScaleTransform has ScaleX above 1 and the list's
        /// SelectedItem is an enabled ToolItem; the command itself comes from the clicked border's
        /// Tag.
        /// </summary>
        private void PostToolItem_MouseDown(object sender, MouseButtonEventArgs e) {
            Border border = sender as Border;
            if ((border.RenderTransform as ScaleTransform).ScaleX > 1) {
                ToolItem selToolItem = postToolList.SelectedItem as ToolItem;
                if (selToolItem != null && selToolItem.IsEnabled) {
                    string tag = (sender as Border).Tag.ToString();
                    PostToolItemCmd(tag);
                }
            }
        }

        /// <summary>
        /// Maps a tool tag to the matching post handler, and unknown tags do nothing. The handlers
        /// get null sender and args, so they must not read them.
        /// </summary>
        private void PostToolItemCmd(string tag) {
            switch (tag) {
                case "toolnext":
                    NextPost_Click(null, null);
                    break;
                case "toolprevious":
                    PreviousPost_Click(null, null);
                    break;
                case "toolshowtext":
                    ShowPostText_Click(null, null);
                    break;
                case "toolshowpic":
                    ShowPostPic_Click(null, null);
                    break;
                case "toolenlarge":
                    PostEnlarge_Click(null, null);
                    break;
                case "toolnarrow":
                    PostNarrow_Click(null, null);
                    break;
                case "toolrotate":
                    RotatePostPic_Click(null, null);
                    break;
                case "toolsendtoall":
                    SendPost_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Same rule as PostToolItem_MouseDown, checked against subjToolList.
        /// </summary>
        private void SubjToolItem_MouseDown(object sender, MouseButtonEventArgs e) {
            Border border = sender as Border;
            if ((border.RenderTransform as ScaleTransform).ScaleX > 1) {
                ToolItem selToolItem = subjToolList.SelectedItem as ToolItem;
                if (selToolItem != null && selToolItem.IsEnabled) {
                    string tag = (sender as Border).Tag.ToString();
                    SubjToolItemCmd(tag);
                }
            }
        }

        /// <summary>
        /// The "toolenlarge" and "toolnarrow" tags name the same subjToolDics entries that
        /// SetReplyZoomStatus enables and disables.
        /// </summary>
        private void SubjToolItemCmd(string tag) {
            switch (tag) {
                case "toolnext":
                    NextReply_Click(null, null);
                    break;
                case "toolprevious":
                    PreviousReply_Click(null, null);
                    break;
                case "toolshowtext":
                    ShowReplyText_Click(null, null);
                    break;
                case "toolshowpic":
                    ShowReplyPic_Click(null, null);
                    break;
                case "toolenlarge":
                    ReplyEnlarge_Click(null, null);
                    break;
                case "toolnarrow":
                    ReplyNarrow_Click(null, null);
                    break;
                case "toolrotate":
                    RotateReplyPic_Click(null, null);
                    break;
                case "toolsendtoall":
                    SendSubjReply_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Walks TextBlock, StackPanel, Viewbox, Grid to find the reference grid. Unlike the image
        /// drag, it takes no mouse capture.
        /// </summary>
        private void Text_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                ThisAddIn.log("Text Drag MouseDown");
                if (e.ChangedButton == MouseButton.Left) {
                    TextBlock textBlock = sender as TextBlock;
                    Viewbox viewbox = (textBlock.Parent as StackPanel).Parent as Viewbox;
                    Grid grid = viewbox.Parent as Grid;
                    txtStartPoint = e.GetPosition(grid);

                }
            } catch (Exception exc) {
                ThisAddIn.log(exc.Message);
            }



        }

        /// <summary>
        /// Text offsets are kept in grid pixels: the delta is added to TranslateX and TranslateY as
        /// is, without the ZoomScale division used for images.
        /// </summary>
        private void Text_MouseMove(object sender, MouseEventArgs e) {
            try {

                if (e.LeftButton == MouseButtonState.Pressed && (txtStartPoint != null)) {
                    ThisAddIn.log("Text Drag MouseMove");
                    TextBlock textBlock = sender as TextBlock;
                    StackPanel stackPanel = textBlock.Parent as StackPanel;
                    Viewbox viewbox = stackPanel.Parent as Viewbox;
                    Grid grid = viewbox.Parent as Grid;
                    txtCurPoint = e.GetPosition(grid);
                    ptVM = grid.Tag as PicTextVM;
                    double heightScale = CVM.HeightScale / 768;
                    double widthScale = CVM.WidthScale / 1366;
                    // Takes the text width scaled by WidthScale/1366, capped at the viewbox width;
                    // e.g. text 500, viewbox 900 at WidthScale 1920: 900/1.4055 ≈ 640, so 500 fits
                    // and txtWidth ≈ 702.8.
                    double txtWidth = textBlock.ActualWidth < viewbox.ActualWidth / widthScale ? textBlock.ActualWidth * widthScale : viewbox.ActualWidth;
                    double txtHeight = textBlock.ActualHeight < viewbox.ActualHeight / heightScale ? textBlock.ActualHeight * heightScale : viewbox.ActualHeight;
                    double selfPadding = 0;
                    double newX, newY;
                    newX = ptVM.TranslateX + (txtCurPoint.Value.X - txtStartPoint.Value.X);
                    newY = ptVM.TranslateY + (txtCurPoint.Value.Y - txtStartPoint.Value.Y);
                    double thisHeight = grid.ActualHeight;
                    double heighterAdd = 0;
                    double widtherAdd = 0;
                    double centerContentHorizontalOffset = 0;
                    double centerContentVerticalOffset = 0;
                    // A negative bottom margin means the viewbox reaches past the grid, so the
                    // height used adds both margins, and heighterAdd lowers minY further.
                    // Otherwise the margin difference becomes a vertical centring offset.
                    if (viewbox.Margin.Bottom < 0) {
                        thisHeight = Math.Abs(viewbox.Margin.Bottom) + Math.Abs(viewbox.Margin.Top) + grid.ActualHeight;
                        heighterAdd = Math.Abs(viewbox.Margin.Bottom) - Math.Abs(viewbox.Margin.Top);
                    } else {
                        centerContentVerticalOffset = Math.Abs(viewbox.Margin.Bottom - viewbox.Margin.Top);
                    }
                    // When the zoomed viewbox is wider than the grid, the horizontal margin
                    // difference widens maxX; otherwise it shifts the centre used by the bounds.
                    if (viewbox.ActualWidth * ptVM.ZoomScale > grid.ActualWidth) {
                        widtherAdd = Math.Abs(viewbox.Margin.Right - viewbox.Margin.Left);
                    } else {
                        centerContentHorizontalOffset = Math.Abs(viewbox.Margin.Right - viewbox.Margin.Left);
                    }
                    double minX = -Math.Abs(-(grid.ActualWidth - centerContentHorizontalOffset) / 2 + txtWidth / 2 * ptVM.ZoomScale + selfPadding);
                    double maxX = Math.Abs((grid.ActualWidth + centerContentHorizontalOffset) / 2 - txtWidth / 2 * ptVM.ZoomScale - selfPadding) + widtherAdd;
                    double minY = -Math.Abs(-(thisHeight - centerContentVerticalOffset) / 2 + txtHeight / 2 * ptVM.ZoomScale + selfPadding) - heighterAdd * ptVM.ZoomScale - centerContentVerticalOffset;
                    double maxY = Math.Abs((thisHeight + centerContentVerticalOffset) / 2 - txtHeight / 2 * ptVM.ZoomScale - selfPadding) - centerContentVerticalOffset;
                    if (newX >= minX && newX <= maxX) {
                        ptVM.TranslateX += txtCurPoint.Value.X - txtStartPoint.Value.X;
                    }
                    if (newY >= minY && newY <= maxY) {
                        ptVM.TranslateY += txtCurPoint.Value.Y - txtStartPoint.Value.Y;
                    }
                    // As in Image_MouseMove, only the delta since the last event is applied.
                    txtStartPoint = txtCurPoint;
                }
            } catch (Exception exc) {
                ThisAddIn.log(exc.Message);
            }
        }

        private void Text_MouseUp(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                txtStartPoint = null;
            }
        }

        /// <summary>
        /// Shrinks the roll-call view to a centred panel. When WidthScale is under twice 590
        /// (1180), the viewbox takes half the canvas each way; e.g. 1024×768 gives 512×384 with
        /// translation (256, 192).
        /// </summary>
        private void SetRollCallZoom() {
            rollcall.Width = 590;
            rollcall.Height = 340;
            if (CVM.WidthScale / rollcall.Width < 2) {
                rollcallVb.Width = CVM.WidthScale / 2;
                rollcallVb.Height = CVM.HeightScale / 2;
            } else {
                rollcallVb.Width = 590;
                rollcallVb.Height = 340;
            }

            RCTVM.Zoomed = true;
            RCTVM.TranslateX = (CVM.WidthScale - rollcallVb.Width) / 2;
            RCTVM.TranslateY = (CVM.HeightScale - rollcallVb.Height) / 2;
            // The span, card height and button margins set here are reversed one for one in
            // SetRollCallUnzoom, so a change in one method needs the same change in the other.
            Grid.SetColumnSpan(theVb, 2);
            Grid.SetRowSpan(ReadyPanel, 2);
            Grid.SetRowSpan(NotReadyPanel, 2);
            Grid.SetRowSpan(RollingGrid, 2);
            Grid.SetRowSpan(RCTipGrid, 2);
            cardVb.Height = cardB.Height * 0.7;
            ReadyBtn.Margin = new Thickness(0, 50, 0, 0);
            BackBtn.Margin = new Thickness(0, 50, 0, 0);

        }
        /// <summary>
        /// Restores the full-canvas roll-call layout with no translation, undoing each change
        /// SetRollCallZoom made.
        /// </summary>
        private void SetRollCallUnzoom() {
            rollcall.Height = CVM.HeightScale;
            rollcall.Width = CVM.WidthScale;
            rollcallVb.Height = CVM.HeightScale;
            rollcallVb.Width = CVM.WidthScale;
            RCTVM.Zoomed = false;
            RCTVM.TranslateX = 0;
            RCTVM.TranslateY = 0;
            
            Grid.SetColumnSpan(theVb, 1);
            Grid.SetRowSpan(ReadyPanel, 1);
            Grid.SetRowSpan(NotReadyPanel, 1);
            Grid.SetRowSpan(RollingGrid, 1);
            Grid.SetRowSpan(RCTipGrid, 1);
            cardVb.Height = cardB.Height;
            ReadyBtn.Margin = new Thickness(0, 105, 0, 0);
            BackBtn.Margin = new Thickness(0, 120, 0, 0);
        }

        /// <summary>
        /// Zooms the chart to 0.5 and places it using declared Width and Height and the CVM canvas
        /// size, while ScaleColumnChart_Click uses actual sizes and columnChartGrid.
        /// </summary>
        private void SetColumnChartZoom() {
            ColVM.ZoomScale = 0.5;
            double spacePadding = 0;
            double heightScale = CVM.HeightScale / 768;
            double widthScale = CVM.WidthScale / 1366;
            double chartWidth = colChart.Width < colVB.Width / widthScale ? colChart.Width * widthScale : colVB.Width;
            double chartHeight = colChart.Height < colVB.Height / heightScale ? colChart.Height * heightScale : colVB.Height;
            // The start offset equals maxX in ColumnChart_MouseMove, the right end of the drag
            // range; e.g. WidthScale 1366, chartWidth 1000: |683-250| = 433, stored as 433/0.5 =
            // 866.
            double xIncrement = Math.Abs(CVM.WidthScale / 2 - chartWidth / 2 * ColVM.ZoomScale - spacePadding);
            // The offset is 100 px inside maxY, since it uses the same 0.475 factor; e.g. height
            // 768, chartHeight 600: |364.8-150|-100 = 114.8, stored as 229.6. The abs is taken
            // before subtracting 100, so the result can go negative.
            double yIncrement = Math.Abs(CVM.HeightScale * 0.475 - chartHeight / 2 * ColVM.ZoomScale - spacePadding) - 100;
            // Dividing by ZoomScale keeps the stored offset in the unscaled units that
            // ColumnChart_MouseMove multiplies back.
            ColVM.TranslateX = xIncrement / ColVM.ZoomScale;
            ColVM.TranslateY = yIncrement / ColVM.ZoomScale;

            ColVM.Zoomed = true;
            colChart.BtnPanelVisible = true;
            colChart.Cursor = Cursors.Hand;
            colChart.DotTip = RainData.Properties.Resources.colbartip;
            colChart.TipVisible = CVM.NoticeBarVisible;
        }

        /// <summary>
        /// Does the same as SetColumnChartZoom, but measures with the controls' actual sizes and
        /// the grid's actual size.
        /// </summary>
        private void ScaleColumnChart_Click(object sender, RoutedEventArgs e) {
            ColVM.ZoomScale = 0.5;
            double spacePadding = 0;
            double heightScale = CVM.HeightScale / 768;
            double widthScale = CVM.WidthScale / 1366;
            double chartWidth = colChart.ActualWidth < colVB.ActualWidth / widthScale ? colChart.ActualWidth * widthScale : colVB.ActualWidth;
            double chartHeight = colChart.ActualHeight < colVB.ActualHeight / heightScale ? colChart.ActualHeight * heightScale : colVB.ActualHeight;
            double xIncrement = Math.Abs(columnChartGrid.ActualWidth / 2 - chartWidth / 2 * ColVM.ZoomScale - spacePadding);
            double yIncrement = Math.Abs(columnChartGrid.ActualHeight * 0.475 - chartHeight / 2 * ColVM.ZoomScale - spacePadding) - 100;
            ColVM.TranslateX = xIncrement / ColVM.ZoomScale;
            ColVM.TranslateY = yIncrement / ColVM.ZoomScale;

            ColVM.Zoomed = true;
            colChart.BtnPanelVisible = true;
            colChart.Cursor = Cursors.Hand;
            colChart.DotTip = RainData.Properties.Resources.colbartip;
            colChart.TipVisible = CVM.NoticeBarVisible;
        }
        
        private void ScaleEnlarge_Click(object sender, ColumnControlRoutedEventArgs e) {
            ClearColumnScaleStatus();
        }

        /// <summary>
        /// Returns the chart to scale 1 with no offset; once Zoomed is false, all three chart drag
        /// handlers ignore input.
        /// </summary>
        private void ClearColumnScaleStatus() {
            ColVM.ZoomScale = 1;
            ColVM.TranslateX = 0;
            ColVM.TranslateY = 0;
            ColVM.Zoomed = false;

            colChart.BtnPanelVisible = false;
            colChart.Cursor = Cursors.Arrow;
            colChart.TipVisible = false;
            ThisAddIn.NTWinActivate(false);
        }

        private void CloseWindow_Click(object sender, ColumnControlRoutedEventArgs e) {
            HideColumnChart(true);
        }

        /// <summary>
        /// Chart drags start only while the chart is zoomed, measured against the Grid that holds
        /// its Viewbox.
        /// </summary>
        private void ColumnChart_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                if (ColVM.Zoomed) {
                    ColumnControl columnControl = sender as ColumnControl;
                    Viewbox viewbox = columnControl.Parent as Viewbox;
                    Grid grid = viewbox.Parent as Grid;
                    colStartPoint = e.GetPosition(grid);
                }
            }
        }

        /// <summary>
        /// Works like the unrotated image drag with no padding, except the vertical range splits
        /// 0.525/0.475; e.g. grid 768 tall puts 403.2 on the minY side and 364.8 on the maxY side
        /// before the chart half-height is subtracted.
        /// </summary>
        private void ColumnChart_MouseMove(object sender, MouseEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed && (colStartPoint != null) && ColVM.Zoomed) {
                ColumnControl columnControl = sender as ColumnControl;
                Viewbox viewbox = columnControl.Parent as Viewbox;
                Grid grid = viewbox.Parent as Grid;
                colCurPoint = e.GetPosition(grid);
                double heightScale = CVM.HeightScale / 768;
                double widthScale = CVM.WidthScale / 1366;
                double chartWidth = columnControl.ActualWidth < viewbox.ActualWidth / widthScale ? columnControl.ActualWidth * widthScale : viewbox.ActualWidth;
                double chartHeight = columnControl.ActualHeight < viewbox.ActualHeight / heightScale ? columnControl.ActualHeight * heightScale : viewbox.ActualHeight;
                double selfPadding = 0;
                double xIncrement = (colCurPoint.Value.X - colStartPoint.Value.X) / ColVM.ZoomScale;
                double yIncrement = (colCurPoint.Value.Y - colStartPoint.Value.Y) / ColVM.ZoomScale;
                double newX = ColVM.TranslateX * ColVM.ZoomScale + (colCurPoint.Value.X - colStartPoint.Value.X);
                double newY = ColVM.TranslateY * ColVM.ZoomScale + (colCurPoint.Value.Y - colStartPoint.Value.Y);
                double minX = -Math.Abs(-grid.ActualWidth / 2 + chartWidth / 2 * ColVM.ZoomScale + selfPadding);
                double maxX = Math.Abs(grid.ActualWidth / 2 - chartWidth / 2 * ColVM.ZoomScale - selfPadding);
                double minY = -Math.Abs(-grid.ActualHeight * 0.525 + chartHeight / 2 * ColVM.ZoomScale + selfPadding);
                double maxY = Math.Abs(grid.ActualHeight * 0.475 - chartHeight / 2 * ColVM.ZoomScale - selfPadding);
                if (newX >= minX && newX <= maxX) {
                    ColVM.TranslateX += xIncrement;
                }
                if (newY >= minY && newY <= maxY) {
                    ColVM.TranslateY += yIncrement;
                }



                // Only the delta since the last event is applied on the next move.
                colStartPoint = colCurPoint;
                
            }
            
        }

        /// <summary>
        /// colStartPoint is cleared only while zoomed; when not zoomed, ColumnChart_MouseMove
        /// already ignores it.
        /// </summary>
        private void ColumnChart_MouseUp(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                if (ColVM.Zoomed) {
                    colStartPoint = null;
                }
            }
        }

    }
}
