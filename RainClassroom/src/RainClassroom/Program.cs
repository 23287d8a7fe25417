using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;
using RainUtils;
using RainData;
using Microsoft.Win32;

namespace RainClassroom
{
    public partial class App : Application, IDisposable
    {
        /// <summary>
        /// Debug log window, created by initDebug only when Config.IS_DEBUG is set, fed by
        /// LogsTimer_Ticks from the logs buffer and disposed in OnExit. While it is null or
        /// disposed in debug mode, log writes to the file instead.
        /// </summary>
        private global::Rain.Debug.LogForm logForm = null;

        /// <summary>
        /// Set in OnStartup before the CultureChanged handler is attached, so that handler can pass
        /// the new culture name to it.
        /// </summary>
        public Rain.LanguageHelper LanguageHelperObj { get; private set; }
        
        /// <summary>
        /// Backing field for ActiveLesson. The setter's dispatched code reads this field rather
        /// than value, so it must be assigned before the new window is built.
        /// </summary>
        private RainClassroom.Lesson.RainLesson _lesson = null;
        /// <summary>
        /// Replacing the lesson always rebuilds the window: any existing n is closed first, then a
        /// lesson with ID above zero gets a fresh NTWin showing its QR code, while null or an ID of
        /// zero or less only resets Participations.LessonID to 0. Each step goes through
        /// Dispatcher.Invoke, which blocks, so when the setter returns the old window is gone and
        /// the new one exists. Assigning the same lesson again still closes and recreates n.
        /// </summary>
        internal RainClassroom.Lesson.RainLesson ActiveLesson
        {
            get { return _lesson; }
            set
            {
                if (n != null)
                {
                    // n is checked again on the dispatcher thread because it can change between
                    // the outer check and the moment this delegate runs.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (n != null)
                        {
                            try
                            {
                                n.Close();
                            }
                            catch (Exception e)
                            {
                                Globals.ThisAddIn.log("Close NTWin failed. " + e.ToString(), Rain.Conf.Config.LogLevel.CRITICAL);
                            }
                            // Cleared even when Close threw, so a window that failed to close is
                            // never reused.
                            n = null;
                        }
                    }));
                }
                // Assigned after the old window is closed and before the new one is built, because
                // the creation delegate below reads _lesson.
                _lesson = value;
                if (value != null && value.ID > 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // If the constructor throws, n stays null and LessonID is not set. If
                            // ChangeQRCode throws, n keeps the new window but
                            // Participations.LessonID keeps its old value. A null Participations,
                            // before OnStartup has created it, also ends up in the catch and is
                            // logged.
                            n = new global::Rain.NTWin();
                            n.p.ChangeQRCode(_lesson.QRCodeURL, _lesson.InviteCode, _lesson.QRCodeText);
                            Participations.LessonID = _lesson.ID;
                        }
                        catch (Exception e)
                        {
                            Globals.ThisAddIn.log("New create NTWin failed. " + e.ToString(), Rain.Conf.Config.LogLevel.CRITICAL);
                        }
                        try
                        {
                            // ResetWndPos goes through ShowNTWin, which positions and shows n only
                            // while it is hidden and the w* size is known; otherwise the active
                            // addin is asked with resetwndpos.
                            if (n != null && !NIsShown)
                            {
                                ResetWndPos();
                            }
                        }
                        catch
                        {

                        }
                    }));
                }
                else
                {
                    // Reached for null and for lessons whose ID is zero or less; the sign-in list
                    // is detached from any lesson. The null check covers a call made before
                    // OnStartup has created Participations.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (Participations != null)
                            {
                                Participations.LessonID = 0;
                            }
                        }
                        catch (Exception e)
                        {
                            Globals.ThisAddIn.log("CLear SignIn list failed. " + e.ToString(), Rain.Conf.Config.LogLevel.CRITICAL);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// True only when a user object exists and reports itself logged in; a freshly constructed
        /// RainUser counts as logged out unless its IsLogined says otherwise.
        /// </summary>
        internal bool IsLogin
        {
            get
            {
                return (ActiveUser != null && ActiveUser.IsLogined);
            }
        }

        /// <summary>
        /// Endpoint of the addin that SendToActiveClient and CalSizePosition talk to. While it is
        /// null or empty, SendToActiveClient drops its messages. ResetSlideInfos uses it as a
        /// Dictionary key, where a null value makes the Dictionary throw, so it must be set before
        /// slide info arrives.
        /// </summary>
        internal string ActiveAddin = null;
        /// <summary>
        /// Latest avatar download thread. TryGetAvatar aborts a still running one before starting
        /// another, OnExit aborts it, and the download's finally compares the current thread with
        /// this field.
        /// </summary>
        private System.Threading.Thread _downloadAvatarThread = null;
        /// <summary>
        /// The a* values describe the slide show view area from the addin's reply in
        /// CalSizePosition. ResetAllWndPos copies them into the PPT fields of both CVM objects and
        /// into msgWin's bounds, and BeginSlideShow passes aWidth and aHeight to n.sv.Init.
        /// </summary>
        public double aWidth = 0, aHeight = 0;
        /// <summary>
        /// The w* values are the bounds that ResetAllWndPos applies to n. ShowNTWin does nothing
        /// while wWidth or wHeight is zero or less.
        /// </summary>
        public double wWidth = 0, wHeight = 0;
        internal double aLeft = 0, aTop = 0, aRight = 0, aBottom = 0;
        internal double wLeft = 0, wTop = 0, wRight = 0, wBottom = 0;
        /// <summary>
        /// Set by BeginSlideShow from its sv argument; true selects the SHARED page instead of
        /// StartRainLesson.
        /// </summary>
        public bool SharedVersion = false;
        /// <summary>
        /// Turned on by ShowRainPad and off by DoEndSlideShow. DoTouchItem, ClearLessonData and
        /// ResetSlideInfos act differently while it is set.
        /// </summary>
        public bool IsSlideShow = false;
        /// <summary>
        /// Replaced by ResetSlideInfos and cleared by DoEndSlideShow and ClearLessonData.
        /// ShowMessage, HideMessage and MessageWinActive act only while it is set, and
        /// RefreshProblemPad reads its Slides, so it must be set before that call.
        /// </summary>
        internal RainClassroom.Lesson.Presentation ActivePres = null;
        /// <summary>
        /// One-based slide position; -1 means no slide. Every reader checks it is above 0 and at
        /// most Slides.Count, then indexes Slides[CurrentSlideIndex - 1], so index 3 reads
        /// Slides[2].
        /// </summary>
        internal int CurrentSlideIndex = -1;
        /// <summary>
        /// A new random Guid for every App instance.
        /// </summary>
        public Guid TsProperty = Guid.NewGuid();
        /// <summary>
        /// Outer key is the addin endpoint from ActiveAddin, inner key is a presentation's full
        /// name. ResetSlideInfos fills it and ClearSlideShowTableData empties it entirely.
        /// </summary>
        internal Dictionary<string, Dictionary<string, RainClassroom.Lesson.Presentation>> SlideShowTables = new Dictionary<string, Dictionary<string, RainClassroom.Lesson.Presentation>>();
        internal RainUser ActiveUser = new RainUser();
        /// <summary>
        /// Server connection created in OnStartup and closed and set to null in OnExit;
        /// QRCodeZoomed, SpeedTest and TurnOnDanmu send through it without a null check.
        /// </summary>
        internal RainMessager RainMessager;
        /// <summary>
        /// Created in OnStartup; if Initialize fails the process shuts down, so the Broadcast and
        /// SendTo helpers run only after a successful start.
        /// </summary>
        internal AppServer AddinsServer = null;
        internal bool Closing = false;
        internal bool ShowingLogin = false;

        /// <summary>
        /// Created and closed only in the ActiveLesson setter. Many members read it from other
        /// threads and reach its members through its own Dispatcher.
        /// </summary>
        private global::Rain.NTWin n;
        /// <summary>
        /// Created hidden in OnStartup. ResetAllWndPos lays it over the slide area, and
        /// DoEndSlideShow hides it.
        /// </summary>
        private global::Rain.MessageWin msgWin = null;
        /// <summary>
        /// Shown through ShowMsgForm and hidden by HideMsgForm or by clicking it, which also
        /// triggers a reconnect.
        /// </summary>
        public Rain.MsgNetWin msgForm = null;
        /// <summary>
        /// Stored as fields and assigned to the static ClickAction members in OnStartup, so clicks
        /// inside those message controls come back to MsgWinClick and MsgNetWinClick.
        /// </summary>
        public Action<object> MsgWinClickAction;
        public Action<object> MsgNetWinClickAction;
        internal RainClassroom.Video.WMPForm WMPPlayer = null;
        /// <summary>
        /// Created at the end of OnStartup; the ActiveLesson setter writes its LessonID, and
        /// ShowRollCallReady reads its Count.
        /// </summary>
        public global::Rain.SignInList Participations;

        #region StartUp and end
        /// <summary>
        /// When raised, creates the main window minimized and registers it as
        /// Application.MainWindow before showing it, then checks for the custom file. It runs from
        /// base.OnStartup, so it comes after the single-instance check.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow wnd = new MainWindow();
            wnd.WindowState = WindowState.Minimized;
            this.MainWindow = wnd;
            wnd.Show();
            LoadCustomFile();
        }

        /// <summary>
        /// Looks for a file named custom in the install directory reported by RegistryHelpers;
        /// nothing happens when that path is empty or the file is absent.
        /// </summary>
        public void LoadCustomFile()
        {
            string dir = Rain.RegistryHelpers.GetInstallPath();
            if (!string.IsNullOrEmpty(dir))
            {
                string file = System.IO.Path.Combine(dir, "custom");
                if (System.IO.File.Exists(file))
                {
                    var stream = Rain.StreamFileUtils.GetStream(file);
                }
            }
        }

        /// <summary>
        /// Named mutex taken in OnStartup and released in Dispose(bool) on the dispatcher thread.
        /// </summary>
        System.Threading.Mutex mutex = null;
        /// <summary>
        /// CountDown shuts down _clientSocket and stops _clientCountDownTimer.
        /// </summary>
        System.Net.Sockets.Socket _clientSocket = null;
        System.Threading.Timer _clientCountDownTimer = null;

        /// <summary>
        /// Startup runs in a fixed order: log the environment, enforce a single instance, let
        /// base.OnStartup raise Startup, open the debug window, start the addin server (quitting if
        /// it fails), connect to the server, apply the language, then create the message windows
        /// and the sign-in list. Each early Shutdown is followed by return, because Shutdown does
        /// not stop this method by itself.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            Globals.ThisAddIn.log("ProductID       = 0", Rain.Conf.Config.LogLevel.WARNING);
            Globals.ThisAddIn.log("ProductVersion  = 3.0.3.625", Rain.Conf.Config.LogLevel.WARNING);
            Globals.ThisAddIn.log("ServerProtocol  = " + Rain.Conf.Config.SERVER_INDEX.ToString(), Rain.Conf.Config.LogLevel.WARNING);
            Globals.ThisAddIn.log("ProtocolVersion = 1.3", Rain.Conf.Config.LogLevel.WARNING);
            Globals.ThisAddIn.log("OSVersion       = " + Environment.OSVersion.VersionString, Rain.Conf.Config.LogLevel.WARNING);
            Globals.ThisAddIn.log("OSx64           = " + Environment.Is64BitOperatingSystem.ToString(), Rain.Conf.Config.LogLevel.WARNING);
            Globals.ThisAddIn.log("Do StartUp", Rain.Conf.Config.LogLevel.ERROR);
            bool createdNew = false;
            string mutexName = "RainClassroom.EXE";
            // With initiallyOwned true the mutex is owned by this thread only if this call created
            // it; createdNew false means another process holds the name.
            mutex = new System.Threading.Mutex(true, mutexName, out createdNew);
            if (!createdNew)
            {
                Globals.ThisAddIn.log("Duplicated", Rain.Conf.Config.LogLevel.ERROR);
                // IsRunning returns true, so a second start logs Duplicated and shuts itself down;
                // the KillProc branch runs only when IsRunning reports false.
                if (IsRunning())
                {
                    Globals.ThisAddIn.log("Shutdown current process.", Rain.Conf.Config.LogLevel.ERROR);
                    Application.Current.Shutdown(0);
                    return;
                }
                else
                {
                    Globals.ThisAddIn.log("Kill others and go on.", Rain.Conf.Config.LogLevel.ERROR);
                    // Passes the current process id along with the process name to KillProc, then
                    // startup continues in this process.
                    RainUtils.ProcUtils.KillProc("RainClassroom", System.Diagnostics.Process.GetCurrentProcess().Id);
                }
            }
            Globals.ThisAddIn.log("Application StartUp", Rain.Conf.Config.LogLevel.ERROR);


            // base.OnStartup raises the Startup event, so the main window is created only after
            // the mutex check has let this process continue.
            base.OnStartup(e);

            if (Rain.Conf.Config.IS_DEBUG)
            {
                Globals.ThisAddIn.log("Init Debug form", Rain.Conf.Config.LogLevel.INFO);
                initDebug();
            }

            bool serverStarted = false;
            Globals.ThisAddIn.log("Start service for addin", Rain.Conf.Config.LogLevel.INFO);

            try
            {
                // A throwing constructor or Initialize is logged and leaves serverStarted false,
                // which shuts the process down below.
                AddinsServer = new AppServer();
                serverStarted = AddinsServer.Initialize();
            }
            catch (Exception e1)
            {
                Globals.ThisAddIn.log("Start service for addin failed. " + e1.ToString(), Rain.Conf.Config.LogLevel.CRITICAL);
            }

            if (!serverStarted)
            {
                Globals.ThisAddIn.log("Shutdown current process.", Rain.Conf.Config.LogLevel.ERROR);
                Application.Current.Shutdown(0);
                return;
            }

            Globals.ThisAddIn.log("Init connection to server", Rain.Conf.Config.LogLevel.INFO);
            // Created only after the addin server is running; OnExit closes it after the server.
            RainMessager = new RainMessager(false);

            Globals.ThisAddIn.log("Init language helper", Rain.Conf.Config.LogLevel.INFO);
            LanguageHelperObj = new Rain.LanguageHelper();
            // The handler is attached before ApplyCulture(-1), so if applying the culture raises
            // CultureChanged, the language helper, n and the addins are updated right away. The
            // handler broadcasts through AddinsServer, which is already running at this point.
            Rain.ResourcesManager.CultureChanged += new EventHandler(ResourcesManager_CultureChanged);
            Rain.ResourcesManager.ApplyCulture(-1);

            Globals.ThisAddIn.log("Init Data Server", Rain.Conf.Config.LogLevel.INFO);
            Utils.initQiniu();

            Globals.ThisAddIn.log("Init message windows", Rain.Conf.Config.LogLevel.INFO);
            // The form is shown once at zero opacity, so it appears nowhere on screen, its Top is
            // set to 0, then it is hidden with Opacity back at 1 so later ShowMsgForm calls
            // display it normally.
            msgForm = new Rain.MsgNetWin();
            msgForm.Opacity = 0;
            msgForm.Show();
            msgForm.Top = 0;
            msgForm.Hide();
            msgForm.Opacity = 1;
            msgWin = new Rain.MessageWin();
            MsgWinClickAction = new Action<object>(MsgWinClick);
            MsgNetWinClickAction = new Action<object>(MsgNetWinClick);
            // Static hooks: clicks in any MessageContent hide msgWin, and clicks in any MessageNet
            // hide msgForm and reconnect RainMessager.
            Rain.MessageContent.ClickAction = this.MsgWinClickAction;
            Rain.MessageNet.ClickAction = this.MsgNetWinClickAction;

            Globals.ThisAddIn.log("New participation list", Rain.Conf.Config.LogLevel.INFO);
            // Created last; the ActiveLesson setter tolerates it being null before this point.
            Participations = new Rain.SignInList();

            Globals.ThisAddIn.log("Done StartUp", Rain.Conf.Config.LogLevel.ERROR);
        }

        /// <summary>
        /// Always returns true, which makes OnStartup shut down a duplicate instance instead of
        /// killing the others.
        /// </summary>
        private bool IsRunning()
        {
            return true;
        }

        /// <summary>
        /// Timer callback: disarms its own timer first so it fires once per arming, then shuts down
        /// and closes _clientSocket if it is connected. If Shutdown or Close throws, the error is
        /// ignored and _clientSocket keeps its value.
        /// </summary>
        private void CountDown(object sender)
        {
            _clientCountDownTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            if (_clientSocket != null && _clientSocket.Connected)
            {
                try
                {
                    _clientSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    _clientSocket.Close();
                    _clientSocket = null;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Runs whenever ResourcesManager changes culture: the language helper and n take the new
        /// culture name, then every addin receives {"cmd":"updatelang","lang":&lt;culture name&gt;}
        /// as JSON through Broadcast.
        /// </summary>
        private void ResourcesManager_CultureChanged(object sender, EventArgs e)
        {
            Globals.ThisAddIn.LanguageHelperObj.SetLanguage(Rain.ResourcesManager.CurrentUsedCultureName);
            if (n != null)
            {
                n.SetLange();
            }
            Broadcast(new { cmd = "updatelang", lang = Rain.ResourcesManager.CurrentUsedCultureName });
        }

        /// <summary>
        /// Teardown order is the addin server, the server connection, the sign-in threads, the
        /// avatar thread, the video player, the debug window, then Dispose for the mutex and
        /// finally base.OnExit. Each step has its own try so one failure does not skip the later
        /// ones.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Globals.ThisAddIn.log("Do Exit", Rain.Conf.Config.LogLevel.ERROR);

            if (AddinsServer != null)
            {
                Globals.ThisAddIn.log("Close server for addin", Rain.Conf.Config.LogLevel.INFO);
                try
                {
                    // AddinsServer is set to null only when CloseServer returns normally; a
                    // throwing close leaves the reference in place.
                    AddinsServer.CloseServer();
                    AddinsServer = null;
                }
                catch
                {
                }
            }

            if (RainMessager != null)
            {
                Globals.ThisAddIn.log("Close connection to server", Rain.Conf.Config.LogLevel.INFO);
                try
                {
                    RainMessager.CloseConnection();
                    RainMessager = null;
                }
                catch
                {
                }
            }

            if (Participations != null)
            {
                Globals.ThisAddIn.log("Stop refreshing participation list", Rain.Conf.Config.LogLevel.INFO);
                try
                {
                    Participations.AbortThreads();
                }
                catch
                {

                }
            }

            // Only a thread that is still alive is aborted; a finished download needs nothing.
            if (_downloadAvatarThread != null && _downloadAvatarThread.IsAlive)
            {
                Globals.ThisAddIn.log("Stop downloading avaters", Rain.Conf.Config.LogLevel.INFO);
                try
                {
                    _downloadAvatarThread.Abort();
                }
                catch
                {
                }
            }

            if (WMPPlayer != null)
            {
                Globals.ThisAddIn.log("Stop WMP player", Rain.Conf.Config.LogLevel.INFO);
                try
                {
                    // The player is disposed only if it is not already disposed, and the field is
                    // cleared even if Dispose throws.
                    if (!WMPPlayer.IsDisposed)
                    {
                        WMPPlayer.Dispose();
                    }
                }
                catch
                {
                }
                WMPPlayer = null;
            }

            if (Rain.Conf.Config.IS_DEBUG)
            {
                Globals.ThisAddIn.log("Release Debug window", Rain.Conf.Config.LogLevel.INFO);
                try
                {
                    if (_logsTimer != null)
                    {
                        // The log timer is disarmed before the form is disposed, so
                        // LogsTimer_Ticks is not started again to write into a closed window.
                        _logsTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    }
                    if (logForm != null && !logForm.IsDisposed)
                    {
                        logForm.Dispose();
                    }
                }
                catch
                {
                }
            }

            Globals.ThisAddIn.log("Release resources", Rain.Conf.Config.LogLevel.ERROR);
            // Dispose releases the single-instance mutex before base.OnExit runs.
            Dispose();

            Globals.ThisAddIn.log("Application Exit", Rain.Conf.Config.LogLevel.ERROR);
            base.OnExit(e);
            Globals.ThisAddIn.log("Done Exit", Rain.Conf.Config.LogLevel.ERROR);
        }

        /// <summary>
        /// Only the disposing path does work. The mutex is released through Dispatcher.Invoke
        /// because a Mutex must be released by the thread that owns it, and OnStartup took it on
        /// the dispatcher thread.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mutex != null)
                {
                    Globals.ThisAddIn.log("Release Application mutex", Rain.Conf.Config.LogLevel.INFO);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // In a duplicate instance this process never owned the mutex, so
                            // ReleaseMutex throws, the catch swallows it, and Close and the null
                            // assignment are skipped.
                            mutex.ReleaseMutex();
                            mutex.Close();
                            mutex = null;
                        }
                        catch
                        { }
                    }));
                }
            }
        }

        /// <summary>
        /// Called from OnExit; runs Dispose(true) and removes this object from finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Serializes the object to JSON with Newtonsoft before sending it to all addins, so new {
        /// cmd = "endshow" } goes out as {"cmd":"endshow"}.
        /// </summary>
        internal void Broadcast(object obj)
        {
            Globals.ThisAddIn.AddinsServer.Broadcast(Newtonsoft.Json.JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Sends an already built string unchanged to all addins.
        /// </summary>
        internal void Broadcast(string cmd)
        {
            Globals.ThisAddIn.AddinsServer.Broadcast(cmd);
        }

        /// <summary>
        /// Passes the object itself to AddinsServer.Send for the endpoint; unlike
        /// Broadcast(object), no serialization happens here.
        /// </summary>
        internal void SendTo(string endPoint, object obj)
        {
            Globals.ThisAddIn.AddinsServer.Send(endPoint, obj);
        }

        internal void SendTo(string endPoint, string cmd)
        {
            Globals.ThisAddIn.AddinsServer.Send(endPoint, cmd);
        }

        /// <summary>
        /// Messages are dropped without error while ActiveAddin is null or empty; otherwise they go
        /// only to that endpoint.
        /// </summary>
        internal void SendToActiveClient(object obj)
        {
            if (!string.IsNullOrEmpty(ActiveAddin))
            {
                Globals.ThisAddIn.AddinsServer.Send(ActiveAddin, obj);
            }
        }

        internal void SendToActiveClient(string cmd)
        {
            if (!string.IsNullOrEmpty(ActiveAddin))
            {
                Globals.ThisAddIn.AddinsServer.Send(ActiveAddin, cmd);
            }
        }

        /// <summary>
        /// Forwards the device state to n when it exists, on the calling thread, and ignores any
        /// exception.
        /// </summary>
        internal void DoRainUSBDeviceChanged(bool hasDevice)
        { 
            try
            {
                if (n != null)
                {
                    n.DoRainUSBDeviceChanged(hasDevice);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports a QR code zoom to the server together with the lesson ID, so ActiveLesson must
        /// be set.
        /// </summary>
        public void QRCodeZoomed(int qrcode)
        {
            RainMessager.Send(new { cmd = "qrcodezoomed", lsid = ActiveLesson.ID, qrcode = qrcode });
        }

        /// <summary>
        /// reply carries the request's msgid so the answer can be matched to the speed test that
        /// asked for it; ActiveLesson must be set.
        /// </summary>
        public void SpeedTest(string msgid, string rec)
        {
            RainMessager.Send(new { cmd = "speedtest", from = "addin", reply = msgid, lsid = ActiveLesson.ID, rec = rec });
        }

        /// <summary>
        /// Ends the lesson only when both a lesson and a user with an ID above zero exist.
        /// EndLesson runs on its own thread, so logout and table clearing happen at once without
        /// waiting for the server; the user ID and auth are passed as arguments before Logout runs.
        /// </summary>
        public void LogoutOps()
        {
            if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveUser != null && Globals.ThisAddIn.ActiveUser.UserID > 0)
            {
                Globals.ThisAddIn.EndLesson(true, Globals.ThisAddIn.ActiveUser.UserID, Globals.ThisAddIn.ActiveUser.Auth, Globals.ThisAddIn.ActiveLesson.ID);
            }

            Globals.ThisAddIn.ActiveUser.Logout();
            Globals.ThisAddIn.ClearTableData();
        }

        [Newtonsoft.Json.JsonIgnore]
        internal bool DownloadingUserAvatar = false;

        /// <summary>
        /// Starts an avatar download only for a logged in user with an avatar URL and no image yet,
        /// so repeated calls after the image arrives do nothing.
        /// </summary>
        public void updateLoginBtn(RainUser user)
        {
            if (user.IsLogined && !string.IsNullOrEmpty(user.Avatar) && user.avatarImage == null)
            {
                Globals.ThisAddIn.TryGetAvatar(user);
            }
        }

        /// <summary>
        /// Updates ActiveUser from the login JSON, then fetches the avatar if needed; any exception
        /// is swallowed and leaves the user as update left it.
        /// </summary>
        public void LoginSuccess(string json, string loginID)
        {
            try
            {
                Globals.ThisAddIn.ActiveUser.update(json);
                Globals.ThisAddIn.updateLoginBtn(Globals.ThisAddIn.ActiveUser);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Downloads the avatar on a background thread, turns it into a Bitmap on the dispatcher
        /// thread and announces its file path through TryResetAvatar. Only one download thread is
        /// kept: a running one is aborted before a new one starts, and nothing happens when the
        /// user has no avatar URL.
        /// </summary>
        internal void TryGetAvatar(RainUser user)
        {
            if (!string.IsNullOrEmpty(user.Avatar))
            {
                if (_downloadAvatarThread != null && _downloadAvatarThread.IsAlive)
                {
                    _downloadAvatarThread.Abort();
                    // The aborted thread may not have reached its finally yet; its flag must not
                    // stop the new download.
                    DownloadingUserAvatar = false;
                }
                // The new thread checks and sets DownloadingUserAvatar itself, so if the flag is
                // already set when it starts, it returns without downloading.
                _downloadAvatarThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        if (DownloadingUserAvatar) return;
                        DownloadingUserAvatar = true;
                        try
                        {
                            // A failed download throws into the empty catch, so no image is set
                            // and only the finally runs.
                            byte[] data = Utils.DownloadData(user.Avatar);
                            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
                            {
                                // Image.FromStream needs its stream for the whole life of the
                                // image, so a copy that needs none is kept. Invoke is synchronous,
                                // so the copy is made while the MemoryStream is still open.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        // The result is dropped if a different user became active
                                        // during the download, so an old avatar is never shown for
                                        // a new login.
                                        if (user.UserID == ActiveUser.UserID)
                                        {
                                            using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                                            {
                                                ActiveUser.avatarImage = new System.Drawing.Bitmap(image);
                                            }
                                            TryResetAvatar();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }));
                            }
                            // Returning from the try still runs the finally below.
                            return;
                        }
                        catch { }
                        finally
                        {
                            // Only the thread currently stored in _downloadAvatarThread clears the
                            // flag, so an older aborted thread reaching its finally late cannot
                            // clear the flag of the download that replaced it.
                            if (System.Threading.Thread.CurrentThread == _downloadAvatarThread)
                            {
                                DownloadingUserAvatar = false;
                            }
                        }
                    }));
                _downloadAvatarThread.Start();
            }
        }

        /// <summary>
        /// Returns a file path for the active user's avatar image, or an empty string when there is
        /// no image; it never returns null.
        /// </summary>
        internal string GetAvaterPath()
        {
            string ret = null;
            if (ActiveUser.avatarImage != null)
            {
                ret = ActiveUser.avatarLocalPath;
                // The cached path is reused while its file still exists; otherwise the image is
                // saved under a new temp name ending in .png and that path is cached only if the
                // file was actually written.
                if (string.IsNullOrEmpty(ret) || !System.IO.File.Exists(ret))
                {
                    ret = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                    ActiveUser.avatarImage.Save(ret);
                    if (System.IO.File.Exists(ret))
                    {
                        ActiveUser.avatarLocalPath = ret;
                    }
                }
            }
            return ret == null ? string.Empty : ret;
        }

        /// <summary>
        /// With no clientEndPoint the path is broadcast to all addins; with one, the message goes
        /// to the active addin, with reply set when addinMsgID is above 0. GetAvaterPath returns an
        /// empty string when there is no image, and File.Exists of that is false.
        /// </summary>
        internal void TryResetAvatar(string clientEndPoint = null, int addinMsgID = -1)
        {
            string fn = GetAvaterPath();
            if (System.IO.File.Exists(fn))
            {
                if (string.IsNullOrEmpty(clientEndPoint))
                {
                    Globals.ThisAddIn.Broadcast(new { cmd = "updateavatar", path = fn, userid = ActiveUser.UserID });
                }
                else
                {
                    if (addinMsgID > 0)
                    {
                        Globals.ThisAddIn.SendToActiveClient(new { cmd = "updateavatar", path = fn, userid = ActiveUser.UserID, reply = addinMsgID });
                    }
                    else
                    {
                        Globals.ThisAddIn.SendToActiveClient(new { cmd = "updateavatar", path = fn, userid = ActiveUser.UserID });
                    }
                }
            }
            else
            {
                // Without an avatar file only a request with addinMsgID above 0 gets an answer,
                // with an empty path; an unsolicited update sends nothing.
                if (addinMsgID > 0)
                {
                    Globals.ThisAddIn.SendToActiveClient(new { cmd = "updateavatar", path = "", userid = ActiveUser.UserID, reply = addinMsgID });
                }
            }
        }

        /// <summary>
        /// Posts the save request for the lesson's share board; any failure is swallowed, so ending
        /// a lesson never stops here.
        /// </summary>
        public void SaveShareBoard(int userid, string auth, int lessonid)
        {
            try
            {
                Utils.PostJSON("/api/lesson/file_sharing/save_all_share_board_track", new { user_id = userid, auth = auth, build = "1.3", locale = Rain.ResourcesManager.CurrentUsedCultureName, lesson_id = lessonid }, 100000, 0, 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Blocking network call, run by EndLesson on a worker thread. In quiet mode local lesson
        /// data is cleared first and the server result is ignored. Otherwise data is cleared only
        /// when the request succeeds and the parsed reply reports OK, and any failure shows an
        /// error box on the dispatcher thread.
        /// </summary>
        public void EndLessonNow(bool quiet, int userid, string auth, int lessonid)
        {
            // ClearLessonData closes windows and resets the lesson, so it is marshalled to the
            // dispatcher thread.
            if (quiet)
            {
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    ClearLessonData();
                }));
            }
            // The share board is saved before end_lesson is posted, in both modes.
            SaveShareBoard(userid, auth, lessonid);
            var ret = Utils.PostJSON("/api/end_lesson", new { user_id = userid, auth = auth, build = "1.3", locale = Rain.ResourcesManager.CurrentUsedCultureName, lesson_id = lessonid }, 100000, 0, 0);
            if (quiet)
            {
                return;
            }
            // ret.OK reflects the transport; the reply body is then parsed into RainRet, and its
            // own OK decides between clearing and showing retObj.Msg.
            if (ret.OK)
            {
                try
                {
                    Rain.Data.RainRet retObj = new Rain.Data.RainRet();
                    Newtonsoft.Json.JsonConvert.PopulateObject(ret.Response, retObj);
                    if (retObj.OK)
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            ClearLessonData();
                        }));
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(retObj.Msg, RainData.Properties.Resources.String_GENERAL_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        }));
                    }
                }
                catch
                {
                    // A reply that cannot be parsed into RainRet shows the generic JSON conversion
                    // error.
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL, RainData.Properties.Resources.String_GENERAL_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }));
                }
            }
            else
            {
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                }));
            }
        }

        /// <summary>
        /// Runs EndLessonNow on a new thread and returns at once; exceptions on that thread are
        /// swallowed.
        /// </summary>
        public void EndLesson(bool quiet, int userid, string auth, int lessonid)
        {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        EndLessonNow(quiet, userid, auth, lessonid);
                    }
                    catch
                    {
                    }
                }));
            thread.Start();
        }

        /// <summary>
        /// Clears the slide show tables and the messager's data, used on logout.
        /// </summary>
        public void ClearTableData()
        {
            ClearSlideShowTableData();
            RainMessager.ClearData();
        }

        public void ClearSlideShowTableData()
        {
            SlideShowTables.Clear();
        }
        #endregion ================ StartUp and end ===================

        #region Lesson

        /// <summary>
        /// Ends a running slide show before dropping the lesson, because DoEndSlideShow works on n
        /// and setting ActiveLesson to null closes n. Without a slide show the presentation is
        /// simply forgotten.
        /// </summary>
        internal void ClearLessonData()
        {
            if (ActivePres != null)
            {
                if (IsSlideShow)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            DoEndSlideShow();
                        }
                        catch (Exception e)
                        {
                            // If ending the slide show throws, ActivePres is still cleared so no
                            // stale presentation survives the lesson.
                            Globals.ThisAddIn.log("End slide show failed. " + e.ToString(), Rain.Conf.Config.LogLevel.CRITICAL);
                            ActivePres = null;
                        }
                    }));
                }
                else
                {
                    ActivePres = null;
                }
            }
            if (ActiveLesson != null)
            {
                // Goes through the setter, which closes n and resets Participations.LessonID to 0.
                ActiveLesson = null;
            }
            ClearSlideShowTableData();
        }

        /// <summary>
        /// Creates the player once and reuses it. It plays when SetVideoInfo returns true or
        /// nothing is playing; otherwise it pauses, so a call that returns false during playback
        /// acts as pause. A hidden player is resized and placed over rect before it is shown, while
        /// a visible one is only activated.
        /// </summary>
        internal void ShowMediaPlayer(Rain.Video.MOOCVideo info, System.Drawing.Rectangle rect)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (WMPPlayer == null)
                        {
                            WMPPlayer = new RainClassroom.Video.WMPForm();
                        }
                        if (WMPPlayer.SetVideoInfo(info) || !WMPPlayer.IsPlaying)
                        {
                            if (!WMPPlayer.IsHandleCreated || !WMPPlayer.Visible)
                            {
                                // The player is resized only when both width and height differ
                                // from rect; if just one differs, the old size is kept and centred
                                // on that axis below.
                                if (WMPPlayer.Width != rect.Width && WMPPlayer.Height != rect.Height)
                                {
                                    WMPPlayer.Size = rect.Size;
                                }
                                // Example: rect 800x600 at (100,50) with the player at 640x600
                                // keeps its size, X becomes 100 + (800 - 640) / 2 = 180 and Y
                                // stays 50.
                                var p = rect.Location;
                                if (WMPPlayer.Width != rect.Width)
                                {
                                    p.X = rect.Left + (rect.Width - WMPPlayer.Width) / 2;
                                }
                                if (WMPPlayer.Height != rect.Height)
                                {
                                    p.Y = rect.Top + (rect.Height - WMPPlayer.Height) / 2;
                                }
                                if (WMPPlayer.Location != p)
                                {
                                    WMPPlayer.Location = p;
                                }
                                WMPPlayer.Show();
                            }
                            else
                            {
                                WMPPlayer.Activate();
                            }
                            WMPPlayer.PlayPlayer();
                        }
                        else
                        {
                            WMPPlayer.PausePlayer();
                        }
                    }
                    catch
                    {
                    }
                }));
        }

        /// <summary>
        /// Hides the player only when its window handle exists and it is visible, so calling it
        /// with no player does nothing.
        /// </summary>
        internal void HideMediaPlayer()
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (WMPPlayer != null && WMPPlayer.IsHandleCreated && WMPPlayer.Visible)
                        {
                            WMPPlayer.Hide();
                        }
                    }
                    catch
                    {
                    }
                }));
        }
        #endregion

        #region operate with NTWin

        /// <summary>
        /// Returns null unless n exists, a slide show runs and the shape is MOOC. Otherwise the
        /// shape's URL goes to n.dc.DoControlAction, and the player's state afterwards is reported
        /// as "play" or "pause"; any exception, such as a missing WMPPlayer, leaves null. The
        /// blocking Invoke lets ret be read after it returns.
        /// </summary>
        internal string DoTouchItem(Rain.Data.Lesson.ShapeBase shape)
        {
            string ret = null;
            if (n != null && IsSlideShow && shape.IsMOOC)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            n.dc.DoControlAction(shape.URL);
                            if (WMPPlayer.IsPlaying)
                            {
                                ret = "play";
                            }
                            else
                            {
                                ret = "pause";
                            }
                        }
                        catch
                        {

                        }
                    }));
            }
            return ret;
        }

        /// <summary>
        /// Does nothing while n is already visible or the w* size is still zero or less. Otherwise,
        /// on the dispatcher thread, n's bounds are reapplied when its size differs, then the
        /// curtain is shown with the slide show window activated, the QR code is downloaded and the
        /// box position is reset.
        /// </summary>
        internal void ShowNTWin()
        {
            if (!NIsShown)
            {
                if (wWidth > 0 && wHeight > 0)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            if (n.Width != wWidth || n.Height != wHeight)
                            {
                                try
                                {
                                    ResetAllWndPos();
                                }
                                catch
                                {
                                }
                            }
                            try
                            {
                                Globals.ThisAddIn.ShowDanmakuCurtain(true, true);
                                Globals.ThisAddIn.DownloadQRCode();
                                Globals.ThisAddIn.ResetMagicBoxPos();
                            }
                            catch
                            {

                            }
                        }));
                }
            }
        }

        /// <summary>
        /// Applies the w* bounds to n and to the scale of both CVM objects, copies the a* slide
        /// area into their PPT fields, lays msgWin over the slide area and aligns msgForm's Top
        /// with it. These are WPF window properties, so it must run on the dispatcher thread, as
        /// ShowNTWin does.
        /// </summary>
        internal void ResetAllWndPos()
        {
            n.Width = this.wWidth;
            n.Height = this.wHeight;
            n.Left = this.wLeft;
            n.Top = this.wTop;
            n.dc.CVM.WidthScale = this.wWidth;
            n.dc.CVM.HeightScale = this.wHeight;
            n.p.CVM.WidthScale = this.wWidth;
            n.p.CVM.HeightScale = this.wHeight;
            n.dc.CVM.PPTWidth = aWidth;
            n.dc.CVM.PPTHeight = aHeight;
            n.dc.CVM.PPTLeft = aLeft;
            n.dc.CVM.PPTTop = aTop;
            n.dc.CVM.PPTRight = aRight;
            n.dc.CVM.PPTBottom = aBottom;
            n.p.CVM.PPTWidth = aWidth;
            n.p.CVM.PPTHeight = aHeight;
            n.p.CVM.PPTLeft = aLeft;
            n.p.CVM.PPTTop = aTop;
            n.p.CVM.PPTRight = aRight;
            n.p.CVM.PPTBottom = aBottom;

            this.msgWin.Width = this.aWidth;
            this.msgWin.Height = this.aHeight;
            this.msgWin.Left = this.aLeft;
            this.msgWin.Top = this.aTop;
            this.msgForm.Top = this.aTop;
            Globals.ThisAddIn.log("Set NTWin bounds", Rain.Conf.Config.LogLevel.INFO);
            try
            {
                Globals.ThisAddIn.log("NTWin size: " + n.Width + "X" + n.Height, Rain.Conf.Config.LogLevel.ERROR);
                Globals.ThisAddIn.log("NTWin location: " + n.Left + "X" + n.Top, Rain.Conf.Config.LogLevel.ERROR);
                Globals.ThisAddIn.log("NTWin actual size: " + n.ActualWidth + "X" + n.ActualHeight, Rain.Conf.Config.LogLevel.ERROR);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records the slide show window handle on n and n.p, then either shows the SHARED page
        /// sized from aWidth and aHeight, or starts the lesson pad. Nothing happens without n, not
        /// even the SharedVersion update.
        /// </summary>
        public void BeginSlideShow(bool sv, int hwnd)
        {
            if (n != null)
            {
                n.SlideShowWndHandle = hwnd;
                if (n.p != null)
                {
                    n.p.SlideShowWndHandle = hwnd;
                }
                Globals.ThisAddIn.SharedVersion = sv;
                // The shared path needs aWidth and aHeight from CalSizePosition before it is
                // called.
                if (sv)
                {
                    n.sv.Init(aWidth, aHeight);
                    n.ShowWin(RainPage.SHARED, -1, true);
                    n.Show();
                    Globals.ThisAddIn.NTWinActivate(true);
                }
                else
                {
                    StartRainLesson();
                }
            }
        }
        /// <summary>
        /// Sizes n.p to n's current size before ShowRainPad shows the QR code page.
        /// </summary>
        public void StartRainLesson()
        {
            n.p.AdjustComponent(n.Width, n.Height);
            ShowRainPad();
        }

        /// <summary>
        /// Acts only for a presentation whose PresentationID is above zero: resuming shows the
        /// resume button and zooms out, otherwise the button is hidden. ActivePres must be set.
        /// </summary>
        internal void PadResumeButton(bool isResuming)
        {
            if (Globals.ThisAddIn.ActivePres.PresentationID.HasValue && Globals.ThisAddIn.ActivePres.PresentationID.Value > 0)
            {
                if (isResuming)
                {
                    n.p.ResumeButton(true);
                    n.p.ZoomOut(true);
                }
                else
                {
                    n.p.ResumeButton(false);
                }
            }
        }

        /// <summary>
        /// On n's thread: marks the slide show as running, clears the device indicator, switches to
        /// the QR code page, shows and activates n, selects the default button and loads the QR
        /// code. Errors are logged rather than thrown.
        /// </summary>
        private void ShowRainPad()
        {
            try
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    IsSlideShow = true;
                    n.DoRainUSBDeviceChanged(false);
                    n.ShowWin(RainPage.QRCODE, -1, true);
                    n.NeedToActiveSlideShowWnd = false;
                    n.Show();
                    NTWinActivate(true);
                    n.p.SelectDefaultButton();
                    n.p.DownloadAndShowQRCode();
                }
                ));
            }
            catch (Exception e)
            {
                log("ShowRainPad Error. " + e.ToString(), Rain.Conf.Config.LogLevel.CRITICAL);
            }
        }

        /// <summary>
        /// Activates n on the dispatcher thread and logs the result. With send, the active addin is
        /// told which slide show handle was activated, with reply false.
        /// </summary>
        internal void NTWinActivate(bool send)
        {
            if (n != null)
            {
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            bool ret = n.Activate();
                            Globals.ThisAddIn.log("n.Activate return " + ret.ToString(), Rain.Conf.Config.LogLevel.INFO);
                            if (send)
                            {
                                this.SendToActiveClient(new
                                {
                                    cmd = "activate",
                                    hwnd = n.SlideShowWndHandle,
                                    reply = false
                                });
                            }
                        }
                        catch
                        { }
                    }));
            }
        }

        /// <summary>
        /// Activates the given window handle and tells the active addin, with reply true; handles
        /// of zero or less are ignored.
        /// </summary>
        internal void SlideShowWndActivate(int hwnd)
        {
            if (hwnd > 0)
            {
                Rain.WndUtils.Activate(hwnd);
                SendToActiveClient(new
                {
                    cmd = "activate",
                    hwnd = hwnd,
                    reply = true
                });
            }
        }

        /// <summary>
        /// Tells the active addin n's window handle. The handle stays 0 when getting it throws,
        /// such as for a null n, or when n's window has not been created yet, and the message is
        /// still sent.
        /// </summary>
        internal void TryShowPresAsync()
        {
            int n_hWnd = 0;
            try
            {
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(n);
                n_hWnd = helper.Handle.ToInt32();
            }
            catch
            {
            }

            SendToActiveClient(new
            {
                cmd = "showpresasync",
                hwnd = n_hWnd
            });
        }

        /// <summary>
        /// Stores the slide info and makes the presentation active through ResetSlideInfos, then
        /// shows the resume button and zooms out when the presentation has an ID above zero.
        /// </summary>
        internal void ShowPresAsync(string fullname, RainClassroom.Lesson.Presentation pres, List<Rain.Data.Lesson.SlideInfoIgnored> slideinfos)
        {
            ResetSlideInfos(fullname, pres, slideinfos);
            if (ActivePres.PresentationID.HasValue
                && ActivePres.PresentationID.Value > 0)
            {
                n.p.ResumeButton(true);
                n.p.ZoomOut(true);
            }
        }

        internal void PresentationUpdated(string fullname, RainClassroom.Lesson.Presentation pres, List<Rain.Data.Lesson.SlideInfoIgnored> slideinfos)
        {
            ResetSlideInfos(fullname, pres, slideinfos);
        }

        /// <summary>
        /// Copies per-slide info onto the presentation, makes it ActivePres under the active addin
        /// and its full name, and, while the pad shows a problem slide, either refreshes the pad or
        /// moves the new data into the slide object the pad is already showing.
        /// </summary>
        private void ResetSlideInfos(string fullname, RainClassroom.Lesson.Presentation presentation, List<Rain.Data.Lesson.SlideInfoIgnored> slideinfos)
        {
            // Each addin gets its own table the first time it sends a presentation.
            if (!Globals.ThisAddIn.SlideShowTables.ContainsKey(ActiveAddin))
            {
                Globals.ThisAddIn.SlideShowTables[ActiveAddin] = new Dictionary<string, Lesson.Presentation>();
            }
            var ssTbale = Globals.ThisAddIn.SlideShowTables[ActiveAddin];
            try
            {
                if (slideinfos != null && slideinfos.Count > 0 && presentation != null && presentation.Slides != null)
                {
                    // Info is matched to slides by position and the loop stops at the shorter
                    // list: 5 infos for 3 slides copy only the first 3.
                    for (int i = 0; i < slideinfos.Count; i++)
                    {
                        if (i >= presentation.Slides.Count)
                        {
                            break;
                        }
                        var sd = presentation.Slides[i];
                        // Problem fields are copied only to slides that have a Problem; the
                        // thumbnail path is copied to every matched slide, and SlideIndex only
                        // when the info carries one.
                        if (sd.Problem != null)
                        {
                            sd.Problem.ProblemID = slideinfos[i].ProblemID;
                            sd.Problem.HasCountableAnswers = slideinfos[i].HasCountableAnswers;
                            sd.Problem.IsSend = slideinfos[i].IsSend;
                            sd.Problem.EndTime = slideinfos[i].EndTime;
                            sd.Problem.StartTime = slideinfos[i].StartTime;
                        }
                        sd.ThumbnailLocalPath = slideinfos[i].ThumbnailLocalPath;
                        if (slideinfos[i].SlideIndex.HasValue)
                        {
                            sd.SlideIndex = slideinfos[i].SlideIndex.Value;
                        }
                    }
                }
            }
            catch
            {
            }
            // A new and an existing full name are handled the same way: the entry is replaced and
            // the presentation becomes active.
            if (!ssTbale.ContainsKey(fullname))
            {
                ActivePres = presentation;
                ssTbale[fullname] = ActivePres;
            }
            else
            {
                ActivePres = presentation;
                ssTbale[fullname] = ActivePres;
            }

            // The pad's problem slide is reconciled only during a slide show on the PAD page while
            // n.dc holds a problem slide.
            if (IsSlideShow && n.ActivePageIndex == RainPage.PAD &&  n.dc.ProblemSlide != null)
            {
                // A shown slide without a positive SlideID or a problem with a positive ID is
                // rebuilt from the current slide by RefreshProblemPad.
                if (!n.dc.ProblemSlide.SlideID.HasValue || n.dc.ProblemSlide.SlideID.Value <= 0 || n.dc.ProblemSlide.Problem == null || n.dc.ProblemSlide.Problem.ProblemID <= 0)
                {
                    RefreshProblemPad();
                    return;
                }
                // CurrentSlideIndex 3 compares the shown slide with ActivePres.Slides[2]; a
                // different slide or problem ID also leads to a full refresh.
                if (CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
                {
                    var ls = ActivePres.Slides[CurrentSlideIndex - 1];
                    if (ls != null)
                    {
                        if (ls.SlideID != n.dc.ProblemSlide.SlideID || ls.Problem == null || ls.Problem.ProblemID != n.dc.ProblemSlide.Problem.ProblemID)
                        {
                            RefreshProblemPad();
                            return;
                        }
                        // For the same slide and problem, the new values are copied into the
                        // object already shown instead of replacing it.
                        var ns = n.dc.ProblemSlide;
                        if (ns.CoverLocalPath != ls.CoverLocalPath)
                        {
                            ns.CoverLocalPath = ls.CoverLocalPath;
                        }
                        if (ns.ThumbnailLocalPath != ls.ThumbnailLocalPath)
                        {
                            ns.ThumbnailLocalPath = ls.ThumbnailLocalPath;
                        }
                        if (ns.Cover != ls.Cover)
                        {
                            ns.Cover = ls.Cover;
                        }
                        if (ns.Thumbnail != ls.Thumbnail)
                        {
                            ns.Thumbnail = ls.Thumbnail;
                        }
                        if (ns.SlideIndex != ls.SlideIndex)
                        {
                            ns.SlideIndex = ls.SlideIndex;
                        }
                        if (ns.Problem.Type != ls.Problem.Type)
                        {
                            ns.Problem.Type = ls.Problem.Type;
                        }
                        if (ns.Problem.Answer != ls.Problem.Answer)
                        {
                            ns.Problem.Answer = ls.Problem.Answer;
                        }
                        if (ns.Problem.HasCountableAnswers != ls.Problem.HasCountableAnswers)
                        {
                            ns.Problem.HasCountableAnswers = ls.Problem.HasCountableAnswers;
                        }
                        ns.Problem.Bullets = ls.Problem.Bullets;
                        ns.Problem.Submit = ls.Problem.Submit;
                        // The shown object is stored back into the presentation, so ActivePres and
                        // the pad share one Slide instance.
                        ActivePres.Slides[CurrentSlideIndex - 1] = ns;
                    }
                }
            }
        }

        /// <summary>
        /// Asks n.p to confirm reconnection, only while n.p is active.
        /// </summary>
        internal void ReconnectConfirm()
        {
            if (n != null && n.p != null && n.p.IsActive)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        n.p.ReconnectConfirm();
                    }));
            }
        }

        /// <summary>
        /// Hides n.dc's buttons and the time limit on n's thread.
        /// </summary>
        internal void BlackPage()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        n.dc.SetBtnVisible(false);
                        n.HideTimeLimit();
                    }));
            }
        }

        /// <summary>
        /// Drops the problem slide held by n.dc; it is set directly, on the calling thread.
        /// </summary>
        internal void ClearProblemDisplay()
        {
            if (n != null && n.dc != null)
            {
                n.dc.ProblemSlide = null;
            }
        }

        /// <summary>
        /// Rebuilds n.dc's controls for the current slide: problem buttons placed by the
        /// presentation size or hidden, one play button per MOOC shape, and the curtain when the
        /// pad is not active and the page is not SHARED. ActivePres and n must be set.
        /// </summary>
        internal void RefreshProblemPad()
        {
            RainClassroom.Lesson.Slide ls = null;

            // An out-of-range or -1 CurrentSlideIndex leaves ls null, which hides the problem
            // buttons and shows no play buttons.
            if (CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
            {
                ls = ActivePres.Slides[CurrentSlideIndex - 1];
            }
            // Only a problem with a ProblemID above zero gets its buttons placed; any other slide
            // hides the buttons and the time limit.
            if (ls != null && ls.Problem != null && ls.Problem.ProblemID.HasValue && ls.Problem.ProblemID.Value > 0)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            n.dc.SetCtrlPosition(ls, ActivePres.Width, ActivePres.Height);
                            Globals.ThisAddIn.log(string.Format("Show Rain buttons for Problem {0} of Slide {1}. IsSend = {2}", ls.Problem.ProblemID, ls.SlideID, ls.Problem.IsSend), Rain.Conf.Config.LogLevel.INFO);
                        }
                        catch
                        {
                        }
                    }));
            }
            else
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            n.dc.SetBtnVisible(false);
                            n.HideTimeLimit();
                        }
                        catch
                        {
                        }
                    }));
            }

            // All MOOC buttons are hidden before the loop, so buttons from the previous slide do
            // not remain.
            n.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        n.dc.MOOCPlayBtns_HideAll();
                    }
                    catch
                    {
                    }
                }));

            if (ls != null && ls.Shapes != null && ls.Shapes.Count > 0)
            {
                try
                {
                    // s counts MOOC shapes only and advances inside the blocking Invoke, so shapes
                    // [text, MOOC, MOOC] get button slots 0 and 1.
                    int s = 0;
                    for (int i = 0; i < ls.Shapes.Count; i++)
                    {
                        try
                        {
                            Rain.Data.Lesson.ShapeBase shape = ls.Shapes[i];
                            if (shape.IsMOOC)
                            {
                                n.Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            n.dc.MOOCPlayBtns_Show(s, shape, ActivePres.Width, ActivePres.Height);
                                            s++;
                                        }
                                        catch
                                        {
                                        }
                                    }));
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {
                }
            }

            // The curtain is shown without resetting its position and without activating the slide
            // show window.
            if (!n.p.IsActive && n.ActivePageIndex != RainPage.SHARED)
            {
                ShowDanmakuCurtain(false, false);
            }
        }

        /// <summary>
        /// Asks n.dc to reposition its box on n's thread, ignoring errors.
        /// </summary>
        internal void ResetMagicBoxPos()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            n.dc.SetMagicBoxPos(true);
                        }
                        catch
                        {
                        }
                    }));
            }
        }

        /// <summary>
        /// Runs only when n holds a slide show handle above zero. It clears the handle on n and
        /// n.p, hides and deactivates n.p, switches n to the PAD page with all of n.dc's overlays
        /// hidden, shows n and hides msgWin. ActivePres is cleared even when resetting the window
        /// fails.
        /// </summary>
        internal void DoEndSlideShow()
        {
            if (n != null && n.SlideShowWndHandle > 0)
            {
                // IsSlideShow is cleared before the window work, so a failure below still leaves
                // the slide show marked as ended.
                IsSlideShow = false;
                try
                {
                    n.NeedToActiveSlideShowWnd = false;
                    n.p.SlideShowWndHandle = 0;
                    if (n.p.Visibility == Visibility.Visible)
                    {
                        n.p.Visibility = Visibility.Collapsed;
                    }
                    n.p.IsActive = false;
                    n.SlideShowWndHandle = 0;
                    n.ShowWin(RainPage.PAD, -1, true);
                    n.dc.HideAll(false);
                    n.dc.HideProblemCanvas();
                    n.dc.HideCodePanelZoomBtn();
                    n.Show();
                    msgWin.Hide();
                }
                catch (Exception ee)
                {
                    log("Clear NTWin states failed. " + ee.ToString(), Rain.Conf.Config.LogLevel.CRITICAL);
                }
                ActivePres = null;
            }
        }

        /// <summary>
        /// The endshow message carries lsid when the lesson ID is above zero and presid when the
        /// presentation ID is also above zero; otherwise the fields are left out.
        /// </summary>
        internal void SlideShowWnd_EndShow()
        {
            if (ActiveLesson != null && ActiveLesson.ID > 0)
            {
                if (ActivePres != null && ActivePres.PresentationID.HasValue && ActivePres.PresentationID.Value > 0)
                {
                    SendToActiveClient(new { cmd = "endshow", lsid = ActiveLesson.ID, presid = ActivePres.PresentationID });
                }
                else
                {
                    SendToActiveClient(new { cmd = "endshow", lsid = ActiveLesson.ID });
                }
            }
            else
            {
                SendToActiveClient(new { cmd = "endshow" });
            }
        }

        /// <summary>
        /// Asks the active addin to move to a one-based slide index, sending that slide's SlideID.
        /// Example: with 4 slides, index 5 finds no slide and slideid is sent as 0; a slide with no
        /// SlideID also sends 0. Nothing is sent without a lesson and a presentation.
        /// </summary>
        internal void SlideShowWnd_GotoSlide(int slideIndex)
        {
            if (ActiveLesson != null && ActivePres != null)
            {
                int? targetSlideId = null;
                try
                {
                    if (slideIndex > 0 && slideIndex <= ActivePres.Slides.Count)
                    {
                        targetSlideId = ActivePres.Slides[slideIndex - 1].SlideID;
                    }
                }
                catch
                {
                }
                if (targetSlideId == null)
                {
                    targetSlideId = 0;
                }
                SendToActiveClient(new { cmd = "navtoslide", lsid = ActiveLesson.ID, presid = ActivePres.PresentationID, slideindex = slideIndex, slideid = targetSlideId });
            }
        }

        /// <summary>
        /// Next and previous are sent only while both a lesson and a presentation are active.
        /// </summary>
        internal void SlideShowWnd_ViewNext()
        {
            if (ActiveLesson != null && ActivePres != null)
            {
                SendToActiveClient(new { cmd = "next", lsid = ActiveLesson.ID, presid = ActivePres.PresentationID });
            }
        }

        internal void SlideShowWnd_ViewPrevious()
        {
            if (ActiveLesson != null && ActivePres != null)
            {
                SendToActiveClient(new { cmd = "prev", lsid = ActiveLesson.ID, presid = ActivePres.PresentationID });
            }
        }

        /// <summary>
        /// Upload control and the lesson loaded notice are single commands to the active addin with
        /// no other fields.
        /// </summary>
        internal void RetryUpload()
        {
            SendToActiveClient(new { cmd = "startupload" });
        }

        internal void StopUpload()
        {
            SendToActiveClient(new { cmd = "stopupload" });
        }

        internal void RainPadShown()
        {
            SendToActiveClient(new { cmd = "lessonloaded" });
        }

        /// <summary>
        /// ShowNTWin returns without showing while the w* size is zero or less, and in that case
        /// the active addin is asked with resetwndpos.
        /// </summary>
        internal void ResetWndPos()
        {
            ShowNTWin();
            if (wWidth <= 0 || wHeight <= 0)
            {
                SendToActiveClient(new { cmd = "resetwndpos" });
            }
        }

        /// <summary>
        /// Asks the active addin for the slide show view area and waits for its reply, matched by a
        /// new message ID, then stores the six a* values.
        /// </summary>
        internal void CalSizePosition()
        {
            int msgid = AppServer.NewMsgID();
            string res = AddinsServer.SendWait(msgid, ActiveAddin, new
                {
                    cmd = "resetwndarea",
                    reply = msgid
                }
                , 15000);
            try
            {
                // The reply must be JSON with numeric aWidth, aHeight, aLeft, aTop, aRight and
                // aBottom. A null reply, bad JSON or a missing key throws into the empty catch;
                // values assigned before the failure keep their new numbers and the rest keep
                // their old ones.
                JObject retObj = JObject.Parse(res);
                Globals.ThisAddIn.aWidth = (double)retObj["aWidth"];
                Globals.ThisAddIn.aHeight = (double)retObj["aHeight"];
                Globals.ThisAddIn.aLeft = (double)retObj["aLeft"];
                Globals.ThisAddIn.aTop = (double)retObj["aTop"];
                Globals.ThisAddIn.aRight = (double)retObj["aRight"];
                Globals.ThisAddIn.aBottom = (double)retObj["aBottom"];

                Globals.ThisAddIn.log("NTWin gets SlideShowWindow view area", Rain.Conf.Config.LogLevel.INFO);
                Globals.ThisAddIn.log("SlideShowWindow view area size: " + aWidth + "X" + aHeight, Rain.Conf.Config.LogLevel.ERROR);
                Globals.ThisAddIn.log("SlideShowWindow view area location: " + aLeft + "X" + aTop, Rain.Conf.Config.LogLevel.ERROR);
            }
            catch
            { }
        }

        #endregion

        #region Message or notification

        private void MsgWinClick(object obj)
        {
            HideMessage();
        }

        /// <summary>
        /// Clicking the network message hides it and starts a reconnect of RainMessager.
        /// </summary>
        private void MsgNetWinClick(object obj)
        {
            HideMsgForm();
            Globals.ThisAddIn.RainMessager.Reconnect();
        }

        /// <summary>
        /// Passes the text, button text, OK flag and countdown to msgWin on the dispatcher thread.
        /// It returns true when msgWin exists, a presentation is active and n is visible, even if
        /// SetMessage then fails; otherwise it returns false and nothing is shown.
        /// </summary>
        internal bool ShowMessage(string msg, string btnText = null, bool showOK = false, int closeCountDown = -1)
        {
            if (msgWin != null && ActivePres != null && n != null && n.Visibility == Visibility.Visible)
            {
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        msgWin.SetMessage(msg, btnText, showOK, closeCountDown);
                    }
                    catch
                    {
                    }
                }));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever msgWin exists, a presentation is active and n is shown, whether or
        /// not msgWin was visible to activate.
        /// </summary>
        internal bool MessageWinActive()
        {
            if (msgWin != null && ActivePres != null && NIsShown)
            {
                msgWin.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (msgWin.Visibility == Visibility.Visible)
                            {
                                msgWin.Activate();
                            }
                        }
                        catch
                        {
                        }
                    }));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides msgWin on its own thread under the same conditions as ShowMessage; nothing happens
        /// otherwise.
        /// </summary>
        internal void HideMessage()
        {
            if (msgWin != null && ActivePres != null && n != null && n.Visibility == Visibility.Visible)
            {
                msgWin.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (msgWin.Visibility == Visibility.Visible)
                            {
                                msgWin.Hide();
                            }
                        }
                        catch
                        {
                        }
                    }));
            }
        }

        /// <summary>
        /// Fills and shows msgForm on the dispatcher thread; nothing happens before OnStartup has
        /// created it.
        /// </summary>
        internal void ShowMsgForm(string msg, string btnTxt, string closeText, int secCount = 0)
        {
            Globals.ThisAddIn.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    if (this.msgForm != null)
                    {
                        SetMsgNetLocation();
                        msgForm.SetMessage(msg, btnTxt, closeText, secCount);
                    }
                }));
        }

        internal void SetMsgNetLocation()
        {
            return;
        }

        /// <summary>
        /// Hides msgForm on the dispatcher thread if it exists.
        /// </summary>
        internal void HideMsgForm()
        {
            Globals.ThisAddIn.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    if (this.msgForm != null)
                    {
                        this.msgForm.Hide();
                    }
                }));
        }
        #endregion

        #region Get status
        internal bool NIsShown
        {
            get
            {
                // Read on n's own thread: AppServer and the overlay's timers ask from theirs.
                global::Rain.NTWin w = n;
                // n is copied into w once, so the null check and the Invoke use the same window
                // even if n is replaced meanwhile.
                return w != null && w.Dispatcher.Invoke(() => w.Visibility == Visibility.Visible);
            }
        }

        /// <summary>
        /// True when n exists and n.p reports itself active.
        /// </summary>
        internal bool NPIsAlive
        {
            get
            {
                return n != null && n.p.IsActive;
            }
        }

        /// <summary>
        /// True only while n is visible on the SHARED page.
        /// </summary>
        internal bool NSVIsAlive
        {
            get
            {
                return NIsShown && n.ActivePageIndex == RainPage.SHARED;
            }
        }

        /// <summary>
        /// -1 means no window; otherwise n's current page index.
        /// </summary>
        public int GetNWinPage()
        {
            if (n != null)
            {
                return n.ActivePageIndex;
            }
            return -1;
        }

        /// <summary>
        /// Prefers the slide show window handle when it is above zero, then n's own handle, which
        /// is 0 before n's window exists. -1 means there is no n or the handle lookup failed.
        /// </summary>
        public int GetWndHandler()
        {
            if (n != null)
            {
                if (n.SlideShowWndHandle > 0)
                {
                    return n.SlideShowWndHandle;
                }
                else
                {
                    try
                    {
                        return new System.Windows.Interop.WindowInteropHelper(n).Handle.ToInt32();
                    }
                    catch
                    { }
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Asks n for the status code of the given type; -1 means there is no window.
        /// </summary>
        public int GetStatusCode(string type)
        {
            if (n != null)
            {
                return n.GetStatusCode(type);
            }
            return -1;
        }
        #endregion

        #region Lesson operation

        /// <summary>
        /// Like most of the show and hide calls below, switches n to the PAD page without resetting
        /// its position, shows n, then runs the n.dc action, all on n's thread; nothing happens
        /// without n.
        /// </summary>
        public void ShowColumnChart(int problemid, bool showAnswer)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.ShowColumnChart(problemid, showAnswer);
                }));
            }
        }

        public void HideColumnChart()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.HideColumnChart(false, true);
                }));
            }
        }

        public void ShowQuizResult(int quizid)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.ShowPieChart(quizid);
                }));
            }
        }

        public void QuizSended(Rain.QuizNew item)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        // The quiz is recorded on ActiveUser.PM before n.dc is told, on n's
                        // thread.
                        Globals.ThisAddIn.ActiveUser.PM.QuizSended(item);
                        n.dc.QuizSended();
                    }));
            }
        }

        public void QuizFinished(int quizid)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        Globals.ThisAddIn.ActiveUser.PM.QuizCollected(quizid);
                        n.dc.QuizCollected();
                    }));
            }
        }

        public void HideQuizResult()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.HidePieChart(false, true);
                }));
            }
        }

        public void ShowAnswer(bool show)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.dc.ShowAnswer(show);
                }));
            }
        }

        public void ShowProfile(bool show)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.dc.ShowProfile(show);
                }));
            }
        }

        public void ShowQRCodeZoom(bool showZoomBtn)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.SetQRCodePanel(showZoomBtn);
                }));
            }
        }

        public void HideQRCodeZoom()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.HideQRCodePanel();
                }));
            }
        }

        /// <summary>
        /// The roll call reads its count from Participations at the time of the call.
        /// </summary>
        public void ShowRollCallReady()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.ShowRollCallReady(Globals.ThisAddIn.Participations.Count);
                }));
            }
        }
        public void ShowRollCallStart(int lessonid, int? msgid)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.ShowRollCallStart(lessonid, msgid);
                }));
            }
        }

        public void ShowDanmuStill(int lessonid, int danmuid, string danmu, int msgid)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.ShowDanmuStill(lessonid, danmuid, danmu, msgid);
                }));
            }
        }

        public void ShowPost(int lessonid, int postid, bool showProfile)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.ShowPost(lessonid, postid, showProfile);
                }));
            }
        }

        public void PostSend(int lessonid, int postid, bool issend)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.dc.PostSend(lessonid, postid, issend);
                }));
            }
        }

        public void SubjQuesReplySend(int lessonid, int spid, bool issend)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.dc.SubjQuesReplySend(lessonid, spid, issend);
                }));
            }
        }

        public void ShowSubjQuesReply(int lessonid, int spid, int msgid, bool showProfile)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.ShowSubjQuesReply(lessonid, spid, msgid, showProfile);
                }));
            }
        }

        public void RollStop(int lessonid, int? msgid, int uid, long dt)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.dc.RollStop(lessonid, msgid, uid, dt);
                }));
            }
        }

        public void HideRollCall(bool wsSend)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.HideRollCall(wsSend, true);
                }));
            }
        }

        public void HidePost(bool wsSend)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.HidePost(wsSend, true);
                }));
            }
        }

        public void HideSubjReply(bool wsSend)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.HideSubjQuesReply(wsSend, true);
                }));
            }
        }

        public void HideDanmu(bool wsSend)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.ShowWin(RainPage.PAD, -1, false);
                    n.Show();
                    n.dc.HideDanmu(wsSend, true);
                }));
            }
        }

        /// <summary>
        /// Hides every overlay on the PAD page; exceptions there are swallowed. With wsSend the
        /// closed mask "all" is then sent for the active lesson even if the local hide failed, so
        /// ActiveLesson must be set.
        /// </summary>
        public void HideAll(bool wsSend)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        n.ShowWin(RainPage.PAD, -1, false);
                        n.Show();
                        n.dc.HideAll(false);
                    }
                    catch
                    {
                    }
                }));
                if (wsSend)
                {
                    RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "all");
                }
            }
        }

        /// <summary>
        /// Hides n on its thread without closing it; n stays assigned.
        /// </summary>
        public void HideNTWin()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.Hide();
                }));
            }
        }

        public void SetProblemTime(bool isSend, DateTime? endTime, DateTime? startTime)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.dc.SetProblemTime(isSend, endTime, startTime);
                }));
            }
        }

        /// <summary>
        /// Shows n on the PAD page, resetting its position when resetPos is set, and activates the
        /// slide show window through n.dc when activeSlideShowWnd is set.
        /// </summary>
        public void ShowDanmakuCurtain(bool resetPos, bool activeSlideShowWnd)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        n.ShowWin(RainPage.PAD, -1, resetPos);
                        n.Show();
                        if (activeSlideShowWnd)
                        {
                            Globals.ThisAddIn.log("show dc activate slide window", Rain.Conf.Config.LogLevel.INFO);
                            n.dc.ActiveSlideShowWnd();
                        }
                    }
                    catch
                    {

                    }
                }));
            }
        }

        public void LaunchPresentation()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    n.p.LaunchPresentation();
                }));
            }
        }

        /// <summary>
        /// Shows a danmu on n's thread. Errors are swallowed.
        /// </summary>
        public void NewDanmaku(string danmu, int id = -1)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Only an id above zero is stored in the lesson's DM; the default -1 is
                        // used for local tips such as the turn-on text, which are shown but not
                        // stored.
                        if (id > 0)
                        {
                            Globals.ThisAddIn.ActiveLesson.DM.AddDanmu(id, danmu);
                        }
                        // The danmu is shown only when n.dc.CanMenuActive; otherwise it is at most
                        // stored.
                        if (n.dc.CanMenuActive)
                        {
                            n.ShowWin(RainPage.PAD, -1, false);
                            n.Show();
                            n.dc.Shoot(danmu);
                        }
                    }
                    catch { }
                }));
            }
        }

        public void SetDanmuMenu(bool danmuOn)
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        n.dc.DanmuSwitch(danmuOn);
                    }));
            }
        }

        /// <summary>
        /// Sets the lesson's danmu flag; turning it on shows the curtain and, on the PAD page,
        /// shoots the turn-on tip. With sendMessage the server receives turnondanmu or turnoffdanmu
        /// with the matching tip and a UTC time stamp. ActiveLesson must be set.
        /// </summary>
        internal void TurnOnDanmu(bool danmuOn, bool sendMessage)
        {
            Globals.ThisAddIn.ActiveLesson.DanmuOn = danmuOn;
            if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
            {
                ShowDanmakuCurtain(false, false);
                if (GetNWinPage() == RainPage.PAD)
                {
                    string turnOnTip = "";
                    // Resource strings are read on the dispatcher thread; if reading fails the tip
                    // stays empty and no local danmu is shot.
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                turnOnTip = RainData.Properties.Resources.String_ONLESSON_DANMUKU_TURNONTIP;
                            }
                            catch
                            {

                            }
                        }));
                    if (!string.IsNullOrEmpty(turnOnTip))
                    {
                        NewDanmaku(turnOnTip);
                    }
                }
            }
            if (sendMessage)
            {
                if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
                {
                    string turnOnTip = "";
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                turnOnTip = RainData.Properties.Resources.String_ONLESSON_DANMUKU_TURNONTIP;
                            }
                            catch
                            {

                            }
                        }));
                    // The server message is sent even when the tip text could not be read, with an
                    // empty text.
                    RainMessager.Send(new
                                    {
                                        cmd = "turnondanmu",
                                        lsid = ActiveLesson.ID,
                                        body = new
                                        {
                                            type = "event",
                                            text = turnOnTip,
                                            time = Utils.GetTimeStemp(System.DateTime.UtcNow)
                                        }
                                    });
                }
                else
                {
                    string turnOffTip = "";
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                turnOffTip = RainData.Properties.Resources.String_ONLESSON_DANMUKU_TURNOFFTIP;
                            }
                            catch
                            {

                            }
                        }));
                    RainMessager.Send(new
                                    {
                                        cmd = "turnoffdanmu",
                                        lsid = ActiveLesson.ID,
                                        body = new
                                        {
                                            type = "event",
                                            text = turnOffTip,
                                            time = Utils.GetTimeStemp(System.DateTime.UtcNow)
                                        }
                                    });
                }
            }
        }

        /// <summary>
        /// Clears n.dc's danmu on n's thread, ignoring errors.
        /// </summary>
        public void ClearDanmaku()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            n.dc.ClearDanmu();
                        }
                        catch
                        {
                        }
                    }));
            }
        }

        /// <summary>
        /// Puts n.p back into the normal pad state, then for a lesson with an ID above zero reloads
        /// the danmu list and requests the called list with 0 and CalledListPageSize. Each request
        /// has its own try so one failure does not block the other.
        /// </summary>
        internal void LessonResumed()
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            n.p.SetPadState(false);
                        }
                        catch
                        {
                        }
                    }));
            }
            if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.ID > 0)
            {
                try
                {
                    Globals.ThisAddIn.ActiveLesson.DM.GetDanmuList();
                }
                catch
                {
                }
                try
                {
                    Rain.SignInList.CalledList(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), 0, Rain.SignInList.CalledListPageSize);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The value 99 takes its own path: n shows n.p as its content on the QR code page,
        /// activates it and reports QRCodeZoomed(99) to the server. Any other value zooms only
        /// while the QR code page is active. With a lesson set, the active addin then receives
        /// tryzoomqrcode with the same value.
        /// </summary>
        public void ShowQRCode(int qrcode) 
        {
            if (n != null)
            {
                n.Dispatcher.Invoke(new Action(() =>
                    {
                        if (qrcode == 99)
                        {
                            n.Content = n.p;
                            n.ActivePageIndex = RainPage.QRCODE;
                            n.p.IsActive = true;
                            n.NeedToActiveSlideShowWnd = false;
                            n.p.SetPadState(true);
                            n.p.ResumeButton(true);
                            n.p.Visibility = Visibility.Visible;
                            n.Show();
                            Globals.ThisAddIn.NTWinActivate(true);
                            n.p.SelectDefaultButton();
                            QRCodeZoomed(99);
                        }
                        else
                        {
                            if (n.ActivePageIndex == RainPage.QRCODE)
                            {
                                n.p.ZoomQRCode(qrcode);
                            }
                        }
                    }));
                if (ActiveLesson != null)
                {
                    Globals.ThisAddIn.SendToActiveClient(new { cmd = "tryzoomqrcode", lsid = ActiveLesson.ID, qrcode = qrcode });
                }
            }
        }

        /// <summary>
        /// Loads and shows the QR code on n.p; any exception, including a missing n, is swallowed.
        /// </summary>
        internal void DownloadQRCode()
        {
            try
            {
                n.p.DownloadAndShowQRCode();
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Stores the slide show window handle on n only, not on n.p as BeginSlideShow does.
        /// </summary>
        internal void SetSlideShowWnd(int hwnd)
        {
            if (n != null)
            {
                n.SlideShowWndHandle = hwnd;
            }
        }

        #region Debug
        /// <summary>
        /// File name for the log file inside the directory returned by GetLogDirectory.
        /// </summary>
        string logFileName = "exe.debug.log";
        /// <summary>
        /// Created disarmed in initDebug; log arms it to drain the buffer, and OnExit disarms it.
        /// </summary>
        System.Threading.Timer _logsTimer = null;
        /// <summary>
        /// True while LogsTimer_Ticks is draining, so log does not re-arm the timer during a drain.
        /// </summary>
        bool _logging = false;

        /// <summary>
        /// Reuses an existing undisposed log form and shows it. The timer starts disarmed, with
        /// Infinite due time, so it fires only after log has something to show.
        /// </summary>
        private void initDebug()
        {
            if (logForm == null || logForm.IsDisposed)
            {
                logForm = new Rain.Debug.LogForm();
            }
            logForm.Show();
            _logsTimer = new System.Threading.Timer(new System.Threading.TimerCallback(LogsTimer_Ticks), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Buffer of formatted lines waiting for the debug window; log appends under lock, and
        /// LogsTimer_Ticks takes and clears it under the same monitor.
        /// </summary>
        System.Text.StringBuilder logs = new System.Text.StringBuilder();
        /// <summary>
        /// Disarms the timer, then moves the buffered text into logForm in batches until the buffer
        /// is empty. Lines added during a drain are picked up by the next pass of the loop rather
        /// than by a new tick.
        /// </summary>
        private void LogsTimer_Ticks(object status)
        {
            _logsTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _logging = true;

            try
            {
                while (logs.Length > 0)
                {
                    string logText = null;
                    // TryEnter avoids blocking on log: if the buffer is locked, the drain waits
                    // one second and tries again.
                    if (System.Threading.Monitor.TryEnter(logs))
                    {
                        logText = logs.ToString();
                        logs.Clear();

                        System.Threading.Monitor.Exit(logs);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    if (logText != null)
                    {
                        try
                        {
                            if (logForm != null && !logForm.IsDisposed)
                            {
                                // logForm.Invoke blocks until the text is appended on the form's
                                // thread, so batches reach the window in order.
                                logForm.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    try
                                    {
                                        logForm.appendLogs(logText);
                                    }
                                    catch
                                    {
                                    }
                                }));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            _logging = false;
        }

        /// <summary>
        /// Drops messages below Config.LOG_LEVEL, formats the rest with a millisecond timestamp,
        /// buffers them for the debug window in debug mode, and appends them to the log file when
        /// file logging is on or the debug window is missing.
        /// </summary>
        internal void log(string logText, Rain.Conf.Config.LogLevel logLevel = Rain.Conf.Config.LogLevel.INFO)
        {
            if (logLevel >= Rain.Conf.Config.LOG_LEVEL)
            {
                if (logText == null)
                {
                    logText = "#### null string ####";
                }
                // The format puts the level after the timestamp: log("Do Exit", LogLevel.ERROR)
                // produces "<timestamp>:ERROR Do Exit".
                logText = string.Format("{0}:{2} {1}", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), logText, logLevel);
                if (Rain.Conf.Config.IS_DEBUG)
                {
                    lock (logs)
                    {
                        logs.AppendLine(logText);
                        // Change(0, 1000) fires the tick at once and every second after, but each
                        // tick disarms the timer first, so one drain runs per arming.
                        if (_logsTimer != null && !_logging)
                        {
                            _logsTimer.Change(0, 1000);
                        }
                    }
                }
                // The file is written when SAVEFILEFORDEBUGLOG is on, or in debug mode while no
                // log window is open; nothing is written if the log directory does not exist.
                if (Rain.Conf.Config.SAVEFILEFORDEBUGLOG || (Rain.Conf.Config.IS_DEBUG && (logForm == null || logForm.IsDisposed)))
                {
                    string dir = RainUtils.Utils.GetLogDirectory();
                    if (System.IO.Directory.Exists(dir))
                    {
                        string fn = System.IO.Path.Combine(dir, logFileName);
                        try
                        {
                            if (System.IO.File.Exists(fn))
                            {
                                // A log file created more than 48 hours ago is deleted, so the
                                // next write starts a new file.
                                if ((System.DateTime.UtcNow - System.IO.File.GetCreationTimeUtc(fn)).TotalHours > 48)
                                {
                                    System.IO.File.Delete(fn);
                                }
                            }
                        }
                        catch { }
                        try
                        {
                            if (!System.IO.File.Exists(fn))
                            {
                                System.IO.File.AppendAllText(fn, logText + Environment.NewLine);
                                // The creation time is set explicitly on a new file, so the
                                // 48-hour check counts from this file even if the file system
                                // keeps the old creation time for a recreated name.
                                System.IO.File.SetCreationTimeUtc(fn, System.DateTime.UtcNow);
                            }
                            else
                            {
                                System.IO.File.AppendAllText(fn, logText + Environment.NewLine);
                            }
                        }
                        catch
                        { }
                    }
                }
            }
        }
        #endregion
    }
}
