/*
 * Sets up the whiteboard tools, creates board pages on the server, and sends strokes drawn with
 * the mouse both over RainMessager and through a queued HTTP track update. It also draws strokes
 * received from other devices, scaled onto the page, and on a timer flattens live ink into a
 * bitmap kept for each page. Shared state is curPage (the InkCanvas, whose Tag holds the current
 * board id), curBitmap, bitmapDict (board id to bitmap, whose last entry is treated as the newest
 * page), canNewWhitePage, and the press and release times startDT and endDT. InitWhiteBoardTool
 * must run before NewWhitePage, since it fills cursorDict, the pickers and dpiScale. A mouse press
 * sets startDT equal to endDT, and while they are equal the cache timer leaves the live ink alone.
 */
using Newtonsoft.Json;
using Rain;
using Rain.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using RainClassroom;
using System.Linq;
using System.Timers;
using RainClassroom.Pot;
using static RainClassroom.Pot.PotServer;
using System.Threading;
using Rain.Conf;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// Fills the size and colour pickers, loads one cursor per width and colour pair, and sets
        /// the starting pen. The default is the last colour, opaque black, with width MinuteMax,
        /// and the cursor is applied only when a key for that pair exists.
        /// </summary>
        private void InitWhiteBoardTool()
        {
            // Runs first because the pen width set below is divided by dpiScale.
            ResetDPIScale();
            // btnList holds the pen widths and ebtnList the second set of sizes. The cursor keys
            // with no suffix (16, 24, 32) are exactly the entries of ebtnList.
            List<double> btnList = new List<double>() { 10, 16, 24 };
            List<double> ebtnList = new List<double>() { 16, 24, 32 };
            // The index of a colour in this list is the suffix of its cursor key, so the seven
            // entries map to suffixes 0 to 6. The default selection below is index 6, which is
            // opaque black.
            List<Brush> rectList = new List<Brush>() {
                new SolidColorBrush(Color.FromArgb(255, 208, 2, 27)),
                new SolidColorBrush(Color.FromArgb(255, 254, 163, 0)),
                new SolidColorBrush(Color.FromArgb(255, 248, 231, 28)),
                new SolidColorBrush(Color.FromArgb(255, 126, 211, 33)),
                new SolidColorBrush(Color.FromArgb(255, 80, 150, 245)),
                new SolidColorBrush(Color.FromArgb(255, 144, 19, 254)),
                new SolidColorBrush(Color.FromArgb(255,0,0,0))
            };
            // Keys take the form "{width}_{colourIndex}", for each of the widths 10, 16 and 24 and
            // each colour index 0 to 6. Each cursor is read from the application's packed
            // resources, so a missing file makes Application.GetResourceStream fail during setup.
            cursorDict = new Dictionary<string, Cursor>();
            cursorDict.Add("16", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_0", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/10_0.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_1", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/10_1.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_2", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/10_2.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_3", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/10_3.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_4", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/10_4.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_5", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/10_5.cur", UriKind.Relative)).Stream));
            cursorDict.Add("10_6", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/10_6.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24.cur", UriKind.Relative)).Stream));
            cursorDict.Add("16_0", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16_0.cur", UriKind.Relative)).Stream));
            cursorDict.Add("16_1", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16_1.cur", UriKind.Relative)).Stream));
            cursorDict.Add("16_2", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16_2.cur", UriKind.Relative)).Stream));
            cursorDict.Add("16_3", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16_3.cur", UriKind.Relative)).Stream));
            cursorDict.Add("16_4", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16_4.cur", UriKind.Relative)).Stream));
            cursorDict.Add("16_5", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16_5.cur", UriKind.Relative)).Stream));
            cursorDict.Add("16_6", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/16_6.cur", UriKind.Relative)).Stream));
            cursorDict.Add("32", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/32.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24_0", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24_0.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24_1", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24_1.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24_2", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24_2.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24_3", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24_3.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24_4", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24_4.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24_5", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24_5.cur", UriKind.Relative)).Stream));
            cursorDict.Add("24_6", new Cursor(Application.GetResourceStream(new Uri("Resource/Cursor/24_6.cur", UriKind.Relative)).Stream));

            // Selecting index 0 picks the smallest size in each list.
            ecircles.ItemsSource = ebtnList;
            ecircles.SelectedIndex = 0;

            circles.ItemsSource = btnList;
            circles.SelectedIndex = 0;

            rects.ItemsSource = rectList;
            // This selects the last brush, black, to match penColor below. Changing the order of
            // rectList would change both the default and the cursor suffix.
            rects.SelectedIndex = rects.Items.Count - 1;

            penColor = Color.FromArgb(255, 0, 0, 0);
            dattribute.Color = penColor;

            // penWidth keeps the size in device pixels, while dattribute gets that size divided by
            // dpiScale.
            penWidth = MinuteMax;

            // For example, at 144 DPI dpiScale is 1.5, so a width of 24 becomes 16
            // device-independent units and draws 24 physical pixels.
            var x = penWidth / dpiScale;
            dattribute.Width = x;
            dattribute.Height = x;
            // The key has the form "{penWidth}_{colourIndex}", for example "10_6". If there is no
            // cursor for that pair, the cursor is left unchanged.
            var key = $"{penWidth}_{rects.SelectedIndex}";
            if (cursorDict.ContainsKey(key))
            {
                curPage.Cursor = cursorDict[key];
            }
        }

        /// <summary>
        /// Sets dpiScale to the screen's horizontal DPI over 96. If DPIUtils reports 0 or less, or
        /// throws, dpiScale keeps whatever value it had before.
        /// </summary>
        private void ResetDPIScale()
        {
            try
            {
                int x = DPIUtils.DpiX;
                if (x > 0)
                {
                    // 96 DPI gives 1.0, 120 gives 1.25 and 192 gives 2.0.
                    dpiScale = x / 96d;
                    if (dpiScale <= 0)
                    {
                        dpiScale = 1;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true when a page is ready, either a new server board or the existing last page,
        /// and false when the request fails or the server returns a board id of 0 or less. A new
        /// board is also announced to the other side with "newboard" and added to bitmapDict.
        /// </summary>
        private bool NewWhitePage()
        {
            // While the newest page has no cached ink (canNewWhitePage is false), no second blank
            // page is created and the board jumps to the newest page instead. No server call is
            // made in that case.
            if (bitmapDict.Count > 0 && !canNewWhitePage)
            {
                WhiteBoard_TryGoToEnd(false);
                return true;
            }
            // NEW BOARD!
            var user = Globals.ThisAddIn.ActiveUser;
            // Asks the server for a board sized to the page, CVM.WidthScale by CVM.HeightScale.
            // The returned BoardID becomes both the curPage.Tag and the key in bitmapDict.
            var ret = SignUtils.PostJSON(
                "/api/lesson/file_sharing/create_share_board_track",
                new
                {
                    user_id = user.UserID,
                    auth = user.Auth,
                    version = "1.3",
                    language = ResourcesManager.CurrentUsedCultureName,
                    share_id = Globals.ThisAddIn.ActiveLesson.ID,
                    width = CVM.WidthScale,
                    height = CVM.HeightScale
                }, 8000, 0, 0);
            bool ok = false;
            if (ret.OK)
            {

                var dataRet = new RainDataRet();
                // The response envelope is parsed first, and then its Data payload is parsed again
                // into BoardInfo.
                JsonConvert.PopulateObject(ret.Response, dataRet);
                var boardinfo = new BoardInfo();
                JsonConvert.PopulateObject(dataRet.Data.ToString(), boardinfo);
                if (boardinfo.BoardID > 0)
                {
                          
                    Globals.ThisAddIn.NTWinActivate(true);

                    // Alpha 1 makes the page background almost fully transparent white instead of
                    // having no brush at all.
                    curPage.Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));

                    curBitmap = new Bitmap((int)CVM.WidthScale, (int)CVM.HeightScale);
                    boardImage.Source = ImageUtils.BitmapToImageSource(curBitmap);

                    if (rects.SelectedItem is SolidColorBrush)
                    {
                        penColor = ((SolidColorBrush)rects.SelectedItem).Color;
                    }

                    dattribute.Color = penColor;

                    // The local penWidth hides the field with the same name: it holds the selected
                    // width as a double, and a value of 0 or less falls back to 10. The field
                    // (this.penWidth) gets the whole-number width used in the cursor key, while
                    // dattribute gets the width divided by dpiScale.
                    double penWidth = (double)circles.SelectedItem;
                    if (penWidth <= 0)
                    {
                        penWidth = 10;
                    }

                    // The cast cuts off any fraction, so it matches the integer widths in the
                    // cursor keys such as "16_3".
                    this.penWidth = (int)penWidth;

                    penWidth = penWidth / dpiScale;
                    dattribute.Width = penWidth;
                    dattribute.Height = penWidth;

                    curPage.UseCustomCursor = true;
                    var key = $"{this.penWidth}_{this.rects.SelectedIndex}";
                    if (cursorDict.ContainsKey(key))
                    {
                        curPage.Cursor = cursorDict[key];
                    }

                    curPage.DefaultDrawingAttributes = dattribute;

                    // Computed before the new board is added, so with two pages already stored the
                    // label reads "3/3".
                    pageNLabel.Content = string.Format("{0}/{1}", bitmapDict.Count + 1, bitmapDict.Count + 1);
                    ok = true;
                    curPage.Tag = boardinfo.BoardID;
                    if (!bitmapDict.ContainsKey(boardinfo.BoardID))
                    {
                        bitmapDict.Add(boardinfo.BoardID, curBitmap);
                    }
                    else
                    {
                        bitmapDict[boardinfo.BoardID] = curBitmap;
                    }
                  
                    // Other clients learn the board id and size from this message. canNewWhitePage
                    // is then cleared until ink on this page is cached.
                    Globals.ThisAddIn.RainMessager.Send(new { intent = "newboard", share_id = Globals.ThisAddIn.ActiveLesson.ID, type = 1, width = CVM.WidthScale, height = CVM.HeightScale, board_id = boardinfo.BoardID });
                    // With this flag cleared, the next NewWhitePage call navigates back here
                    // instead of making another empty board.
                    canNewWhitePage = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Makes the newest page (the last entry in bitmapDict) current and returns its board id,
        /// or -1 when curPage.Tag is missing or cannot be converted. A "boardnav" message is sent
        /// only when no navigation was needed, alwayssend is true, and the current id is a known
        /// board.
        /// </summary>
        private int WhiteBoard_TryGoToEnd(bool alwayssend)
        {
            // -1 never matches a board, because NewWhitePage only stores ids above 0.
            int boardid = -1;
            if (curPage.Tag != null)
            {
                try
                {
                    boardid = Convert.ToInt32(curPage.Tag);
                }
                catch { }
            }
            // Navigation happens only when there are at least two pages and the current one is not
            // the last. With a single page the method only reports its id.
            if (bitmapDict.Count > 1 && bitmapDict.ElementAt(bitmapDict.Count - 1).Key != boardid)
            {
                InkPageGoTo(bitmapDict.Count - 1);
                try
                {
                    boardid = Convert.ToInt32(curPage.Tag);
                }
                catch { }
            }
            else if (alwayssend)
            {
                // The page did not change, so the messenger is told the current board when the
                // caller asks for it. A send failure is ignored.
                if (bitmapDict.ContainsKey(boardid))
                {
                    try
                    {
                        Globals.ThisAddIn.RainMessager.Send(new { intent = "boardnav", share_id = Globals.ThisAddIn.ActiveLesson.ID, boardid });
                    }
                    catch { }
                }
            }
            return boardid;
        }

        /// <summary>
        /// Records the press time in startDT and makes endDT equal to it. The cache timer reads
        /// equal values as "stroke in progress" and skips caching until the release handler moves
        /// endDT on.
        /// </summary>
        private void CanvasStrokes_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }

            // The value is the number of milliseconds from the Unix epoch to the local clock time,
            // so it includes the local time zone offset.
            var startTime = new System.DateTime(1970, 1, 1);
            var nowDT = DateTime.Now;
            TimeSpan timeSpan = nowDT - startTime;
            startDT = (long)timeSpan.TotalMilliseconds;
            endDT = startDT;
        }

        /// <summary>
        /// Does the same as the preview handler. If both events fire for one press, the second call
        /// only sets startDT and endDT again to a later time.
        /// </summary>
        private void CanvasStrokes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MCBVM.BoxOpen)
            {
                MCBVM.BoxOpen = false;
            }
            var startTime = new System.DateTime(1970, 1, 1);
            var nowDT = DateTime.Now;
            TimeSpan timeSpan = nowDT - startTime;
            startDT = (long)timeSpan.TotalMilliseconds;
            endDT = startDT;
        }

        /// <summary>
        /// When the mouse is released, turns the last stroke on the page into StrokePoint data and
        /// sends it with SendStroke. A stroke whose colour equals eraseColor is sent as "erase" and
        /// any other stroke as "write".
        /// </summary>
        private void CanvasStrokes_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click that left no ink sends nothing and leaves endDT equal to startDT.
            if (curPage.Strokes.Count == 0)
            {
                return;
            }
            var startTime = new System.DateTime(1970, 1, 1);
            var nowDT = DateTime.Now;
            TimeSpan timeSpan = nowDT - startTime;
            endDT = (long)timeSpan.TotalMilliseconds;

            // Convert.ToInt32 turns a null Tag into 0.
            int boardid = Convert.ToInt32(curPage.Tag);


            var stroke = curPage.Strokes.Last();
            // An eraser stroke made before any page exists, when it is the only stroke, is removed
            // and never sent.
            if (bitmapDict.Count == 0 && curPage.Strokes.Count == 1 && stroke.DrawingAttributes.Color == this.eraseColor)
            {
                curPage.Strokes.RemoveAt(0);
                return;
            }

            var c = stroke.DrawingAttributes.Color;
            if (stroke != null && stroke.StylusPoints.Count > 0)
            {
                var s_type = "write";
                // Erasing is carried out as ink in eraseColor, so the stroke type is found only by
                // comparing colours.
                if (stroke.DrawingAttributes.Color == this.eraseColor)
                {
                    s_type = "erase";
                }
                List<StrokePoint> sp = new List<StrokePoint>();
                for (int i = 0; i < stroke.StylusPoints.Count; i++)
                {
                    // Each point gets the stroke's shared width and height, its own pressure, and
                    // the UTC tick count at the moment it is converted, so the times mark when the
                    // stroke was sent, not when it was drawn.
                    StrokePoint point = new StrokePoint(x: stroke.StylusPoints[i].X, y: stroke.StylusPoints[i].Y, w: stroke.DrawingAttributes.Width, h: stroke.DrawingAttributes.Height, p: stroke.StylusPoints[i].PressureFactor, t: DateTime.UtcNow.Ticks, d: null);
                    sp.Add(point);
                }

                // The start and duration sent come from the startDT and endDT fields set by the
                // latest press and release.
                SendStroke(s_type, boardid, sp, c);
            }
        }

        /// <summary>
        /// Renders the live ink on inkCanvas over the current page bitmap, stores the result in
        /// bitmapDict under the board id from curPage.Tag, and clears the strokes so the ink stays
        /// only in the bitmap. Any failure is swallowed, and the running flag is reset either way.
        /// </summary>
        public void CacheToImage(InkCanvas inkCanvas)
        {
            // Waits in steps of 100 ms for an earlier run to finish. After 20 waits (about 2 s) it
            // gives up, and nothing is cached. The sleep blocks the calling thread, which is the
            // dispatcher thread when the timer calls this.
            int _cacheWaitCount = 0;
            while (_cacheRunning)
            {
                _cacheWaitCount++;
                if (_cacheWaitCount > 20)
                {
                    return;
                }
                Thread.Sleep(100);
            }
            // This flag is a plain bool, so it keeps calls apart only when they take turns on one
            // thread or happen one after another.
            _cacheRunning = true;
            try
            {
                if (inkCanvas.Strokes.Count > 0)
                {
                    Globals.ThisAddIn.log("CacheToImage for WhiteBoard", Config.LogLevel.Debug);
                    // The canvas is rendered at 96 DPI using its actual pixel size, then merged
                    // over the existing page bitmap, so earlier ink is kept. The merge makes a new
                    // bitmap, so the rendered one and the page's old one are released.
                    RenderTargetBitmap rt = new RenderTargetBitmap((int)inkCanvas.ActualWidth, (int)inkCanvas.ActualHeight, 96d, 96d, PixelFormats.Default);
                    rt.Render(inkCanvas);
                    var bmp = ImageUtils.RTB2Bitmap(rt);
                    var oldBitmap = curBitmap;
                    curBitmap = ImageUtils.MergeBitmaps(curBitmap, bmp);
                    bmp.Dispose();
                    boardImage.Source = ImageUtils.BitmapToImageSource(curBitmap);
                    // From this point the page's ink exists only in curBitmap and boardImage, so
                    // strokes cannot be undone one by one after a cache.
                    inkCanvas.Strokes.Clear();

                    int boardid = Convert.ToInt32(curPage.Tag);
                    if (!bitmapDict.ContainsKey(boardid))
                    {
                        bitmapDict.Add(boardid, curBitmap);
                    }
                    else
                    {
                        bitmapDict[boardid] = curBitmap;
                    }
                    // Freed only after the dictionary points at the merged bitmap, so bitmapDict
                    // never holds a disposed bitmap.
                    oldBitmap.Dispose();

                    // Once the newest page has cached ink, NewWhitePage may create another page.
                    if (!canNewWhitePage)
                    {
                        if (bitmapDict.ElementAt(bitmapDict.Count - 1).Key == boardid)
                        {
                            canNewWhitePage = true;
                        }
                    }
                }
            }
            catch
            {
            }
            // Runs after both success and a swallowed exception, so a failed render does not block
            // later calls.
            _cacheRunning = false;
        }

        /// <summary>
        /// Timer callback that caches the live ink of the visible whiteboard every CACHEWBINTERVAL.
        /// It runs on a timer thread and moves the cache onto the dispatcher with a blocking
        /// Invoke.
        /// </summary>
        private void CacheWBTimer_Ticks(object state)
        {
            // Stopping the timer first keeps ticks from overlapping while a cache may wait up to 2
            // s.
            _cacheWBTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (WhiteBoardVisible)
            {
                Globals.ThisAddIn.log("CacheToImage(Ticks) for WhiteBoard", Config.LogLevel.Debug);
                // endDT equals startDT between a press and a release, so ink still being drawn is
                // not flattened mid-stroke. After a release they differ until the next press, so
                // every tick caches whatever strokes are present.
                if (endDT != startDT) {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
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
                            Globals.ThisAddIn.log("CacheToImage(Ticks) Failed. " + ex.ToString(), Config.LogLevel.Error);
                        }
                    }));
                }
                else
                {
                    Globals.ThisAddIn.log("CacheToImage(Ticks) for WhiteBoard Skipped for Mouse writing", Config.LogLevel.Debug);

                }
                // The timer is restarted only while the whiteboard is visible. A tick while it is
                // hidden leaves the timer stopped until other code calls Change again.
                _cacheWBTimer.Change(CACHEWBINTERVAL, CACHEWBINTERVAL);
            }
        }

        /// <summary>
        /// Empties the current page, both the live strokes and the stored bitmap, and sends
        /// "boardclear" with the clear time as lastTime. showToast only controls the on-screen
        /// notice.
        /// </summary>
        public void ClearBoard(bool showToast)
        {
            curPage.Strokes.Clear();
            // A new blank bitmap of page size takes the place of curBitmap, and the indexer below
            // adds or replaces the board's entry.
            curBitmap = new Bitmap((int)CVM.WidthScale, (int)CVM.HeightScale);
            boardImage.Source = ImageUtils.BitmapToImageSource(curBitmap);
            if (showToast)
            {
                ShowToast(RainData.Properties.Resources.clearboard, 3);
            }
            // The id comes from curPage.Tag, and a null Tag gives 0.
            int boardid = Convert.ToInt32(curPage.Tag);
            bitmapDict[boardid] = curBitmap;
            var startTime = new System.DateTime(1970, 1, 1);
            var nowDT = DateTime.Now;
            TimeSpan timeSpan = nowDT - startTime;
            DT = (long)timeSpan.TotalMilliseconds;
            try
            {
                // Clearing the newest page makes it empty again, so NewWhitePage goes back to
                // reusing it instead of making another page. ElementAt throws on an empty
                // dictionary, and the catch covers that case.
                if (canNewWhitePage)
                {
                    if (bitmapDict.ElementAt(bitmapDict.Count - 1).Key == boardid)
                    {
                        canNewWhitePage = false;
                    }
                }
            }
            catch { }

            // lastTime is the same local-clock millisecond value used for startDT.
            var sdata = new
            {
                intent = "boardclear",
                share_id = Globals.ThisAddIn.ActiveLesson.ID,
                board_id = boardid,
                lastTime = DT
            };
            Globals.ThisAddIn.RainMessager.Send(sdata);
        }

        /// <summary>
        /// Sends one stroke for board id with colour c as "#RRGGBB", dropping the alpha. The stroke
        /// goes into the HTTP track-update queue when _postJsonList exists, and is always sent over
        /// RainMessager.
        /// </summary>
        public void SendStroke(string s_type, int id, List<StrokePoint> sp, Color c)
        {
            // For example, R=208, G=2, B=27 gives "#D0021B".
            var colorStr = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            var user = Globals.ThisAddIn.ActiveUser;

            var data = new
            {
                intent = "touchdata",
                share_id = Globals.ThisAddIn.ActiveLesson.ID,
                type = s_type,
                board_id = id,
                collection = sp,
                color = colorStr,
                start = startDT,
                duration = (endDT - startDT)
            };
            // With no queue, the stroke is only sent over the messenger and is not posted to the
            // board track.
            if (_postJsonList !=  null)
            {
                _postJsonList.SendAdd("/api/lesson/file_sharing/update_share_board_track",
                   new
                   {
                       user_id = user.UserID,
                       auth = user.Auth,
                       version = "1.3",
                       language = ResourcesManager.CurrentUsedCultureName,
                       share_id = Globals.ThisAddIn.ActiveLesson.ID,
                       board_id = id,
                       stroke_data = data,
                   }
                    );
            }
            // The same data object is given to both channels, so its timing fields match in each.
            Globals.ThisAddIn.RainMessager.Send(data);
        }

        /// <summary>
        /// Overload for strokes captured elsewhere, for example on another thread. The caller gives
        /// the start time and duration, and the board id and colour are read from the UI through
        /// the dispatcher.
        /// </summary>
        public void SendStroke(string s_type, List<StrokePoint> sp, long dt, long duration)
        {
            int id = 0;
            string c_str = "";
            // Invoke is synchronous, so id and c_str are set before data is built. If the block
            // throws, id stays 0 and c_str keeps its initial value.
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    id = Convert.ToInt32(curPage.Tag);

                    // "write" uses the selected pen colour, "erase" uses eraseColor, and any other
                    // type uses the colour currently in dattribute.
                    if (s_type == "write")
                    {
                        c_str = "#" + penColor.R.ToString("X2") + penColor.G.ToString("X2") + penColor.B.ToString("X2");
                    }
                    else if (s_type == "erase")
                    {
                        c_str = "#" + eraseColor.R.ToString("X2") + eraseColor.G.ToString("X2") + eraseColor.B.ToString("X2");
                    }
                    else
                    {
                        var n = dattribute.Color;
                        c_str = "#" + n.R.ToString("X2") + n.G.ToString("X2") + n.B.ToString("X2");
                    }
                }
                catch { }
            }));

            var user = Globals.ThisAddIn.ActiveUser;

            var data = new
            {
                intent = "touchdata",
                share_id = Globals.ThisAddIn.ActiveLesson.ID,
                type = s_type,
                board_id = id,
                collection = sp,
                color = c_str,
                start = dt,
                duration = duration
            };
            if (_postJsonList != null)
            {
                _postJsonList.SendAdd("/api/lesson/file_sharing/update_share_board_track",
                   new
                   {
                       user_id = user.UserID,
                       auth = user.Auth,
                       version = "1.3",
                       language = ResourcesManager.CurrentUsedCultureName,
                       share_id = Globals.ThisAddIn.ActiveLesson.ID,
                       board_id = id,
                       stroke_data = data,
                   }
                    );
            }
            Globals.ThisAddIn.RainMessager.Send(data);
        }

        /// <summary>
        /// Draws each frame of a TDP as one stroke, scaled from the sender's screen size to fit the
        /// page and centred. Points are computed on the calling thread, and each stroke is added to
        /// curPage on the dispatcher.
        /// </summary>
        public void DrawStrokes(TDP tdp)
        {
            double scaleRatio = 1d;
            double offsetX = 0, offsetY = 0;
            // The axis that fits wins. For example, a 1000x500 device (ratio 2.0) on a 1600x900
            // page (ratio about 1.78) is wider, so scaleRatio is 1600/1000 = 1.6.
            if ((double)tdp.dev_width / tdp.dev_height > CVM.WidthScale / CVM.HeightScale)
            {
                scaleRatio = CVM.WidthScale / tdp.dev_width;
            }
            else
            {
                scaleRatio = CVM.HeightScale / tdp.dev_height;
            }
            // With that example the scaled size is 1600x800, so offsetX is 0 and offsetY is (900 -
            // 800) / 2 = 50, which centres the drawing vertically.
            offsetX = (CVM.WidthScale - tdp.dev_width * scaleRatio) / 2;
            offsetY = (CVM.HeightScale - tdp.dev_height * scaleRatio) / 2;

            // dattri is new for each frame, so frames do not share a width or colour.
            for (int id = 0; id < tdp.frames.Length; id++)
            {
                StylusPointCollection pts = new StylusPointCollection();
                DrawingAttributes dattri = new DrawingAttributes();
                dattri.Width = 1;
                dattri.Height = 1;
                dattri.Color = penColor;

                // The width is taken from the first point of the frame; a frame whose first point
                // has zero width keeps the 1-pixel default.
                if (tdp.frames[id].Length != 0 && tdp.frames[id][0].pt.w > 0)
                {
                    dattri.Width = tdp.frames[id][0].pt.w * scaleRatio;
                    dattri.Height = tdp.frames[id][0].pt.h * scaleRatio;
                }

                // Each point with t set overwrites the colour, so the last point with t equal to 0
                // or 1 decides the colour of the whole stroke. Other t values leave it as it was.
                for (int j = 0; j < tdp.frames[id].Length; j++)
                {
                    pts.Add(new StylusPoint(tdp.frames[id][j].pt.x * scaleRatio + offsetX, tdp.frames[id][j].pt.y * scaleRatio + offsetY));
                    // 0 selects penColor and 1 selects eraseColor, which matches how local strokes
                    // are told apart by colour.
                    if (tdp.frames[id][j].t == 0)
                    {
                        dattri.Color = penColor;
                    }
                    else if (tdp.frames[id][j].t == 1)
                    {
                        dattri.Color = eraseColor;
                    }
                }
                // A frame with no points adds nothing. An error from Stroke or Strokes.Add is
                // caught and dropped inside the dispatcher call.
                if (pts.Count > 0)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            Stroke stroke = new Stroke(pts, dattri);
                            curPage.Strokes.Add(stroke);
                        }
                        catch (Exception e)
                        {
                            var eMsg = e.Message;
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Draws one DrawData stroke with the same fit and centring scale as the TDP overload. Null
        /// points are skipped, and the width comes from the first point.
        /// </summary>
        public void DrawStrokes(DrawData data)
        {
            double scaleRatio = 1d;
            double offsetX = 0, offsetY = 0;
            if ((double)data.dev_width / data.dev_height > CVM.WidthScale / CVM.HeightScale)
            {
                scaleRatio = CVM.WidthScale / data.dev_width;
            }
            else
            {
                scaleRatio = CVM.HeightScale / data.dev_height;
            }
            offsetX = (CVM.WidthScale - data.dev_width * scaleRatio) / 2;
            offsetY = (CVM.HeightScale - data.dev_height * scaleRatio) / 2;


            StylusPointCollection pts = new StylusPointCollection();
            DrawingAttributes dattri = new DrawingAttributes();
            dattri.Width = 1;
            dattri.Height = 1;
            // FitToCurve smooths the line through the sent points.
            dattri.FitToCurve = true;
            dattri.Color = penColor;
            if (data.data_points.Count > 0 && data.data_points[0].pt.w > 0)
            {
                dattri.Width = data.data_points[0].pt.w * scaleRatio;
                dattri.Height = data.data_points[0].pt.h * scaleRatio;
            }

            // As with frames, the last non-null point with t set to 0 or 1 decides the colour of
            // the stroke.
            for (int i = 0; i < data.data_points.Count; i++)
            {
                if (data.data_points[i] != null)
                {
                    pts.Add(new StylusPoint(data.data_points[i].pt.x * scaleRatio + offsetX, data.data_points[i].pt.y * scaleRatio + offsetY));
                    if (data.data_points[i].t == 0)
                    {
                        dattri.Color = penColor;
                    }
                    else if (data.data_points[i].t == 1)
                    {
                        dattri.Color = eraseColor;
                    }
                }
            }
            if (pts.Count > 0)
            {
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        Stroke stroke = new Stroke(pts, dattri);
                        curPage.Strokes.Add(stroke);
                    }
                    catch (Exception e)
                    {
                        var eMsg = e.Message;
                    }
                }));
            }
        }

        /// <summary>
        /// Adds a filled shape of colour c whose corners are the given points, in page coordinates
        /// with no scaling. It changes WPF objects directly with no dispatcher call, so it must run
        /// on the UI thread.
        /// </summary>
        public void DrawPolygon(System.Windows.Point[] points, Color c)
        {
            Polyline polyline = new Polyline();//'polyline'是一个Polyline对象
            polyline.Points = new PointCollection();
            for (int i=0; i< points.Length; i++)
            {
                polyline.Points.Add(points[i]);
            }
            // With Fill set, WPF also paints the area the points enclose, closing the shape back
            // to the first point for the fill.
            polyline.StrokeThickness = 2;
            polyline.Stroke = new SolidColorBrush(c);
            polyline.Fill = new SolidColorBrush(c);
            // The shape is added to the canvas's Children, not to Strokes, so Strokes.Clear in
            // CacheToImage and ClearBoard does not remove it.
            curPage.Children.Add(polyline);
        }

    
    
    /// <summary>
    /// Like DrawStrokes(DrawData), but the width comes from the last point. An eraser stroke is
    /// also dropped when no page has been stored yet and the canvas has no strokes, the same rule
    /// MouseLeftButtonUp applies to local strokes. Errors from scaling or building the stroke are
    /// caught and ignored.
    /// </summary>
    public void DrawStrokes(DrawData data, bool two)
        {
            try
            {
                double scaleRatio = 1d;
                double offsetX = 0, offsetY = 0;
                if ((double)data.dev_width / data.dev_height > CVM.WidthScale / CVM.HeightScale)
                {
                    scaleRatio = CVM.WidthScale / data.dev_width;
                }
                else
                {
                    scaleRatio = CVM.HeightScale / data.dev_height;
                }
                offsetX = (CVM.WidthScale - data.dev_width * scaleRatio) / 2;
                offsetY = (CVM.HeightScale - data.dev_height * scaleRatio) / 2;

                StylusPointCollection pts = new StylusPointCollection();
                DrawingAttributes dattri = new DrawingAttributes();
                dattri.Width = 1;
                dattri.Height = 1;
                dattri.FitToCurve = true;
                dattri.Color = penColor;
                // The last point, not the first, decides the width here. A width of 0 or less
                // keeps the 1-unit default.
                if (data.data_points.Count > 0 && data.data_points[data.data_points.Count - 1].pt.w > 0)
                {
                    dattri.Width = data.data_points[data.data_points.Count - 1].pt.w * scaleRatio;
                    dattri.Height = data.data_points[data.data_points.Count - 1].pt.h * scaleRatio;
                }

                for (int i = 0; i < data.data_points.Count; i++)
                {
                    if (data.data_points[i] != null)
                    {
                        pts.Add(new StylusPoint(data.data_points[i].pt.x * scaleRatio + offsetX, data.data_points[i].pt.y * scaleRatio + offsetY));
                        if (data.data_points[i].t == 0)
                        {
                            dattri.Color = penColor;
                        }
                        else if (data.data_points[i].t == 1)
                        {
                            dattri.Color = eraseColor;
                        }
                    }
                }
                if (pts.Count > 0)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Checked on the dispatcher so it sees the current page state.
                            // Returning here only leaves the lambda, so nothing is drawn.
                            if (bitmapDict.Count == 0 && curPage.Strokes.Count == 0 && dattri.Color == this.eraseColor)
                            {
                                return;
                            }
                            Stroke stroke = new Stroke(pts, dattri);
                            curPage.Strokes.Add(stroke);
                        }
                        catch (Exception e)
                        {
                            var eMsg = e.Message;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                var e = ex.Message;
            }
        }

        /// <summary>
        /// Draws a StrokeS using dev_width and dev_height given by the caller for the fit and
        /// centring scale. Points are read from collection by x and y, and the width comes from the
        /// last point.
        /// </summary>
        public void DrawStrokes(StrokeS data, double dev_width, double dev_height)
        {
            try
            {
                double scaleRatio = 1d;
                double offsetX = 0, offsetY = 0;
                if ((double)dev_width / dev_height > CVM.WidthScale / CVM.HeightScale)
                {
                    scaleRatio = CVM.WidthScale / dev_width;
                }
                else
                {
                    scaleRatio = CVM.HeightScale / dev_height;
                }
                offsetX = (CVM.WidthScale - dev_width * scaleRatio) / 2;
                offsetY = (CVM.HeightScale - dev_height * scaleRatio) / 2;

                StylusPointCollection pts = new StylusPointCollection();
                DrawingAttributes dattri = new DrawingAttributes();
                dattri.Width = 1;
                dattri.Height = 1;
                dattri.FitToCurve = true;
                dattri.Color = penColor;
                // An empty collection keeps the 1-unit width and adds no stroke.
                if (data.collection.Count > 0 && data.collection[data.collection.Count - 1].w > 0)
                {
                    dattri.Width = data.collection[data.collection.Count - 1].w * scaleRatio;
                    dattri.Height = data.collection[data.collection.Count - 1].h * scaleRatio;
                }

                for (int i = 0; i < data.collection.Count; i++)
                {
                    if (data.collection[i] != null)
                    {
                        pts.Add(new StylusPoint(data.collection[i].x * scaleRatio + offsetX, data.collection[i].y * scaleRatio + offsetY));
                        // The colour comes from data.action and is the same for every point.
                        // "write" selects penColor, "erase" selects eraseColor, and any other
                        // action keeps penColor.
                        if (data.action == "write")
                        {
                            dattri.Color = penColor;
                        }
                        else if (data.action == "erase")
                        {
                            dattri.Color = eraseColor;
                        }
                    }
                }
                if (pts.Count > 0)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            Stroke stroke = new Stroke(pts, dattri);
                            curPage.Strokes.Add(stroke);
                        }
                        catch (Exception e)
                        {
                            var eMsg = e.Message;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                var e = ex.Message;
            }
        }
        /// <summary>
        /// Click handler for the pen button, which passes true to DoPenClick.
        /// </summary>
        private void Pen_Click(object sender, RoutedEventArgs e)
        {
            DoPenClick(true);
        }
    }
}
