using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Conf;
using Rain.Data;
using Rain.Data.Lesson;

namespace RainClassroom
{
    /// <summary>
    /// The program's connection to the classroom server.
    ///
    /// WS mode: a WebSocket to Config.WS_HOST kept open by one thread, which reconnects with a
    /// growing delay (1 s up to 30 s) and on a lost connection shows the network notice
    /// (App.ShowMsgForm) until it is back. On every connect it logs in with the add-in's login
    /// message (SendLogin), or else with {op:"hello", role:"exe", userid, auth, lessonid}.
    /// Messages go out as JSON text; while there is no connection they are dropped.
    ///
    /// Bluetooth mode: the PC has no way to the server but through the add-in, which holds the
    /// Bluetooth link. Messages go to the active add-in as {op:"bluetoothsend", msg} (once it has
    /// logged in), and requests as {op:"bluetoothrequest", reply, result:"string"|"byte",
    /// request}, answered through AppServer.SendWait by a message with exemsgid = reply carrying
    /// result (text) or tempfilepath (a file with the bytes, which is read and deleted).
    ///
    /// Pushes from the server are JSON objects named by "op" (or "cmd", "type", "action",
    /// "intent", the keys the program's own messages use). Each goes to the App method of the
    /// same name in lower case, with its parameters as fields in lower case; one with a
    /// lessonid of another lesson is dropped, and a missing lessonid is the active lesson's:
    ///   loginsuccess {json, loginid}          LoginSuccess
    ///   logoutops                             LogoutOps
    ///   newdanmaku {danmu, id}                NewDanmaku
    ///   showdanmustill {lessonid, danmuid, danmu, msgid}   ShowDanmuStill
    ///   cleardanmaku                          ClearDanmaku
    ///   turnondanmu / turnoffdanmu            SetDanmuMenu and TurnOnDanmu(on, sendMessage false)
    ///   setdanmumenu {danmuon}                SetDanmuMenu
    ///   showrollcallready                     ShowRollCallReady
    ///   showrollcallstart {lessonid, msgid}   ShowRollCallStart
    ///   rollstop {lessonid, msgid, uid, dt}   RollStop (the student the server picked)
    ///   hiderollcall                          HideRollCall(false)
    ///   showpost {lessonid, postid, showprofile}           ShowPost
    ///   postsend {lessonid, postid, issend}                PostSend
    ///   hidepost                              HidePost(false)
    ///   showsubjquesreply {lessonid, spid, msgid, showprofile}   ShowSubjQuesReply
    ///   subjquesreplysend {lessonid, spid, issend}         SubjQuesReplySend
    ///   hidesubjreply                         HideSubjReply(false)
    ///   hidedanmu                             HideDanmu(false)
    ///   hideall                               HideAll(false)
    ///   showcolumnchart {problemid, showanswer}            ShowColumnChart
    ///   hidecolumnchart                       HideColumnChart
    ///   showquizresult {quizid}               ShowQuizResult
    ///   hidequizresult                        HideQuizResult
    ///   quizsended {quiz: QuizNew}            QuizSended
    ///   quizfinished {quizid}                 QuizFinished
    ///   showanswer {show}                     ShowAnswer
    ///   showprofile {show}                    ShowProfile
    ///   showqrcode {qrcode}                   ShowQRCode
    ///   showqrcodezoom {showzoombtn}          ShowQRCodeZoom
    ///   hideqrcodezoom                        HideQRCodeZoom
    ///   setproblemtime {issend, endtime, starttime}        SetProblemTime
    ///   launchpresentation                    LaunchPresentation
    ///   hidentwin                             HideNTWin
    ///   showmsgform {msg, btntxt, closetext, seccount}     ShowMsgForm
    ///   speedtest {msgid}                     SpeedTest(msgid, time received), which answers
    ///   dotouchitem {msgid, shape}            DoTouchItem, answered {op, reply, result}
    ///   getstatuscode {msgid, type}           GetStatusCode, answered {op, reply, type, code}
    ///   signinlist / calledlist {lessonid, start, total, students}   the lesson's SignInList
    /// </summary>
    internal class RainMessager
    {
        private const int CONNECT_TIMEOUT = 15000;
        private const int SEND_TIMEOUT = 15000;
        private const int RETRY_MIN_DELAY = 1000;
        private const int RETRY_MAX_DELAY = 30000;
        private const int RECEIVE_BUFFER = 8192;
        private const int BLUETOOTH_TIMEOUT = 15000;

        private readonly object _sendLocker = new object();
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private ClientWebSocket _socket;
        private Thread _connectionThread;
        private int _generation;
        private int _retryDelay = RETRY_MIN_DELAY;
        private string _loginMessage;
        private bool _bluetoothLogined;
        private bool _netMsgShown;

        internal RainMessager(bool isBluetooth)
        {
            IsBluetooth = isBluetooth;
        }

        internal bool IsBluetooth { get; private set; }

        /// <summary>
        /// Whether the PC has a network at all.
        /// </summary>
        internal bool IsNetworkOK
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// Whether the connection thread holds an open WebSocket; not while it waits between
        /// attempts.
        /// </summary>
        internal bool ConnectionThreadIsAlive
        {
            get
            {
                Thread thread = _connectionThread;
                ClientWebSocket socket = _socket;
                return thread != null && thread.IsAlive && socket != null && socket.State == WebSocketState.Open;
            }
        }

        /// <summary>
        /// Bluetooth mode closes the WebSocket; logined says whether the add-in's Bluetooth link
        /// has logged in, so that messages may go through it.
        /// </summary>
        internal void SetBluetooth(bool bluetooth, bool logined = false)
        {
            if (bluetooth && !IsBluetooth)
            {
                CloseConnection();
            }
            IsBluetooth = bluetooth;
            _bluetoothLogined = bluetooth && logined;
        }

        /// <summary>
        /// Starts the connection thread; with one running, logs in again for the current user.
        /// </summary>
        internal void initConnection()
        {
            if (IsBluetooth)
            {
                return;
            }
            if (ConnectionThreadIsAlive)
            {
                SendHello();
                return;
            }
            int generation = Interlocked.Increment(ref _generation);
            _retryDelay = RETRY_MIN_DELAY;
            _connectionThread = new Thread(() => ConnectionLoop(generation)) { IsBackground = true, Name = "RainMessager" };
            _connectionThread.Start();
        }

        /// <summary>
        /// Connects again now.
        /// </summary>
        internal void Reconnect()
        {
            if (IsBluetooth)
            {
                return;
            }
            if (!ConnectionThreadIsAlive)
            {
                initConnection();
                return;
            }
            _retryDelay = RETRY_MIN_DELAY;
            AbortSocket(_socket);
            _wakeUp.Set();
        }

        internal void CloseConnection()
        {
            Interlocked.Increment(ref _generation);
            _connectionThread = null;
            _wakeUp.Set();
            ClientWebSocket socket = _socket;
            _socket = null;
            if (socket != null)
            {
                try
                {
                    // On a pool thread, so that a caller on the UI thread never waits for itself.
                    Task.Run(() => socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).Wait(2000);
                }
                catch { }
                AbortSocket(socket);
            }
            if (_netMsgShown)
            {
                _netMsgShown = false;
                Globals.ThisAddIn.HideMsgForm();
            }
        }

        /// <summary>
        /// Forgets the login of the user who left.
        /// </summary>
        internal void ClearData()
        {
            _loginMessage = null;
        }

        /// <summary>
        /// Keeps the add-in's login message to log in with on every connect, and logs in with it
        /// now if connected.
        /// </summary>
        internal void SendLogin(string rawJson)
        {
            _loginMessage = rawJson;
            if (!IsBluetooth)
            {
                SendText(rawJson);
            }
        }

        internal void Send(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string text = JsonConvert.SerializeObject(obj);
            if (IsBluetooth)
            {
                if (_bluetoothLogined)
                {
                    Globals.ThisAddIn.SendToActiveClient(new { op = "bluetoothsend", msg = text });
                }
                else
                {
                    Globals.ThisAddIn.log("Bluetooth not logged in, message dropped: " + Short(text), Config.LogLevel.WARN);
                }
                return;
            }
            if (!SendText(text))
            {
                Globals.ThisAddIn.log("Not connected, message dropped: " + Short(text), Config.LogLevel.WARN);
            }
        }

        /// <summary>
        /// A request through the add-in's Bluetooth link whose answer is text; "" when none came.
        /// </summary>
        internal string SendStringMessage(object req)
        {
            JObject reply = Request(req, "string");
            if (reply == null || reply["result"] == null)
            {
                return "";
            }
            return reply["result"].Type == JTokenType.String ? (string)reply["result"] : reply["result"].ToString(Formatting.None);
        }

        /// <summary>
        /// A request through the add-in's Bluetooth link whose answer is data; null when none came.
        /// </summary>
        internal byte[] SendByteMessage(object req)
        {
            JObject reply = Request(req, "byte");
            string file = reply == null ? null : (string)reply["tempfilepath"];
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }
            try
            {
                return File.ReadAllBytes(file);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Read bluetooth data failed. " + ex.Message, Config.LogLevel.ERROR);
                return null;
            }
            finally
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }

        private JObject Request(object req, string resultType)
        {
            int msgid = RainProtocol.NewMsgID();
            JObject request = JObject.FromObject(req);
            int timeout = BLUETOOTH_TIMEOUT;
            if (request["timeout"] != null && request["timeout"].Type == JTokenType.Integer)
            {
                timeout += (int)request["timeout"];
            }
            string res = Globals.ThisAddIn.AddinsServer.SendWait(msgid, Globals.ThisAddIn.ActiveAddin, new
            {
                op = "bluetoothrequest",
                reply = msgid,
                result = resultType,
                request = request
            }, timeout);
            if (string.IsNullOrEmpty(res))
            {
                Globals.ThisAddIn.log("No answer through bluetooth for " + msgid, Config.LogLevel.WARN);
                return null;
            }
            try
            {
                return JObject.Parse(res);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Bad answer through bluetooth. " + ex.Message, Config.LogLevel.ERROR);
                return null;
            }
        }

        #region WebSocket
        private void ConnectionLoop(int generation)
        {
            while (generation == _generation)
            {
                ClientWebSocket socket = new ClientWebSocket();
                try
                {
                    Globals.ThisAddIn.log("Connect to server " + Config.WS_HOST, Config.LogLevel.INFO);
                    using (CancellationTokenSource cts = new CancellationTokenSource(CONNECT_TIMEOUT))
                    {
                        socket.ConnectAsync(new Uri(Config.WS_HOST), cts.Token).Wait();
                    }
                    if (generation != _generation)
                    {
                        break;
                    }
                    _socket = socket;
                    _retryDelay = RETRY_MIN_DELAY;
                    Globals.ThisAddIn.log("Connected to server", Config.LogLevel.INFO);
                    if (_netMsgShown)
                    {
                        _netMsgShown = false;
                        Globals.ThisAddIn.HideMsgForm();
                    }
                    SendHello();
                    Globals.ThisAddIn.Broadcast(new { op = "connectserver", role = "exe", connected = true });
                    ReceiveLoop(socket, generation);
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Connection to server failed. " + (ex.InnerException ?? ex).Message, Config.LogLevel.WARN);
                }
                finally
                {
                    if (_socket == socket)
                    {
                        _socket = null;
                    }
                    AbortSocket(socket);
                    socket.Dispose();
                }
                if (generation != _generation)
                {
                    break;
                }
                ConnectionLost();
                _wakeUp.WaitOne(_retryDelay);
                _retryDelay = Math.Min(_retryDelay * 2, RETRY_MAX_DELAY);
            }
            Globals.ThisAddIn.log("Connection thread ends", Config.LogLevel.INFO);
        }

        private void ReceiveLoop(ClientWebSocket socket, int generation)
        {
            byte[] buffer = new byte[RECEIVE_BUFFER];
            using (MemoryStream message = new MemoryStream())
            {
                while (socket.State == WebSocketState.Open && generation == _generation)
                {
                    WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Globals.ThisAddIn.log("Server closed the connection. " + result.CloseStatusDescription, Config.LogLevel.WARN);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            Dispatch(Encoding.UTF8.GetString(message.ToArray()));
                        }
                        message.SetLength(0);
                    }
                }
            }
        }

        private bool SendText(string text)
        {
            ClientWebSocket socket = _socket;
            if (string.IsNullOrEmpty(text) || socket == null || socket.State != WebSocketState.Open)
            {
                return false;
            }
            lock (_sendLocker)
            {
                try
                {
                    // On a pool thread, so that a caller on the UI thread never waits for itself.
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    if (!Task.Run(() => socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None)).Wait(SEND_TIMEOUT))
                    {
                        throw new TimeoutException("Send timed out.");
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Send to server failed. " + (ex.InnerException ?? ex).Message, Config.LogLevel.ERROR);
                    AbortSocket(socket);
                    return false;
                }
            }
        }

        /// <summary>
        /// Logs in on the connection: with the add-in's login message, else as the signed-in user.
        /// </summary>
        private void SendHello()
        {
            string login = _loginMessage;
            if (!string.IsNullOrEmpty(login))
            {
                SendText(login);
                return;
            }
            RainUser user = Globals.ThisAddIn.ActiveUser;
            if (user != null && user.IsLogined)
            {
                var lesson = Globals.ThisAddIn.ActiveLesson;
                SendText(JsonConvert.SerializeObject(new { op = "hello", role = "exe", userid = user.UserID, auth = user.Auth, lessonid = lesson != null ? lesson.ID : 0 }));
            }
        }

        /// <summary>
        /// Tells the add-ins, and the teacher once per outage while signed in.
        /// </summary>
        private void ConnectionLost()
        {
            try
            {
                Globals.ThisAddIn.Broadcast(new { op = "connectserver", role = "exe", connected = false });
                Rain.LanguageHelper lh = Globals.ThisAddIn.LanguageHelperObj;
                if (!_netMsgShown && lh != null && Globals.ThisAddIn.IsLogin)
                {
                    _netMsgShown = true;
                    Globals.ThisAddIn.ShowMsgForm(lh.GetMsgLableValue("netbroken"), lh.GetMsgLableValue("reconnect"), lh.GetMsgLableValue("close"));
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Report lost connection failed. " + ex.Message, Config.LogLevel.WARN);
            }
        }

        private static void AbortSocket(ClientWebSocket socket)
        {
            if (socket != null)
            {
                try
                {
                    socket.Abort();
                }
                catch { }
            }
        }

        private static string Short(string text)
        {
            return text.Length > 40 ? text.Substring(0, 32) + "..." : text;
        }
        #endregion

        #region Pushes
        private static readonly string[] NameKeys = new string[] { "op", "cmd", "type", "action", "intent" };

        /// <summary>
        /// Hands one server message to the App method it names (see the table above).
        /// </summary>
        internal void Dispatch(string text)
        {
            JObject j;
            try
            {
                j = JObject.Parse(text);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Bad message from server. " + ex.Message + " " + Short(text), Config.LogLevel.WARN);
                return;
            }
            string name = null;
            foreach (string key in NameKeys)
            {
                if (j[key] != null && j[key].Type == JTokenType.String)
                {
                    name = ((string)j[key]).ToLowerInvariant();
                    break;
                }
            }
            if (name == null)
            {
                return;
            }
            App app = Globals.ThisAddIn;
            int lessonid = Int(j, "lessonid", -1);
            if (lessonid > 0 && (app.ActiveLesson == null || app.ActiveLesson.ID != lessonid))
            {
                Globals.ThisAddIn.log("Message for another lesson dropped: " + name, Config.LogLevel.DEBUG);
                return;
            }
            if (lessonid <= 0 && app.ActiveLesson != null)
            {
                lessonid = app.ActiveLesson.ID;
            }
            Globals.ThisAddIn.log("Message from server: " + name, Config.LogLevel.DEBUG);
            try
            {
                switch (name)
                {
                    case "loginsuccess":
                        app.LoginSuccess(j["json"] != null && j["json"].Type == JTokenType.Object ? j["json"].ToString(Formatting.None) : (string)j["json"], (string)j["loginid"]);
                        break;
                    case "logoutops":
                        app.LogoutOps();
                        break;
                    case "newdanmaku":
                        app.NewDanmaku((string)j["danmu"], Int(j, "id", -1));
                        break;
                    case "showdanmustill":
                        app.ShowDanmuStill(lessonid, Int(j, "danmuid", -1), (string)j["danmu"], Int(j, "msgid", -1));
                        break;
                    case "cleardanmaku":
                        app.ClearDanmaku();
                        break;
                    case "turnondanmu":
                    case "turnoffdanmu":
                        {
                            bool on = Bool(j, "danmuon", name == "turnondanmu");
                            app.SetDanmuMenu(on);
                            app.TurnOnDanmu(on, false);
                            break;
                        }
                    case "setdanmumenu":
                        app.SetDanmuMenu(Bool(j, "danmuon", false));
                        break;
                    case "showrollcallready":
                        app.ShowRollCallReady();
                        break;
                    case "showrollcallstart":
                        app.ShowRollCallStart(lessonid, NullableInt(j, "msgid"));
                        break;
                    case "rollstop":
                        app.RollStop(lessonid, NullableInt(j, "msgid"), Int(j, "uid", -1), j["dt"] != null ? (long)j["dt"] : 0);
                        break;
                    case "hiderollcall":
                        app.HideRollCall(false);
                        break;
                    case "showpost":
                        app.ShowPost(lessonid, Int(j, "postid", -1), Bool(j, "showprofile", false));
                        break;
                    case "postsend":
                        app.PostSend(lessonid, Int(j, "postid", -1), Bool(j, "issend", true));
                        break;
                    case "hidepost":
                        app.HidePost(false);
                        break;
                    case "showsubjquesreply":
                        app.ShowSubjQuesReply(lessonid, Int(j, "spid", -1), Int(j, "msgid", -1), Bool(j, "showprofile", false));
                        break;
                    case "subjquesreplysend":
                        app.SubjQuesReplySend(lessonid, Int(j, "spid", -1), Bool(j, "issend", true));
                        break;
                    case "hidesubjreply":
                        app.HideSubjReply(false);
                        break;
                    case "hidedanmu":
                        app.HideDanmu(false);
                        break;
                    case "hideall":
                        app.HideAll(false);
                        break;
                    case "showcolumnchart":
                        app.ShowColumnChart(Int(j, "problemid", -1), Bool(j, "showanswer", false));
                        break;
                    case "hidecolumnchart":
                        app.HideColumnChart();
                        break;
                    case "showquizresult":
                        app.ShowQuizResult(Int(j, "quizid", -1));
                        break;
                    case "hidequizresult":
                        app.HideQuizResult();
                        break;
                    case "quizsended":
                        app.QuizSended((j["quiz"] ?? j).ToObject<Rain.QuizNew>());
                        break;
                    case "quizfinished":
                        app.QuizFinished(Int(j, "quizid", -1));
                        break;
                    case "showanswer":
                        app.ShowAnswer(Bool(j, "show", true));
                        break;
                    case "showprofile":
                        app.ShowProfile(Bool(j, "show", true));
                        break;
                    case "showqrcode":
                        app.ShowQRCode(Int(j, "qrcode", 99));
                        break;
                    case "showqrcodezoom":
                        app.ShowQRCodeZoom(Bool(j, "showzoombtn", true));
                        break;
                    case "hideqrcodezoom":
                        app.HideQRCodeZoom();
                        break;
                    case "setproblemtime":
                        app.SetProblemTime(Bool(j, "issend", true), (DateTime?)j["endtime"], (DateTime?)j["starttime"]);
                        break;
                    case "launchpresentation":
                        app.LaunchPresentation();
                        break;
                    case "hidentwin":
                        app.HideNTWin();
                        break;
                    case "showmsgform":
                        app.ShowMsgForm((string)j["msg"], (string)j["btntxt"], (string)j["closetext"], Int(j, "seccount", 0));
                        break;
                    case "speedtest":
                        app.SpeedTest((string)j["msgid"], Utils.GetTimeStemp(DateTime.UtcNow).ToString());
                        break;
                    case "dotouchitem":
                        {
                            string result = app.DoTouchItem(j["shape"].ToObject<ShapeBase>());
                            Send(new { op = "dotouchitem", reply = (string)j["msgid"], result = result });
                            break;
                        }
                    case "getstatuscode":
                        {
                            string type = (string)j["type"];
                            Send(new { op = "getstatuscode", reply = (string)j["msgid"], type = type, code = app.GetStatusCode(type) });
                            break;
                        }
                    case "signinlist":
                        app.Participations?.SetSignInList(lessonid, Int(j, "start", 0), Int(j, "total", 0), Students(j));
                        break;
                    case "calledlist":
                        app.Participations?.SetCalledList(lessonid, Int(j, "start", 0), Int(j, "total", 0), Students(j));
                        break;
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Handle message from server failed. " + name + " " + ex.ToString(), Config.LogLevel.ERROR);
            }
        }

        private static int Int(JObject j, string key, int def)
        {
            int? value = NullableInt(j, key);
            return value.HasValue ? value.Value : def;
        }

        private static int? NullableInt(JObject j, string key)
        {
            JToken token = j[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return (int)token;
        }

        private static bool Bool(JObject j, string key, bool def)
        {
            JToken token = j[key];
            return token == null || token.Type == JTokenType.Null ? def : (bool)token;
        }

        private static List<StudentInfo> Students(JObject j)
        {
            return j["students"] is JArray ? j["students"].ToObject<List<StudentInfo>>() : new List<StudentInfo>();
        }
        #endregion
    }
}
