/*
 * Handles the whiteboard tools of the curtain: pen and eraser selection, stroke color and width,
 * the per-page cursor, paging through saved board bitmaps, clearing, closing, and sharing a page.
 * All handlers write to one shared drawing-attribute object (dattribute) and to penColor and
 * penWidth, and pick cursors from cursorDict. Pages are stored in bitmapDict under an integer key,
 * and curPage.Tag holds the key of the page being shown. Most handlers that leave a page first
 * call CacheToImage when it has strokes. Sharing pads the bitmap onto eraseColor, writes a JPEG to
 * a temporary folder, then uploads it and posts the link on a background thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Threading;
using System.Windows.Ink;
using System.Windows.Input;
using RainClassroom;
using Rain.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Interop;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
            #region Page Switch 页面切换

        /// <summary>
        /// Switches to pen mode: closes the MCBVM box, shows or hides the pen popup, and gives the
        /// pen button its highlighted image and the eraser its plain one. It then copies the
        /// selected color and width into dattribute and picks the matching cursor.
        /// </summary>
        private void DoPenClick(bool showPopup)
        {
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }
            penPopup.IsOpen = showPopup;
            penBtn.Background = new ImageBrush
               (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.pen_m));
            eraseBtn.Background = new ImageBrush
                (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.eraser));
            // If the selected item is not a SolidColorBrush, the previous penColor is kept.
            var sb = rects.SelectedItem as SolidColorBrush;
            if(sb != null)
            {
                penColor = sb.Color;
            }
            dattribute.Color = penColor;
            // SelectedItem must hold a boxed double; the unboxing cast depends on that.
            var dWidth = (double)circles.SelectedItem;
            if (dWidth > 0)
            {
                penWidth = (int)dWidth;
                // penWidth keeps the raw value for cursor lookup, while the stroke size is divided
                // by dpiScale; for example, 6 at a dpiScale of 1.5 gives a stroke 4 wide.
                dWidth /= dpiScale;
                dattribute.Width = dWidth;
                dattribute.Height = dWidth;
                // Pen cursors are keyed by width and color index, so width 6 with color index 2
                // looks up "6_2". When no entry matches, the current cursor is left as it is.
                var key = penWidth + "_" + rects.SelectedIndex;
                if(cursorDict.ContainsKey(key))
                {
                    curPage.Cursor = cursorDict[key];
                }
            }
        }

        /// <summary>
        /// Saves the current page's strokes into its bitmap before creating a new page. A caching
        /// failure is only logged, so the new page is still attempted.
        /// </summary>
        internal void NewWhitePage_Click(object sender, RoutedEventArgs e)
        {
            // last page process
            try
            {
                if (curPage.Strokes.Count > 0)
                {
                    this.CacheToImage(curPage);
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(
                    "CacheToImage for new WhiteBoard Failed. " + ex,
                    Conf.Config.LogLevel.Error);
            }

            // new page process
            if (NewWhitePage())
            {
                // The success toast shows only when both arguments are null, which happens when
                // the method is called from code rather than raised by a click.
                if (sender == null && e == null)
                {
                    ShowToast(RainData.Properties.Resources.boardnew, 3);
                }
            }
            else
            {
                // The failure toast shows for every caller.
                ShowToast(RainData.Properties.Resources.boardnewfailed, 3);
            }
        }

        /// <summary>
        /// Shares the current page with the confirmation toast turned on.
        /// </summary>
        internal void SendInkPage_Click(object sender, RoutedEventArgs e)
        {
            SaveAndSendPage(curPage, true);
        }

        /// <summary>
        /// Caches the page first, while curPage still holds its strokes. It then closes the box,
        /// hides the board, turns the board status off and brings the slide show window back.
        /// </summary>
        internal void CloseBoardGrid_Click(object sender, RoutedEventArgs e)
        {
            // last page process
            try
            {
                if (curPage.Strokes.Count > 0)
                {
                    this.CacheToImage(curPage);
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(
                    "CacheToImage for CloseBoardGrid Failed. " + ex,
                    Conf.Config.LogLevel.Error);
            }
            // otherprocess
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }
            boardGrid.Visibility = Visibility.Hidden;
            SwitchBoardStatus(false);
            // resume the Slide Show
            ActiveSlideShowWnd();
        }

        /// <summary>
        /// Applies a new pen width in the same way DoPenClick does, but without the positive-width
        /// check. The cursor changes only when a page exists and a color is selected.
        /// </summary>
        private void PenWidth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dWidth = (double)circles.SelectedItem;
            penWidth = (int)dWidth;
            dWidth /= dpiScale;
            dattribute.Width = dWidth;
            dattribute.Height = dWidth;
            if (curPage != null && rects.SelectedIndex >= 0)
            {
                var key = penWidth + "_" + rects.SelectedIndex;
                if (cursorDict.ContainsKey(key))
                {
                    curPage.Cursor = cursorDict[key];
                }
            }
            penPopup.IsOpen = false;
        }

        /// <summary>
        /// Shows the page at a position in bitmapDict's enumeration order and ignores positions out
        /// of range. The page's key goes into curPage.Tag so later navigation and sharing can find
        /// it. The label is 1-based, so position 2 of 5 reads "3/5".
        /// </summary>
        private void InkPageGoTo(int index)
        {
            if(index >= 0 && index < bitmapDict.Count)
            {
                curBitmap = bitmapDict.ElementAt(index).Value;
                boardImage.Source = ImageUtils.BitmapToImageSource(curBitmap);
                curPage.Tag = bitmapDict.ElementAt(index).Key;
                pageNLabel.Content = String.Format("{0}/{1}", index + 1, 
                   bitmapDict.Count);
                // 拖一下定时器
                inkSyncTimer.Stop();
                // Stopping before starting restarts the interval, so the next inkSyncTimer tick
                // comes one full interval after the page change.
                inkSyncTimer.Start();
            }
        }

        /// <summary>
        /// Caches the current page, then finds its position by scanning bitmapDict for the key in
        /// curPage.Tag and moves one page back.
        /// </summary>
        internal void InkPagePrevious_Click(object sender, RoutedEventArgs e)
        {
            // last page process
            try
            {
                if (curPage.Strokes.Count > 0)
                {
                    this.CacheToImage(curPage);
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(
                    "CacheToImage for InkPagePrevious Failed. " + ex,
                    Conf.Config.LogLevel.Error);
            }
            // otherprocess
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }
            // Convert.ToInt32 turns a null Tag into 0.
            var ukey = Convert.ToInt32(curPage.Tag);
            // If no key matches, currentIndex stays 0 and the page is treated as the first one.
            int currentIndex = 0;
            for (int i=0; i<bitmapDict.Count; i++)
            {
                if (bitmapDict.ElementAt(i).Key == ukey)
                {
                    currentIndex = i;
                    break;
                }
            }
            // For example, with the current key at position 2, the board goes to position 1. At
            // position 0 the "first page" toast shows instead.
            if (currentIndex > 0)
            {
                InkPageGoTo(currentIndex - 1);
            }
            else if (currentIndex == 0)
            {
                ShowToast(RainData.Properties.Resources.boardindexf, 3);
            }
        }

        /// <summary>
        /// Mirrors InkPagePrevious_Click but moves one page forward.
        /// </summary>
        internal void InkPageNext_Click(object sender, RoutedEventArgs e)
        {
            // last page process
            try
            {
                if (curPage.Strokes.Count > 0)
                {
                    this.CacheToImage(curPage);
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(
                    "CacheToImage for InkPageNext Failed. " + ex,
                    Conf.Config.LogLevel.Error);
            }
            // otherprocess
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }
            var ukey = Convert.ToInt32(curPage.Tag);
            int currentIndex = 0;
            for (int i = 0; i < bitmapDict.Count; i++)
            {
                if (bitmapDict.ElementAt(i).Key == ukey)
                {
                    currentIndex = i;
                    break;
                }
            }
            // With 3 pages, positions 0 and 1 move forward, and position 2 gives the "last page"
            // toast. With no pages, Count - 1 is -1, so neither branch runs and nothing happens.
            if (currentIndex < bitmapDict.Count - 1)
            {
                InkPageGoTo(currentIndex + 1);
            }
            else if (currentIndex == bitmapDict.Count - 1)
            {
                ShowToast(RainData.Properties.Resources.boardindexl, 3);
            }
        }


        /// <summary>
        /// Puts back the pen button's plain image that DoPenClick swapped for the highlighted one.
        /// </summary>
        private void PenPopup_Closed(object sender, EventArgs e)
        {
            penBtn.Background = new ImageBrush
               (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.pen));
        }

        /// <summary>
        /// Applies the newly selected color to dattribute and updates the cursor from the current
        /// penWidth and the new color index, then closes the popup.
        /// </summary>
        private void PenColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var sb = rects.SelectedItem as SolidColorBrush;
            if (sb != null)
            {
                penColor = sb.Color;
            }
            dattribute.Color = penColor;
            if (curPage != null && rects.SelectedIndex >= 0)
            {
                var key = penWidth + "_" + rects.SelectedIndex;
                if (cursorDict.ContainsKey(key))
                {
                    curPage.Cursor = cursorDict[key];
                }
            }
            penPopup.IsOpen = false;
        }

        /// <summary>
        /// Closes both popups and enters pen mode before selecting index 0. DoPenClick reads rects
        /// before the index changes, so the color it applies is the previously selected one.
        /// </summary>
        internal void ChangePenColor_Red()
        {
            penPopup.IsOpen = false;
            erasePopup.IsOpen = false;
            DoPenClick(false);
            rects.SelectedIndex = 0;
            ShowToast(RainData.Properties.Resources.changered, 3);
        }

        internal void ChangePenColor_Blue()
        {
            penPopup.IsOpen = false;
            erasePopup.IsOpen = false;
            DoPenClick(false);
            // Same steps as the red shortcut, selecting index 4.
            rects.SelectedIndex = 4;
            ShowToast(RainData.Properties.Resources.changeblue, 3);
        }

        internal void ChangePenColor_Black()
        {
            penPopup.IsOpen = false;
            erasePopup.IsOpen = false;
            DoPenClick(false);
            // Same steps as the red shortcut, selecting index 6.
            rects.SelectedIndex = 6;
            ShowToast(RainData.Properties.Resources.changeblack, 3);
        }

        /// <summary>
        /// UpdateTarget reloads IsChecked from the bound source, undoing the toggle the click just
        /// made.
        /// </summary>
        private void BoardSwitch_Click(object sender, RoutedEventArgs e)
        {
            // The button shows BSVM.BoardChecked (the pen helper is ready); a click does not change it.
            boardSwitchBtn.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateTarget();
        }

        /// <summary>
        /// Closes the MCBVM box, then clears the board with false passed to ClearBoard.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }
            ClearBoard(false);
        }

        /// <summary>
        /// Eraser cursors are keyed by width alone, such as "12", unlike the pen's "width_index"
        /// keys. penWidth now holds the eraser width until DoPenClick or a pen-width change reads
        /// circles again.
        /// </summary>
        private void EraseWidth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dWidth = (double)ecircles.SelectedItem;
            penWidth = (int)dWidth;
            dWidth /= dpiScale;
            dattribute.Width = dWidth;
            dattribute.Height = dWidth;
            if (curPage != null)
            {
                var key = penWidth.ToString();
                if (cursorDict.ContainsKey(key))
                {
                    curPage.Cursor = cursorDict[key];
                }
            }
            erasePopup.IsOpen = false;
        }

        private void ErasePopup_Closed(object sender, EventArgs e)
        {
            eraseBtn.Background = new ImageBrush
               (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.eraser));
        }

        private void ClearBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clear button shows its pressed image (sclear_m) on mouse down and returns to
            // sclear on mouse up.
            clearBtn.Background = new ImageBrush
                (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.sclear));
        }

        private void ClearBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            clearBtn.Background = new ImageBrush
               (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.sclear_m));
        }

        private void ScaleRollCall_Click(object sender, RoutedEventArgs e)
        {
            // Zooming the roll call in and out is left to SetRollCallZoom and SetRollCallUnzoom.
            SetRollCallZoom();
        }

        private void ScaleBackRollCall_Click(object sender, RoutedEventArgs e)
        {
            SetRollCallUnzoom();
        }

        /// <summary>
        /// Places the tooltip by the button's Canvas.Left: above 8 it uses the left style with
        /// offset -10, otherwise the right style with offset +10. A left of exactly 8 therefore
        /// gets the right style.
        /// </summary>
        private void AppBtnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var fl = Canvas.GetLeft(appBtn);
            appTipLabel.Content = RainData.Properties.Resources.appbtntip;
            if(fl > 8)
            {
                appBtnTTip.HorizontalOffset = -10;
                appBtnTTip.Style =
                    FindResource("ToolTipLeftStyle") as System.Windows.Style;
            }
            else
            {
                appBtnTTip.HorizontalOffset = 10;
                appBtnTTip.Style =
                    FindResource("ToolTipRightStyle") as System.Windows.Style;
            }
        }

        /// <summary>
        /// Enters eraser mode. The popup always opens, the button images swap, and the shared
        /// dattribute is set to eraseColor with the width taken from ecircles.
        /// </summary>
        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }
            // pop up
            erasePopup.IsOpen = true;
            eraseBtn.Background = new ImageBrush
                (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.eraser_m));
            // restaure the pen
            penBtn.Background = new ImageBrush
               (ImageUtils.BitmapToImageSource(RainData.Properties.Resources.pen));
            // Pen and eraser share one dattribute, so the eraser's color and width replace the
            // pen's until DoPenClick reapplies them.
            dattribute.Color = eraseColor;
            var dWidth = (double)ecircles.SelectedItem;
            if (dWidth > 0)
            {
                penWidth = (int)dWidth;
                dWidth /= dpiScale;
                // changing the cursor
                dattribute.Width = dWidth;
                dattribute.Height = dWidth;
                var key = penWidth.ToString();
                if (cursorDict.ContainsKey(key))
                {
                    curPage.Cursor = cursorDict[key];
                }
            }
        }
        #endregion

        #region Render & WS Method
        /// <summary>
        /// Saves the board keyed by the canvas Tag as a JPEG in a temporary directory, then uploads
        /// and shares it on a separate thread. A failed save gives no toast; it is only logged.
        /// </summary>
        private void SaveAndSendPage(InkCanvas inkCanvas, bool showToast)
        {
            try
            {
                
                // A caching failure is logged and the save goes on with whatever bitmap is already
                // stored.
                try
                {
                    if (inkCanvas.Strokes.Count > 0)
                    {
                        this.CacheToImage(inkCanvas);
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log(
                        "CacheToImage for SaveAndSendPage Failed. " + ex,
                        Conf.Config.LogLevel.Error);
                }

                // With no stored pages, nothing is saved or sent.
                if (bitmapDict.Count > 0)
                {
                    var ukey = Convert.ToInt32(inkCanvas.Tag);
                    // If the Tag's key is missing, curBitmap keeps its previous value, and that
                    // bitmap is the one sent.
                    if (bitmapDict.ContainsKey(ukey))
                    {
                        curBitmap = bitmapDict[ukey];
                    }
                    if (curBitmap != null)
                    {
                        // padding with eraseColor
                        var rect = new System.Drawing.Rectangle
                            (0, 0, curBitmap.Width, curBitmap.Height);
                        // The new bitmap is first filled with eraseColor and the page is drawn on
                        // top, so transparent areas take the board color in the JPEG, which has no
                        // alpha channel.
                        var paddedBitmap = new Bitmap
                            (curBitmap.Width, curBitmap.Height);
                        // Copying the resolution keeps the DPI recorded in the saved JPEG the same
                        // as the source bitmap's.
                        paddedBitmap.SetResolution(
                            curBitmap.HorizontalResolution, curBitmap.VerticalResolution);
                        using (var graph = System.Drawing.Graphics.FromImage(paddedBitmap))
                        using (var brush = new SolidBrush(
                                System.Drawing.Color.FromArgb(
                                eraseColor.A, eraseColor.R, 
                                eraseColor.G, eraseColor.B)))
                        {
                            graph.FillRectangle(brush, rect);
                            graph.DrawImage(curBitmap, rect);
                        }

                        var dir = Utils.GetTemporaryDirectory();
                        // A GUID file name keeps every save from overwriting an earlier one in the
                        // temporary folder.
                        var fileName = Guid.NewGuid().ToString() + ".jpg";
                        string fileSavePath = System.IO.Path.Combine(dir, fileName);
                        paddedBitmap.Save(fileSavePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        paddedBitmap.Dispose();
                        // Uploading and posting run off the calling thread. An empty or null URL
                        // ends the thread without posting.
                        var upThread = new Thread(delegate ()
                            {
                                var url = Utils.UploadImage(fileSavePath);
                                if (!String.IsNullOrEmpty(url))
                                {
                                    SendInkBoard(url, showToast);
                                }
                                return;
                            });
                        upThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(
                    "SaveAndSendPage Failed. " + ex,
                    Conf.Config.LogLevel.Error);
            }
        }

        /// <summary>
        /// Posts the uploaded image link with the active user's ID and auth, the current culture
        /// and the active lesson ID. It runs on the upload thread, and the toast shows only when
        /// the post succeeds and showToast is set.
        /// </summary>
        private void SendInkBoard(string url, bool showToast)
        {
            var user = Globals.ThisAddIn.ActiveUser;
            var obj = new
            {
                user_id = user.UserID,
                auth = user.Auth,
                is_ppt = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                link = url
            };
            var pr = SignUtils.PostJSON("/api/lesson/file_sharing/share_board", obj, 100000, 0, 0);
            if (pr.OK && showToast)
            {
                ShowToast(RainData.Properties.Resources.boardsent, 3);
            }
        }
        #endregion
    }
}
