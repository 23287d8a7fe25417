using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Rain;
using Rain.Conf;
using Rain.Data;
using Rain.Live;
using Rain.Live.Agora;
using RainClassroom.Lesson;

namespace RainClassroom
{
    /// <summary>
    /// The live dialog of the magic box. CheckPermission says whether live can start here and
    /// prepares the live engine (Agora); the modal dialog then joins the active lesson's channel
    /// and closes with DialogResult.Yes once it is joined, or with Abort on a failure and Cancel
    /// when the teacher cancels, having left the channel. After Yes the form stays with the
    /// caller, which mutes, restores and ends the live through it.
    /// </summary>
    public class LiveForm : Form
    {
        /// <summary>
        /// The server call giving the live channel's app id and token (sent: uid, auth, version,
        /// lang, lessonid; read: data.app_id, data.token).
        /// </summary>
        private const string LIVE_INFO_URL = "/api/lesson/live_info";

        private Label tipLabel;
        private Button cancelBtn;
        private RainRtcEngine _engine = null;
        private string _channel;
        private string _userId;
        private string _token;
        // True while the dialog waits for the channel; the SDK's answers are taken only then.
        private volatile bool _waiting = false;

        public LiveForm()
        {
            LanguageHelper lh = Globals.ThisAddIn.LanguageHelperObj;
            tipLabel = new Label();
            tipLabel.Dock = DockStyle.Fill;
            tipLabel.TextAlign = ContentAlignment.MiddleCenter;
            tipLabel.Text = lh.GetMsgLableValue("liveconnecting");
            cancelBtn = new Button();
            cancelBtn.Text = lh.GetMsgLableValue("cancel");
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancelBtn.SetBounds(210, 8, 90, 28);
            Panel btnPanel = new Panel();
            btnPanel.Dock = DockStyle.Bottom;
            btnPanel.Height = 44;
            btnPanel.Controls.Add(cancelBtn);
            this.Controls.Add(tipLabel);
            this.Controls.Add(btnPanel);
            this.Text = RainData.Properties.Resources.startonlive;
            this.ClientSize = new Size(310, 130);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.CancelButton = cancelBtn;
            this.Shown += LiveForm_Shown;
            this.FormClosed += LiveForm_FormClosed;
        }

        /// <summary>
        /// True when live can start here: the live dialog is switched on, a signed-in teacher has
        /// an active lesson, the server gave the channel's app id, and the live SDK is installed
        /// (the engine's context throws NotSupportedException without it). The teacher is told
        /// why when it cannot.
        /// </summary>
        public bool CheckPermission()
        {
            if (!FuncStatus.ShowVLiveForm)
            {
                Globals.ThisAddIn.log("Live form is switched off.", Config.LogLevel.INFO);
                return false;
            }
            RainUser user = Globals.ThisAddIn.ActiveUser;
            RainLesson lesson = Globals.ThisAddIn.ActiveLesson;
            if (user == null || !user.IsLogined || lesson == null || lesson.ID <= 0)
            {
                Globals.ThisAddIn.log("Live needs a signed-in user with an active lesson.", Config.LogLevel.INFO);
                Tell("livenolesson", MessageBoxIcon.Information);
                return false;
            }
            JObject info = GetLiveInfo(user, lesson);
            string appId = info == null ? null : (string)info["app_id"];
            if (string.IsNullOrEmpty(appId))
            {
                Tell("livefailed", MessageBoxIcon.Error);
                return false;
            }
            try
            {
                // The SDK keeps the context window for the engine's life. ShowDialog destroys this
                // form's handle when the dialog closes, so the app's hidden main window, which
                // lasts as long as the program, is handed over instead.
                IntPtr context = new System.Windows.Interop.WindowInteropHelper(Globals.ThisAddIn.MainWindow).EnsureHandle();
                _engine = new RainAgoraRtcEngine(new RainAgoraRtcEngineContext(appId, context, AreaCode.Global));
            }
            catch (NotSupportedException ex)
            {
                Globals.ThisAddIn.log("Live SDK is missing. " + ex.Message, Config.LogLevel.WARN);
                Tell("livenosdk", MessageBoxIcon.Warning);
                return false;
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Create live engine failed. " + ex.Message, Config.LogLevel.ERROR);
                Tell("livefailed", MessageBoxIcon.Error);
                return false;
            }
            _engine.Joined += Engine_Joined;
            _engine.Error += Engine_Error;
            _channel = lesson.ID.ToString();
            _userId = user.UserId;
            _token = (string)info["token"];
            return true;
        }

        /// <summary>
        /// Leaves the channel and releases the engine. True when the channel was left, or when
        /// nothing was live.
        /// </summary>
        public bool CloseLive()
        {
            _waiting = false;
            if (_engine == null)
            {
                return true;
            }
            bool left = _engine.LeaveChannel();
            _engine.Dispose();
            _engine = null;
            Globals.ThisAddIn.log("Live closed. left=" + left, Config.LogLevel.INFO);
            return left;
        }

        /// <summary>
        /// Stops sending the teacher's microphone; true when the SDK took the call.
        /// </summary>
        public bool SetMute()
        {
            return MuteLocalAudio(true);
        }

        /// <summary>
        /// Sends the teacher's microphone again; true when the SDK took the call.
        /// </summary>
        public bool SetCurrentVolume()
        {
            return MuteLocalAudio(false);
        }

        private bool MuteLocalAudio(bool mute)
        {
            if (_engine == null || !_engine.IsJoined)
            {
                return false;
            }
            bool ok = _engine.MuteLocalAudio(mute);
            Globals.ThisAddIn.log("Live mute " + mute + ": " + ok, ok ? Config.LogLevel.INFO : Config.LogLevel.WARN);
            return ok;
        }

        /// <summary>
        /// The live channel's app id and token for the lesson (see LIVE_INFO_URL); null on a
        /// failure.
        /// </summary>
        private static JObject GetLiveInfo(RainUser user, RainLesson lesson)
        {
            CallRet ret = Utils.PostLesson(LIVE_INFO_URL, user, lesson.ID);
            JObject data = Utils.GetRetData(ret) as JObject;
            if (data == null)
            {
                Globals.ThisAddIn.log("Get live info failed. " + (ret == null ? "" : ret.StatusCode.ToString()), Config.LogLevel.WARN);
            }
            return data;
        }

        private void LiveForm_Shown(object sender, EventArgs e)
        {
            if (_engine == null)
            {
                this.DialogResult = DialogResult.Abort;
                return;
            }
            _waiting = true;
            Globals.ThisAddIn.log("Live joining channel " + _channel, Config.LogLevel.INFO);
            if (!_engine.JoinChannel(_channel, _userId, _token))
            {
                Globals.ThisAddIn.log("Live join refused.", Config.LogLevel.WARN);
                Fail();
            }
        }

        /// <summary>
        /// Any close but Yes leaves the channel, so a cancelled or failed dialog leaves nothing
        /// running.
        /// </summary>
        private void LiveForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _waiting = false;
            if (this.DialogResult != DialogResult.Yes)
            {
                CloseLive();
            }
        }

        // The engine's events come on the SDK's thread.
        private void Engine_Joined(object sender, EventArgs e)
        {
            OnUIThread(() =>
            {
                _waiting = false;
                Globals.ThisAddIn.log("Live joined channel " + _channel, Config.LogLevel.INFO);
                this.DialogResult = DialogResult.Yes;
            });
        }

        private void Engine_Error(int code, string message)
        {
            Globals.ThisAddIn.log("Live error " + code + ": " + message, Config.LogLevel.WARN);
            OnUIThread(Fail);
        }

        /// <summary>
        /// Runs the action on the form's thread if the dialog is still waiting for the channel,
        /// both now and when the action runs.
        /// </summary>
        private void OnUIThread(Action action)
        {
            if (!_waiting)
            {
                return;
            }
            try
            {
                this.BeginInvoke(new Action(() =>
                {
                    if (_waiting)
                    {
                        action();
                    }
                }));
            }
            catch (InvalidOperationException) { }
        }

        private void Fail()
        {
            _waiting = false;
            Tell("livefailed", MessageBoxIcon.Error);
            this.DialogResult = DialogResult.Abort;
        }

        private void Tell(string key, MessageBoxIcon icon)
        {
            MessageBox.Show(this.Visible ? this : null, Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue(key), RainData.Properties.Resources.startonlive, MessageBoxButtons.OK, icon);
        }
    }
}
