/*
 * Runs a TCP server on the IPv4 loopback address for a separately started helper process. It turns
 * the JSON messages from that helper into drawing, stroke uploads, button actions, device
 * bookkeeping and whiteboard show or hide calls on a DanmakuCurtain. Initialize binds the first
 * usable port and starts the accept loop, then launches the helper. Each accepted connection gets
 * a receiver thread that appends raw strings to _msgPool, and a processing thread started on
 * demand reads them in order. Touch points go through ProcessTDU into the per-id caches pointsDic
 * and stsDic, which SendStroke uploads on pen up or on a 200 ms timer. ApplySettings sends
 * settings back through Send, and Dispose or CloseServer stops the threads, timers and sockets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using Rain.Data;
using RainUtils;
using Rain;
using System.Windows.Ink;
using Rain.Conf;
using Newtonsoft.Json;

namespace RainClassroom.Pot
{
    public class PotServer : IDisposable
    {
        /// <summary>
        /// Used by Send to turn each chunk of a message into bytes before writing it to the socket.
        /// </summary>
        internal static Encoding ENCODING = Encoding.UTF8;
        /// <summary>
        /// Initialize tries these ports in array order and keeps the first one on which both Bind
        /// and Listen succeed.
        /// </summary>
        internal static int[] PotServerPorts = new int[] { 3420, 8343, 23913 };


        /// <summary>
        /// When true, a pen down or move for a new touch id starts a stroke only if pointsDic is
        /// empty, so a second touch made while another stroke is open is dropped.
        /// </summary>
        internal static bool IgnoreMultiInput = true;
        private static int LISTEN_BACKLOG = 5;
        /// <summary>
        /// Process id returned by PotHelper.StartPotExe. The initial -1 makes InitPotClient start
        /// the helper on the first call.
        /// </summary>
        private int _potProcID = -1;

        #region PotServer Message Class


        /// <summary>
        /// Target for JsonConvert.PopulateObject on a touch upload message. Of its members only
        /// args is read, and ProcessRemote drops the message when args is null or has no frames.
        /// </summary>
        internal class PotPoints
        {
            public string ver { get; set; }
            public int mtype { get; set; }
            public string mname { get; set; }
            public string seq { get; set; }
            public long ts { get; set; }
            public TDPData args { get; set; }
        }
        public class TDPData
        {
            public TDP data { get; set; }
        }

        /// <summary>
        /// Payload handed to _dc.DrawStrokes. Every instance built in this file carries exactly two
        /// points, the start and the end of one segment, plus the device size needed to map them.
        /// </summary>
        public class DrawData
        {
            public double dev_width { get; set; }
            public double dev_height { get; set; }
            public List<TDU> data_points { get; set; }
        }

        /// <summary>
        /// dev_width and dev_height are copied into the server fields of the same names for each
        /// message. frames is walked frame by frame and item by item, in array order.
        /// </summary>
        public  class TDP
        {
            public int len_unit { get; set; }
            public double dev_width { get; set; }
            public double dev_height { get; set; }
            public TDU[][] frames { get; set; }
        }
        /// <summary>
        /// ts is read with new DateTime(ts), so it counts 100 ns ticks. A gap of 5000000 is
        /// therefore half a second. t selects write (0) or erase (1) in SendStroke, and a change of
        /// t ends a stroke in ProcessTDU.
        /// </summary>
        public class TDU
        {
            public int t { get; set; }
            public long ts { get; set; }
            public TP pt { get; set; }
        }
        /// <summary>
        /// id groups points into strokes. x and y are in device units and are scaled to the canvas
        /// in ProcessTDU. Only w is read, and it is used for both the width and the height of a
        /// StrokePoint. s is 0, 1 or 2 for up, down and move.
        /// </summary>
        public class TP
        {
            public int id { get; set; }
            public double x { get; set; }
            public double y { get; set; }
            public double w { get; set; }   //width
            public double h { get; set; }   //height
            public int s { get; set; }
        }

        /// <summary>
        /// Target for PopulateObject on device connected or disconnected messages. The handler uses
        /// only mname and args.
        /// </summary>
        public class PotDeviceMsg
        {
            public string ver { get; set; }
            public long ts { get; set; }
            public string seq { get; set; }
            public string mname { get; set; }
            public PotDevice args { get; set; }
        }

        public class PotDevice
        {
            public int devicenumber { get; set; }
            public string serialnumber { get; set; }

            /// <summary>
            /// Stays null until IsConnected is assigned. Until then the getter reports a device as
            /// connected whenever serialnumber is non-empty.
            /// </summary>
            private bool? _isConnected;
            [JsonIgnore]
            public bool IsConnected
            {
                get
                {
                    // For example, a device deserialized with a non-empty serial number and never
                    // assigned reads as connected. Once assigned false, it reads false whatever
                    // its serial number.
                    return _isConnected ?? !string.IsNullOrEmpty(serialnumber);
                }
                set
                {
                    _isConnected = value;
                }
            }
            [JsonIgnore]
            public bool? IsRain;
        }
        /// <summary>
        /// Static and keyed by serial number. Initialize clears it, and so does every newly
        /// accepted connection, so it only lists devices reported on the current connection.
        /// </summary>
        internal static Dictionary<string, PotDevice> PotDevices = new Dictionary<string, PotDevice>();
        #endregion
        #region Pot Variable ans functions
        public const int GENERAL = 0;
        public const int RAIN = 1;
        /// <summary>
        /// Raw JSON strings appended by ReceiveMessage and read by ProcessRemote at index _msgSeek.
        /// The same list is the monitor object for Wait and PulseAll between those two threads.
        /// </summary>
        private List<string> _msgPool = new List<string>();
        /// <summary>
        /// Accept loop thread. CloseServer sets this to null, and ListenClientConnect treats that
        /// as its signal to stop.
        /// </summary>
        private Thread _listenThread;
        private Socket _serverSocket;
        /// <summary>
        /// The single current client. Accepting a new connection closes this one first, so at most
        /// one helper is served at a time.
        /// </summary>
        private Socket _clientSocket;
        private Thread _receiver;
        private byte[] _buffer;

        /// <summary>
        /// Remote endpoint text of the current connection, or null when there is none. Each
        /// receiver compares its own endpoint against this to tell whether it still owns the
        /// connection.
        /// </summary>
        private string _curEndPoint;
        private DanmakuCurtain _dc;
        /// <summary>
        /// True while the accept loop is running. It is cleared only after that loop has exited.
        /// </summary>
        internal bool ServerWorking;
        public const int POTBTNCONFIG_INDEX = 0;
        private const string PAINT_PROC_NAME = "UIPaint";

        private const string MSGNAME_TOUCHDATA = "BOARD/TOUCHDATA/UPLOAD";
        private const string MSGNAME_BTNEVENT = "BOARD/BUTTON/EVENT";
        private const string MSGNAME_CLOSE = "BOARD/APPLICATION/CLOSE";
        private const string MSGNAME_SHOW = "BOARD/APPLICATION/SHOW";
        private const string MSGNAME_HIDE = "BOARD/APPLICATION/HIDE";
        private const string MSGNAME_SETTINGS = "BOARD/APPLICATION/SETTINGS";
        private const string MSGNAME_DEVICECONNECTED = "BOARD/DEVICE/CONNECTED";
        private const string MSGNAME_DEVICEDISCONNECTED = "BOARD/DEVICE/DISCONNECTED";
        /// <summary>
        /// Both timers are created stopped, with due time and period set to Timeout.Infinite.
        /// ProcessTDU starts the upload timer on the first accepted point.
        /// </summary>
        public PotServer(DanmakuCurtain dc)
        {
            this._dc = dc;
            _uploadTimer = new Timer(UploadTimer_Ticks, null, Timeout.Infinite, Timeout.Infinite);
            _uploadTimerStarted = false;
            _processPointsTimer = new Timer(ProcessPoints, null, Timeout.Infinite, Timeout.Infinite);
            _pendingPoints = new List<TDU>();
        }

        internal const int TRIALPERIOD = 30;
        /// <summary>
        /// Returns false without starting any thread when no port in PotServerPorts could be bound
        /// and listened on. Otherwise it starts the accept loop, then starts the helper.
        /// </summary>
        public bool Initialize()
        {
            PotDevices.Clear();
            // The socket is bound to IPv4 loopback only, so only processes on the same machine can
            // connect.
            IPAddress ip = IPAddress.Loopback;
            _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // i is declared outside the loop so that it survives the loop. A break leaves it below
            // the array length, while exhausting every port leaves it equal to the length.
            int i = 0;
            for (; i < PotServerPorts.Length; i++)
            {
                try
                {
                    Globals.ThisAddIn.log(string.Format("Pot Server Socket Bind {0}:{1}", ip.ToString(), PotServerPorts[i]), Config.LogLevel.INFO);
                    _serverSocket.Bind(new IPEndPoint(ip, PotServerPorts[i]));
                    // Any failure logs a warning and moves on to the next port in the list.
                    if (!_serverSocket.IsBound)
                    {
                        Globals.ThisAddIn.log(string.Format("IsBound = false. {0}:{1}", ip.ToString(), PotServerPorts[i]), Config.LogLevel.WARN);
                        continue;
                    }
                    Globals.ThisAddIn.log("Pot Bind Local EndPoint: " + _serverSocket.LocalEndPoint, Config.LogLevel.INFO);
                }
                catch
                {
                    Globals.ThisAddIn.log(string.Format("Pot Bind Failed. {0}:{1}", ip.ToString(), PotServerPorts[i]), Config.LogLevel.WARN);
                    continue;
                }
                try
                {
                    Globals.ThisAddIn.log("Pot Server Socket Listen", Config.LogLevel.DEBUG);
                    _serverSocket.Listen(LISTEN_BACKLOG);
                }
                catch (Exception exc)
                {
                    Globals.ThisAddIn.log(string.Format("Pot Listen Failed. {0}:{1}", ip.ToString(), PotServerPorts[i]), Config.LogLevel.WARN);
                    Globals.ThisAddIn.log(exc.ToString(), Config.LogLevel.INFO);
                    continue;
                }
                // This is reached only after both Bind and Listen have succeeded on the current
                // port.
                break;
            }
            // Every port failed, so the method returns without starting the accept thread or the
            // helper.
            if (i >= PotServerPorts.Length)
            {
                Globals.ThisAddIn.log("Pot quits for no port could be used.", Config.LogLevel.ERROR);
                return false;
            }
            // A background thread, so it does not keep the process alive on exit.
            _listenThread = new Thread(ListenClientConnect);
            _listenThread.IsBackground = true;
            _listenThread.Start();
            // Listen has already been called, so a connect attempt by the helper started next
            // lands in the backlog even before Accept runs.
            Thread.Sleep(100);
            InitPotClient();
            return true;
        }

        /// <summary>
        /// This pairs each entry in _pendingPoints with the next one. A segment is drawn only when
        /// both have the same id. Entries are removed as they are handled.
        /// </summary>
        private void ProcessPoints(object state)
        {
            // The loop works on a snapshot so removals from _pendingPoints do not shift its
            // indexes. The last entry has no successor and stays. Example: A(id 1, s 1), B(id 1, s
            // 2), C(id 2, s 2). At i 0 the ids match, so A to B is drawn and A removed. At i 1
            // they differ, so C is removed.
            List<TDU> existedItems = new List<TDU>(_pendingPoints);
            for (int i = 0; i < existedItems.Count - 1; i++)
            {
                DrawData dd = new DrawData();
                dd.dev_width = dev_width;
                dd.dev_height = dev_height;
                switch (existedItems[i].pt.s)
                {
                    // A pen-up entry is removed without drawing. Entries whose s is not 0, 1 or 2
                    // match no case and stay in the list.
                    case 0:
                        _pendingPoints.Remove(existedItems[i]);
                        break;
                    case 1:
                    case 2:
                        if (existedItems[i].pt.id == existedItems[i + 1].pt.id)
                        {
                            List<TDU> ed = new List<TDU>();
                            ed.Add(existedItems[i]);
                            ed.Add(existedItems[i + 1]);
                            _pendingPoints.Remove(existedItems[i]);
                            dd.data_points = ed;
                            // Invoke blocks this timer thread until the UI thread has drawn the
                            // segment. Any exception from the drawing is swallowed.
                            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    _dc.DrawStrokes(dd, true);
                                }
                                catch { }
                            }));
                        }
                        else
                        {
                            _pendingPoints.Remove(existedItems[i + 1]);
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Start or restart or nothing, determines by now.
        /// </summary>
        internal void InitPotClient()
        {
            // The helper is started when no process id was recorded, when that process is gone, or
            // when no connection is current. KillProc is called with PAINT_PROC_NAME first, and
            // the new id from StartPotExe replaces _potProcID. Otherwise nothing happens.
            if (_potProcID <= 0 || !ProcUtils.HasProc(_potProcID) || _curEndPoint == null)
            {
                ProcUtils.KillProc(PAINT_PROC_NAME, -1);
                _potProcID = PotHelper.StartPotExe();
            }
        }

        /// <summary>
        /// -1 means not set, and ApplySettings skips negative values. The three fields are static
        /// and shared by every instance.
        /// </summary>
        internal static int PotBtnType = -1;
        internal static int PotFrameAngle = -1;
        internal static int PotEraserThreshold = -1;
        /// <summary>
        /// These hold the values last sent to the helper. ApplySettings sends a setting only when
        /// it differs from its field here, and sets all three to -1 after a failed send.
        /// </summary>
        internal static int PotBtnType_client = 1;
        internal static int PotFrameAngle_client = 2;
        internal static int PotEraserThreshold_client = 12;


        /// <summary>
        ///   LOOP: WaitForConnection
        /// </summary>
        private void ListenClientConnect()
        {
            // The loop ends only when _serverSocket or _listenThread becomes null, which
            // CloseServer does, or when an exception escapes to the outer catch.
            ServerWorking = true;
            try
            {
                while (true)
                {
                    if (_serverSocket == null) break;
                    Globals.ThisAddIn.log("Try Pot Socket Accept", Config.LogLevel.DEBUG);
                    Socket clientSocket = null;
                    try
                    {
                        // Accept blocks. It throws once the listening socket is closed, and that
                        // failure is turned into a null client.
                        clientSocket = _serverSocket.Accept();
                    }
                    catch
                    {
                        clientSocket = null;
                    }
                    // Checked after Accept returns, so a server closed while waiting exits here
                    // instead of adopting a connection.
                    if (_listenThread == null || _serverSocket == null) break;
                    Globals.ThisAddIn.log("Pot Socket Accepted", Config.LogLevel.DEBUG);
                    if (clientSocket != null)
                    {
                        // A new client replaces the old one. Passing true aborts the old receiver
                        // thread so it cannot keep reading the closed socket.
                        if (_clientSocket != null)
                        {
                            CloseCurConnect(true);
                            _clientSocket = null;
                        }
                        // Device entries and unread messages belong to the previous connection and
                        // are discarded. The pool is cleared under its lock so that ProcessRemote
                        // never reads it halfway through the clear.
                        PotDevices.Clear();
                        lock (_msgPool)
                        {
                            _msgPool.Clear();
                            _msgSeek = 0;
                        }
                        Thread receiver = new Thread(ReceiveMessage);
                        string _endPoint = clientSocket.RemoteEndPoint.ToString();
                        Globals.ThisAddIn.log(string.Format("Pot Socket Accept {0}", _endPoint), Config.LogLevel.INFO);
                        // _curEndPoint is set before the receiver starts. The receiver's first
                        // comparison against it therefore succeeds instead of ending the thread at
                        // once.
                        _clientSocket = clientSocket;
                        _buffer = new byte[Rain.Data.Utils.BUFFERLENGTH];
                        _receiver = receiver;
                        _curEndPoint = _endPoint;
                        receiver.Start(clientSocket);
                        // Marks the board ready only after the receiver is running. A failed
                        // Accept marks it not ready and the loop tries again.
                        MarkPotReady(true);
                        Globals.ThisAddIn.log("Start to receive Pot data", Config.LogLevel.DEBUG);
                    }
                    else
                    {
                        MarkPotReady(false);
                    }
                }
            }
            catch
            {
            }
            ServerWorking = false;
        }

        /// <summary>
        /// Sets BoardChecked through Dispatcher.Invoke, so the calling thread waits for the UI
        /// thread. Any exception from the view model is ignored.
        /// </summary>
        private void MarkPotReady(bool ready)
        {
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    _dc.BSVM.BoardChecked = ready;
                }
                catch
                {
                }
            }));
        }


        /// <summary>
        ///  Send string cmd to PotClient
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private bool Send(Socket socket, string cmd)
        {
            // Returns true only when every chunk was written. A null or disconnected socket
            // returns false after a warning, and an exception during the send also closes the
            // current connection.
            bool result = false;
            if (socket != null && socket.Connected)
            {
                Globals.ThisAddIn.log(string.Format("Try send data to Pot({0}): {1}", socket.RemoteEndPoint, cmd), Config.LogLevel.INFO);
                string s_msg = null;
                // Only the log text is shortened, and the sent data is not. A 50-character command
                // is logged as its first 32 characters plus "...", while one of 40 characters or
                // fewer is logged whole.
                if (cmd.Length > 40)
                {
                    s_msg = cmd.Substring(0, 32) + "...";
                }
                else
                {
                    s_msg = cmd;
                }
                // Each socket gets its own lock object, created on first use. Concurrent callers
                // on the same socket then write their chunk sequences one after the other instead
                // of interleaving them.
                if (!sendLockers.ContainsKey(socket) || sendLockers[socket] == null)
                {
                    sendLockers[socket] = new object();
                }
                object locker = sendLockers[socket];
                try
                {
                    lock (locker)
                    {
                        // Checked again inside the lock because the connection may have closed
                        // while waiting for it.
                        if (socket != null && socket.Connected)
                        {
                            Globals.ThisAddIn.log("Sending data to Pot: " + s_msg, Config.LogLevel.INFO);
                            List<char> items = new List<char>(cmd);
                            int beginIndex = 0;
                            int length = items.Count;
                            // beginIndex counts the characters already sent, and the loop ends
                            // when it reaches the total length. Example: 1200 characters go out as
                            // chunks of 512, 512 and 176. An empty command sends nothing and still
                            // returns true.
                            while (beginIndex != length)
                            {
                                int count = items.Count >= 512 ? 512 : items.Count;
                                List<char> send_items = items.Take(count).ToList();
                                beginIndex += count;
                                items = items.Skip(count).ToList();
                                socket.Send(ENCODING.GetBytes(new string(send_items.ToArray())));
                            }
                            result = true;
                        }
                    }
                    if (result)
                    {
                        Globals.ThisAddIn.log("Sent to Pot: " + s_msg, Config.LogLevel.INFO);
                    }
                }
                catch (Exception exc)
                {
                    Globals.ThisAddIn.log("Send data to Pot failed. " + s_msg + Environment.NewLine + exc.ToString(), Config.LogLevel.ERROR);
                    try
                    {
                        // Any send failure drops the whole connection with its receiver aborted.
                        // The result stays false, so callers such as ApplySettings can react.
                        CloseCurConnect(true);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                Globals.ThisAddIn.log("Send data to Pot failed for disconnected. " + cmd, Config.LogLevel.WARN);
            }
            return result;
        }

        /// <summary>
        /// LOOP: Receive date, and put to process. ============================================
        /// </summary>
        /// <param name="clientSocket"></param>
        private void ReceiveMessage(object clientSocket)
        {
            // Runs on its own thread, one per accepted connection. Each string returned by
            // ReceiveData is pooled as one message. The thread ends on a receive error, on an
            // empty read from a closed socket, or when a newer connection has replaced this one.
            Socket myClientSocket = (Socket)clientSocket;
            // The endpoint is captured once so the thread can later tell that it has become stale.
            string myEndPoint = myClientSocket.RemoteEndPoint.ToString();
            while (true)
            {
                string cmd = null;
                try
                {
                    cmd = Rain.Data.Utils.ReceiveData(myClientSocket);
                }
                catch (Exception exc)
                {
                    Globals.ThisAddIn.log("Receive data from Pot engine failed. " + exc.ToString(), Config.LogLevel.INFO);
                    // The connection is closed only if it is still the current one, so a stale
                    // receiver cannot tear down a newer connection.
                    if (myEndPoint == _curEndPoint)
                    {
                        CloseCurConnect();
                    }
                    break;
                }
                Globals.ThisAddIn.log("Receive data from Pot engine: " + cmd, Config.LogLevel.DEBUG);
                // A newer connection has taken over, so this message is dropped and the thread
                // ends.
                if (myEndPoint != _curEndPoint) break;
                if (string.IsNullOrEmpty(cmd))
                {
                    // An empty read while the socket still reports connected is skipped and
                    // reading goes on. Only an empty read from a disconnected socket closes the
                    // connection.
                    if (myClientSocket == null || myClientSocket.Connected)
                    {
                        continue;
                    }
                    Globals.ThisAddIn.log("Receive empty data from Pot engine for connection error.", Config.LogLevel.INFO);
                    CloseCurConnect();
                    myClientSocket = null;
                    return;
                }
                // The message is added under the pool lock. If no processing thread is alive, one
                // is started. Otherwise PulseAll, called while the lock is held as Monitor
                // requires, wakes ProcessRemote from its Wait.
                lock (_msgPool)
                {
                    try  // just add msg to pool, then process
                    {
                        _msgPool.Add(cmd);
                        if (_processThread == null || !_processThread.IsAlive)
                        {
                            _processThread = new Thread(ProcessRemote);
                            _processThread.Start();
                        }
                        else
                        {
                            Monitor.PulseAll(_msgPool);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// _curEndPoint is cleared first, so every receiver, including the calling one, sees itself
        /// as stale. ReceiveMessage calls this with abortReceiver false because a thread should not
        /// abort itself. The accept loop and Send pass true to abort the receiver as well.
        /// </summary>
        private void CloseCurConnect(bool abortReceiver = false)
        {
            Globals.ThisAddIn.log("Close one connection from Pot", Config.LogLevel.DEBUG);
            this._curEndPoint = null;
            if (_clientSocket != null)
            {
                Rain.Data.Utils.AbortThread(_clientSocket);
                try
                {
                    // Shutdown is attempted only on a connected socket, and Close always follows.
                    // Any exception here is swallowed, and _clientSocket is then left set.
                    if (_clientSocket.Connected)
                    {
                        _clientSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    }
                    _clientSocket.Close();
                    _clientSocket = null;
                }
                catch { }
            }
            MarkPotReady(false);
            if (_receiver != null)
            {
                if (abortReceiver)
                {
                    try
                    {
                        _receiver.Abort();
                    }
                    catch { }
                }
                _receiver = null;
            }
            // Stopping the upload timer keeps periodic stroke uploads from running after the
            // connection closes. ProcessTDU restarts it on the next point.
            if (_uploadTimer != null)
            {
                _uploadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _uploadTimerStarted = false;
            }
        }

        /// <summary>
        /// Maps each socket to the lock object used by Send. Entries are added on first send.
        /// </summary>
        private Dictionary<Socket, object> sendLockers = new Dictionary<Socket, object>();
        /// <summary>
        /// Holds one open stroke per touch id. Element 0 is the last point drawn for that id and is
        /// replaced on each move. An id present here always has a matching entry in stsDic, because
        /// PenDown adds both.
        /// </summary>
        private Dictionary<int, List<TDU>> pointsDic = new Dictionary<int, List<TDU>>();
        /// <summary>
        /// Holds the points of each open stroke in canvas coordinates that are waiting for upload.
        /// It is guarded by lock(stsDic) because the processing thread and the upload timer thread
        /// both use it.
        /// </summary>
        private Dictionary<int, StrokeS> stsDic = new Dictionary<int, StrokeS>();
        #endregion


        #region Upload strokes from Pot ==================
        const double VALIDHEIGHTPART = 0.984;
        /// <summary>
        /// Process TDU      TDU = Touch Data Unit
        /// </summary>
        /// <param name="item"> TDU </param>
        private void ProcessTDU(TDU item)
        {
            // Touch points lower than 98.4% of the device height are dropped and never drawn or
            // uploaded. For example, with dev_height 1000 any y above 984 is ignored. The same
            // limit decides in ProcessRemote whether a frame may open the whiteboard. A pen up
            // there still ends its open stroke, sending what is cached without the point itself.
            if (item.pt.y > (dev_height * VALIDHEIGHTPART))  // pot extra
            {
                // The pen up ends the stroke only if Remove finds an open id. With a null item,
                // SendStroke adds no point, so the scale of 1 and the zero offsets passed here are
                // never applied.
                if (item.pt.s == 0 && pointsDic.Remove(item.pt.id))
                {
                    lock (stsDic)
                    {
                        SendStroke(item.pt.id, null, 1, 0, 0, true);
                    }
                }
                return;
            }
            // Scale and offsets fit the device area into the canvas without distortion and center
            // it. Example: a 1600x900 device on a 1000x1000 canvas uses the width branch with
            // scale 0.625. The height becomes 562.5, so XOffset is 0 and YOffset is 218.75. The
            // point (800, 450) maps to (500, 500).
            double scale = 1.0;
            double XOffset = 0.0;
            double YOffset = 0.0;
            if ((dev_width / dev_height) > (_dc.CVM.WidthScale / _dc.CVM.HeightScale))
            {
                scale = _dc.CVM.WidthScale / dev_width;
            }
            else
            {
                scale = _dc.CVM.HeightScale / dev_height;
            }
            XOffset = (_dc.CVM.WidthScale - (dev_width * scale)) / 2.0;
            YOffset = (_dc.CVM.HeightScale - (dev_height * scale)) / 2.0;
            // The upload timer fires every UPLOADINTERVAL ms. It stops itself when no strokes are
            // cached and clears the flag, so the next point starts it again here.
            if (!_uploadTimerStarted)
            {
                _uploadTimer.Change(UPLOADINTERVAL, UPLOADINTERVAL);
                _uploadTimerStarted = true;
            }


            switch (item.pt.s)
            {
                case 0: //pen up
                    try
                    {
                        // A pen up for an unknown id does nothing. For an open id, the last
                        // segment is drawn, the id is closed, and the stroke is uploaded with this
                        // point as its end.
                        if (pointsDic.ContainsKey(item.pt.id))
                        {
                            List<TDU> startItems = pointsDic[item.pt.id];
                            startItems.Add(item);
                            DrawData dd = new DrawData();
                            dd.dev_width = dev_width;
                            dd.dev_height = dev_height;
                            List<TDU> ed = new List<TDU>();
                            ed.Add(startItems[0]);
                            ed.Add(item);
                            dd.data_points = ed;
                            pointsDic.Remove(item.pt.id);
                            _dc.DrawStrokes(dd, true);
                            lock (stsDic)
                            {
                                Globals.ThisAddIn.log("SendStroke(Pot) for pen up.", Config.LogLevel.DEBUG);
                                SendStroke(item.pt.id, item, scale, XOffset, YOffset, true);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Globals.ThisAddIn.log(exc.Message, Config.LogLevel.INFO);
                    }
                    break;
                case 1: //pen down
                    // A pen down for an id that is still open means no pen up arrived. The old
                    // stroke is uploaded as it stands, and a new stroke starts from this point.
                    if (pointsDic.ContainsKey(item.pt.id))
                    {
                        pointsDic.Remove(item.pt.id);
                        lock (stsDic)
                        {
                            Globals.ThisAddIn.log("SendStroke(Pot) for new pen down without pen up.", Config.LogLevel.DEBUG);
                            SendStroke(item.pt.id, null, scale, XOffset, YOffset, true);
                        }
                        PenDown(item, scale, XOffset, YOffset);
                    }
                    else
                    {
                        // With IgnoreMultiInput set, a new id starts a stroke only when nothing
                        // else is open. Example: a pen down for id 3 while id 1 is drawing is
                        // ignored. Its later moves are ignored as well, since id 3 never enters
                        // pointsDic.
                        if (!IgnoreMultiInput || pointsDic.Count <= 0)
                        {
                            PenDown(item, scale, XOffset, YOffset);
                        }
                    }
                    break;
                case 2: // pen moving
                    if (pointsDic.ContainsKey(item.pt.id))
                    {
                        List<TDU> startItems = pointsDic[item.pt.id];
                        // A gap over half a second since the last drawn point, or a change of t,
                        // breaks the stroke only if that point was not a pen down. Example: down
                        // at 0 s and move at 0.6 s, so the stroke continues. A next move at 1.3 s
                        // is 0.7 s after a move, so the stroke is uploaded and restarted.
                        if ((item.ts - startItems[0].ts) > 5000000 || item.t != startItems[0].t)
                        {
                            if (startItems[0].pt.s != 1)  // it is not "pen down" even
                            {
                                pointsDic.Remove(item.pt.id);
                                lock (stsDic)
                                {
                                    Globals.ThisAddIn.log("SendStroke(Pot) for new touch point has different type.", Config.LogLevel.DEBUG);
                                    SendStroke(item.pt.id, null, scale, XOffset, YOffset, true);
                                }
                                PenDown(item, scale, XOffset, YOffset);
                                break;
                            }
                        }
                        DrawData dd = new DrawData();
                        dd.dev_width = dev_width;
                        dd.dev_height = dev_height;
                        List<TDU> ed = new List<TDU>();
                        ed.Add(startItems[0]);
                        ed.Add(item);
                        dd.data_points = ed;
                        // The current point becomes the start of the next segment. Each move
                        // therefore draws only the short piece since the previous point.
                        startItems[0] = item;
                        _dc.DrawStrokes(dd, true);
                        lock (stsDic)
                        {
                            List<StrokePoint> sps = stsDic[item.pt.id].collection;
                            // The point is stored in canvas coordinates, scaled the same way as in
                            // PenDown and SendStroke, with w used for both dimensions.
                            StrokePoint sp = new StrokePoint(item.pt.x * scale + XOffset, item.pt.y * scale + YOffset, item.pt.w * scale, item.pt.w * scale, 0.5, item.ts, item);
                            sps.Add(sp);
                            // dt is the start of the current batch in milliseconds since 1970, and
                            // 0 means not yet known. Example: a ts one second after 1970-01-01
                            // gives 621355968010000000 ticks, which gives dt 1000.
                            if (stsDic[item.pt.id].dt == 0)
                            {
                                DateTime _1970 = new DateTime(1970, 1, 1);
                                TimeSpan ts = new DateTime(item.ts) - _1970;
                                stsDic[item.pt.id].dt = (long)ts.TotalMilliseconds;
                            }
                        }
                    }
                    else
                    {
                        if (!IgnoreMultiInput || pointsDic.Count <= 0)
                        {
                            PenDown(item, scale, XOffset, YOffset);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Sends the cached stroke of a touch point. On pen up the cache is dropped,
        /// otherwise it restarts from the last sent point.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="item"></param>
        /// <param name="scale"></param>
        /// <param name="XOffset"></param>
        /// <param name="YOffset"></param>
        /// <param name="penUp"></param>
        private void SendStroke(int id, TDU item, double scale, double XOffset, double YOffset, bool penUp)
        {
            try
            {
                // An id without an entry throws KeyNotFoundException here. The catch at the end
                // only logs it.
                StrokeS sts = stsDic[id];
                List<StrokePoint> sps = sts.collection;
                DateTime _1970 = new DateTime(1970, 1, 1);
                // With a point given, duration is its time minus dt, and the point is appended.
                // Example: dt 1000 and a point 250 ms later give duration 250.
                if (item != null)
                {
                    TimeSpan ts = new DateTime(item.ts) - _1970;
                    sts.duration = (long)ts.TotalMilliseconds - sts.dt;
                    StrokePoint sp = new StrokePoint(item.pt.x * scale + XOffset, item.pt.y * scale + YOffset, item.pt.w * scale, item.pt.w * scale, 0.5, item.ts, item);
                    sps.Add(sp);
                }
                else if (sps.Count > 1)
                {
                    item = sps[sps.Count - 1].tdu;
                    if (item != null)
                    {
                        TimeSpan ts = new DateTime(item.ts) - _1970;
                        sts.duration = (long)ts.TotalMilliseconds - sts.dt;
                    }
                    else
                    {
                        Globals.ThisAddIn.log("SendStroke(Pot) Ignored for the latest point has no info.", Config.LogLevel.INFO);
                        if (penUp)
                        {
                            stsDic.Remove(id);
                        }
                        return;
                    }
                }
                else
                {
                    Globals.ThisAddIn.log("SendStroke(Pot) Ignored for only 1 point left.", Config.LogLevel.INFO);
                    if (penUp)
                    {
                        stsDic.Remove(id);
                    }
                    return;
                }
                // Any other value of t keeps the action already set on the StrokeS.
                if (item.t == 0)
                {
                    sts.action = "write";
                }
                else if (item.t == 1)
                {
                    sts.action = "erase";
                }
                // lastp is taken before the list is trimmed. It is reused below as the first point
                // of the next batch, so consecutive uploads join without a gap. The trim drops
                // every other point but always keeps the first and the last.
                StrokePoint lastp = sps[sps.Count - 1];
                item = lastp.tdu;
                if (sps.Count > 2)
                {
                    // Worked example: p0 to p4 loses p1 and then p3, leaving p0, p2, p4. Four
                    // points p0 to p3 lose only p1, leaving p0, p2, p3.
                    for (int i = 1; i < sps.Count - 1; i++)
                    {
                        sps.RemoveAt(i);
                    }

                }
                // dt and duration are both in milliseconds.
                _dc.SendStroke(sts.action, sps, sts.dt, sts.duration);
                if (penUp)
                {
                    stsDic.Remove(id);
                }
                else
                {
                    // A new list is created instead of clearing sps, so the list just passed to
                    // _dc.SendStroke is not touched here afterwards.
                    sts.collection = new List<StrokePoint>();
                    sts.collection.Add(lastp);
                    // The next batch starts at the carried-over point's time. A point with ts 0
                    // leaves dt at 0, and the next move in ProcessTDU then sets it.
                    if (item != null && item.ts != 0)
                    {
                        TimeSpan ts = new DateTime(item.ts) - _1970;
                        sts.dt = (long)ts.TotalMilliseconds;
                    }
                    else
                    {
                        sts.dt = 0;
                    }
                }

            }
            catch (Exception exc)
            {
                Globals.ThisAddIn.log("SendStroke(Pot) Failed. " + exc.ToString(), Config.LogLevel.INFO);
            }
        }

        /// <summary>
        /// Opens a stroke in both maps with this point as its only entry. pointsDic.Add throws if
        /// the id is already present, so every caller in ProcessTDU removes the id first or has
        /// checked that it is absent.
        /// </summary>
        private void PenDown(TDU item, double scale, double XOffset, double YOffset)
        {
            List<TDU> firstItems = new List<TDU>();
            firstItems.Add(item);
            pointsDic.Add(item.pt.id, firstItems);

            StrokeS sts = new StrokeS();
            StrokePoint sp = new StrokePoint(item.pt.x * scale + XOffset, item.pt.y * scale + YOffset, item.pt.w * scale, item.pt.w * scale, 0.5, item.ts, item);
            sts.collection.Add(sp);
            if (item.ts == 0)
            {
                sts.dt = 0;
            }
            else
            {
                DateTime _1970 = new DateTime(1970, 1, 1);
                TimeSpan ts = new DateTime(item.ts) - _1970;
                sts.dt = (long)ts.TotalMilliseconds;
            }
            // Only the stsDic update needs the lock. pointsDic is touched only on the processing
            // thread, while stsDic is also enumerated by the timer.
            lock (stsDic)
            {
                stsDic.Add(item.pt.id, sts);
            }
        }

        private const int UPLOADINTERVAL = 200;
        private Timer _uploadTimer;
        private bool _uploadTimerStarted;
        private Timer _processPointsTimer;

        /// <summary>
        /// The timer is stopped first so its ticks cannot overlap while strokes are being sent. The
        /// body then runs once and restarts the timer only while strokes remain. The loop repeats
        /// only if something outside the inner catch throws.
        /// </summary>
        private void UploadTimer_Ticks(object state)
        {
            _uploadTimer.Change(Timeout.Infinite, Timeout.Infinite);
            while (true)
            {
                try
                {
                    lock (stsDic)
                    {
                        if (stsDic.Count > 0)
                        {
                            try
                            {
                                foreach (KeyValuePair<int, StrokeS> kvp in stsDic)
                                {
                                    // Only ids with more than one cached point are sent. After a
                                    // send each list keeps just its last point, so a pen that has
                                    // not moved since then uploads nothing.
                                    if (kvp.Value != null && kvp.Value.collection.Count > 1)
                                    {
                                        // The item is null, so no point is added or scaled here,
                                        // and the 1, 0, 0 arguments have no effect.
                                        SendStroke(kvp.Key, null, 1, 0, 0, false);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                Globals.ThisAddIn.log("Send all Strokes(Pot) for timer tick Failed. " + exc.ToString(), Config.LogLevel.INFO);
                            }
                            _uploadTimer.Change(UPLOADINTERVAL, UPLOADINTERVAL);
                            _uploadTimerStarted = true;
                        }
                        else
                        {
                            Globals.ThisAddIn.log("SendStroke(Pot) Timer stops for no data.", Config.LogLevel.DEBUG);
                            // With no cached strokes the timer stays stopped. ProcessTDU restarts
                            // it when the next point arrives.
                            _uploadTimerStarted = false;
                        }
                        break;
                    }
                }
                catch { }
            }
        }
        #endregion ======================================================

        #region Process Messages from Pots ===========================

        /// <summary>
        /// Compared against DateTime.UtcNow.Ticks, so 3000000 is 0.3 seconds. A press of the same
        /// button within that time of its last accepted press is ignored.
        /// </summary>
        const int BUTTONCLICKINTERVAL = 3000000;
        const int BUTTONDOUBLECLICKINTERVAL = 8000000;
        /// <summary>
        /// These start at 0, so the first press of each button always passes the interval check.
        /// Each one is updated only when a press is accepted.
        /// </summary>
        private long _timestamp_ClearBtn;
        private long _timestamp_SaveBtn;
        private long _timestamp_SwitchBtn;
        private long _timestamp_NextBtn;
        private long _timestamp_PrevBtn;
        private long _timestamp_LogoBtn;
        /// <summary>
        /// Index of the next unread message in _msgPool. Entries before it have been read and are
        /// removed lazily by ProcessRemote.
        /// </summary>
        private int _msgSeek;
        private Thread _processThread;

        /// <summary>
        /// Every touch item handled while the whiteboard is visible is appended here, and
        /// ProcessPoints consumes the list.
        /// </summary>
        private List<TDU> _pendingPoints;
        /// <summary>
        /// Taken from the latest touch message and read by ProcessTDU and ProcessPoints. Both stay
        /// 0 until the first touch message arrives.
        /// </summary>
        private double dev_width;
        private double dev_height;

        /// <summary>
        /// Reads pooled messages one at a time in arrival order and dispatches on mname. A
        /// ThreadAbortException, which CloseServer raises with Abort, ends the loop. Any other
        /// failure drops only the current message.
        /// </summary>
        private void ProcessRemote()
        {
            while (true)
            {
                object cmd = null;
                try
                {
                    // The unlocked check lets the reader skip the wait while unread messages
                    // remain. TryEnter means the thread does not block here; if the lock is busy
                    // it reads on or loops again.
                    if (_msgSeek >= _msgPool.Count)
                    {
                        if (Monitor.TryEnter(_msgPool))
                        {
                            try
                            {
                                if (_msgSeek >= _msgPool.Count)
                                {
                                    // With everything read, the pool is emptied and the index
                                    // reset before waiting, so the list does not grow without
                                    // bound. Example: three messages read and _msgSeek 3, so the
                                    // pool is cleared and the thread waits.
                                    if (_msgSeek > 0)
                                    {
                                        _msgPool.Clear();
                                        _msgSeek = 0;
                                    }
                                    // Wait releases the lock until ReceiveMessage calls PulseAll
                                    // after adding a message.
                                    Monitor.Wait(_msgPool);
                                    continue;
                                }
                                else
                                {
                                    // Unread messages remain, so the read prefix is dropped.
                                    // Example: five entries with _msgSeek 3 become two entries
                                    // with _msgSeek 0.
                                    if (_msgSeek > 0)
                                    {
                                        _msgPool.RemoveRange(0, _msgSeek);
                                        _msgSeek = 0;
                                    }
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                Monitor.Exit(_msgPool);
                            }
                        }
                    }

                    // The read takes the lock, so it never meets an Add or Clear halfway. If the
                    // pool is empty this throws ArgumentOutOfRangeException. The empty catch
                    // swallows it, cmd stays null and the loop goes round again.
                    lock (_msgPool)
                    {
                        cmd = _msgPool[_msgSeek];
                        _msgSeek++;
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch { }
                // cmd stays null when nothing could be read in this pass, and the loop simply goes
                // round again.
                if (cmd is string && !string.IsNullOrEmpty(cmd as string))
                {
                    try
                    {
                        // Only mname is read from the raw JObject to choose a handler. Each
                        // handler then deserializes the whole text again into its own type.
                        JObject obj = JObject.Parse(cmd as string);
                        string mt = (string)obj["mname"];
                        switch (mt)
                        {
                            case MSGNAME_TOUCHDATA:
                                PotPoints pp = new PotPoints();
                                try
                                {
                                    // A failed PopulateObject is ignored. The null and empty
                                    // checks below drop any message that did not fill in enough
                                    // fields.
                                    JsonConvert.PopulateObject(cmd as string, pp, new JsonSerializerSettings() { DateFormatString = "s" });
                                }
                                catch
                                {
                                }
                                if (pp.args == null || (pp.args.data.frames == null || pp.args.data.frames.Length == 0))
                                {
                                    Globals.ThisAddIn.log("Pot touch points failed. " + cmd, Config.LogLevel.INFO);
                                    break;
                                }
                                TDP td = pp.args.data;
                                dev_width = td.dev_width;
                                dev_height = td.dev_height;
                                // A non-positive size drops the whole message. ProcessTDU divides
                                // by both values, and this check keeps those divisions away from
                                // zero.
                                if (dev_width <= 0 || dev_height <= 0)
                                {
                                    break;
                                }
                                // A hidden whiteboard is opened only if some point lies above the
                                // cutoff. Example: with dev_height 1000, a message whose points
                                // all have y of 984 or more does not open it. A point at exactly
                                // 984 opens nothing, yet ProcessTDU would still accept it.
                                if (!_dc.WhiteBoardVisible)
                                {
                                    bool vaild = false;
                                    for (int i = 0; i < td.frames.Length; i++)
                                    {
                                        for (int k = 0; k < td.frames[i].Length; k++)
                                        {
                                            if (td.frames[i][k].pt.y < (dev_height * VALIDHEIGHTPART))
                                            {  // pot extra
                                                vaild = true;
                                                break;
                                            }
                                        }
                                        if (vaild)
                                            break;
                                    }
                                    if (vaild)
                                    {
                                        // CallWhiteBoard uses Invoke and waits for the UI thread.
                                        // The visibility check just below therefore sees the board
                                        // it opened.
                                        CallWhiteBoard();
                                    }
                                }
                                // Points are handled only while the board is visible, so touches
                                // in a message that did not open the board are discarded.
                                if (_dc.WhiteBoardVisible)
                                {
                                    for (int i = 0; i < td.frames.Length; i++)
                                    {
                                        for (int k = 0; k < td.frames[i].Length; k++)
                                        {
                                            TDU item = td.frames[i][k];
                                            // Every item is also added to _pendingPoints, which
                                            // ProcessPoints reads. That timer is created stopped
                                            // in the constructor.
                                            _pendingPoints.Add(item);
                                            ProcessTDU(item);
                                        }
                                    }
                                }
                                break;
                            case MSGNAME_BTNEVENT:
                                {
                                    Globals.ThisAddIn.log("Processing button event: " + (cmd as string), Config.LogLevel.INFO);
                                    int eventID = -1;
                                    int eventType = -1;
                                    // A missing or non-object args leaves both values at -1. Only
                                    // eventType 0 goes on to run an action.
                                    try
                                    {
                                        if (obj["args"] != null && obj["args"].Type == JTokenType.Object)
                                        {
                                            eventID = (int)obj["args"]["event"];
                                            eventType = (int)obj["args"]["type"];
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    if (eventType != 0) break;
                                    // Every button action runs on the UI thread, and the
                                    // processing thread waits until it has finished.
                                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            switch (eventID)
                                            {
                                                // Example: Clear is accepted at time t. A second
                                                // press at t plus 0.2 s is ignored, and one at t
                                                // plus 0.4 s is accepted.
                                                case 0:    // Clear
                                                    long t_nowc = DateTime.UtcNow.Ticks;
                                                    if ((t_nowc - _timestamp_ClearBtn) > BUTTONCLICKINTERVAL)
                                                    {
                                                        _timestamp_ClearBtn = t_nowc;
                                                        if (_dc.WhiteBoardVisible)
                                                        {
                                                            _dc.ClearBoard(true);
                                                        }
                                                    }
                                                    break;
                                                case 1:  // Save
                                                    long t_now = DateTime.UtcNow.Ticks;
                                                    if ((t_now - _timestamp_SaveBtn) > BUTTONCLICKINTERVAL)
                                                    {
                                                        _timestamp_SaveBtn = t_now;
                                                        if (_dc.WhiteBoardVisible)
                                                        {
                                                            _dc.SendInkPage_Click(null, null);
                                                        }
                                                    }
                                                    break;
                                                // Toggles the whiteboard: a visible board is closed,
                                                // a hidden one is opened.
                                                case 2:    // Switch
                                                    long t_nowsw = DateTime.UtcNow.Ticks;
                                                    if ((t_nowsw - _timestamp_SwitchBtn) > BUTTONCLICKINTERVAL)
                                                    {
                                                        _timestamp_SwitchBtn = t_nowsw;
                                                        if (_dc.WhiteBoardVisible)
                                                        {
                                                            _dc.CloseBoardGrid_Click(null, null);
                                                        }
                                                        else
                                                        {
                                                            _dc.WhiteBoardBtn_Click(null, null);
                                                        }
                                                    }
                                                    break;

                                                // Pages back through the whiteboard when it is
                                                // visible. Otherwise it steps the slide show back,
                                                // but only if CanActiveSlideWnd allows it.
                                                case 3: // Pre
                                                    long t_nowpr = DateTime.UtcNow.Ticks;
                                                    if ((t_nowpr - _timestamp_PrevBtn) > BUTTONCLICKINTERVAL)
                                                    {
                                                        _timestamp_PrevBtn = t_nowpr;
                                                        if (_dc.WhiteBoardVisible)
                                                        {
                                                            _dc.InkPagePrevious_Click(null, null);
                                                        }
                                                        else
                                                        {
                                                            if (_dc.CanActiveSlideWnd())
                                                            {
                                                                Globals.ThisAddIn.log("Pot ViewPrevious", Config.LogLevel.DEBUG);
                                                                Globals.ThisAddIn.SlideShowWnd_ViewPrevious();
                                                            }
                                                        }
                                                    }
                                                    break;

                                                case 4: // Next
                                                    long t_nownex = DateTime.UtcNow.Ticks;
                                                    if ((t_nownex - _timestamp_NextBtn) > BUTTONCLICKINTERVAL)
                                                    {
                                                        _timestamp_NextBtn = t_nownex;
                                                        if (_dc.WhiteBoardVisible)
                                                        {
                                                            _dc.InkPageNext_Click(null, null);
                                                        }
                                                        else
                                                        {
                                                            if (_dc.CanActiveSlideWnd())
                                                            {
                                                                Globals.ThisAddIn.log("Pot ViewNext", Config.LogLevel.DEBUG);
                                                                Globals.ThisAddIn.SlideShowWnd_ViewNext();
                                                            }
                                                        }
                                                    }
                                                    break;
                                                // The three color buttons are not debounced and act
                                                // only while the whiteboard is visible.
                                                case 5:  // red
                                                    if (_dc.WhiteBoardVisible)
                                                    {
                                                        _dc.ChangePenColor_Red();
                                                    }
                                                    break;
                                                case 6:  // blue
                                                    if (_dc.WhiteBoardVisible)
                                                    {
                                                        _dc.ChangePenColor_Blue();
                                                    }
                                                    break;
                                                case 7:  // black
                                                    if (_dc.WhiteBoardVisible)
                                                    {
                                                        _dc.ChangePenColor_Black();
                                                    }
                                                    break;
                                                // Opens the whiteboard if it is hidden, then starts
                                                // a new page once it is visible.
                                                case 8:  // logo
                                                    long t_nowl = DateTime.UtcNow.Ticks;
                                                    if ((t_nowl - _timestamp_LogoBtn) > BUTTONCLICKINTERVAL)
                                                    {
                                                        _timestamp_LogoBtn = t_nowl;
                                                        CallWhiteBoard();
                                                        if (_dc.WhiteBoardVisible)
                                                        {
                                                            _dc.NewWhitePage_Click(null, null);
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            Globals.ThisAddIn.log("Pot button event failed. " + cmd, Config.LogLevel.INFO);
                                            Globals.ThisAddIn.log("Pot button event failed. " + exc.ToString(), Config.LogLevel.ERROR);
                                        }
                                    }));
                                }
                                break;
                            case MSGNAME_DEVICECONNECTED:
                            case MSGNAME_DEVICEDISCONNECTED:
                                PotDeviceMsg pdm = new PotDeviceMsg();
                                try
                                {
                                    JsonConvert.PopulateObject(cmd as string, pdm, new JsonSerializerSettings() { DateFormatString = "s" });
                                }
                                catch
                                {
                                }
                                // The serial number is the key in PotDevices, so a message without
                                // one is dropped.
                                if (pdm.args == null || string.IsNullOrEmpty(pdm.args.serialnumber))
                                {
                                    Globals.ThisAddIn.log("No Pot device is got. " + cmd, Config.LogLevel.INFO);
                                    break;
                                }
                                // Only the connected and disconnected names reach this switch. The
                                // default case is grouped with connected.
                                switch (pdm.mname)
                                {
                                    case MSGNAME_DEVICECONNECTED:
                                    default:
                                        // A known device is marked connected. An unknown one is
                                        // added with its deserialized fields and marked connected.
                                        if (PotDevices.ContainsKey(pdm.args.serialnumber))
                                        {
                                            if (!PotDevices[pdm.args.serialnumber].IsConnected)
                                            {
                                                PotDevices[pdm.args.serialnumber].IsConnected = true;
                                            }
                                        }
                                        else
                                        {
                                            pdm.args.IsConnected = true;
                                            PotDevices.Add(pdm.args.serialnumber, pdm.args);
                                        }
                                        break;
                                    case MSGNAME_DEVICEDISCONNECTED:
                                        // A disconnect for an unknown serial number is ignored.
                                        // Entries are never removed here, only marked, and the
                                        // whole map is cleared on a new connection or Initialize.
                                        if (PotDevices.ContainsKey(pdm.args.serialnumber) && PotDevices[pdm.args.serialnumber].IsConnected)
                                        {
                                            PotDevices[pdm.args.serialnumber].IsConnected = false;
                                        }
                                        break;
                                }
                                break;
                            // Close and hide messages are handled the same way, and both act only
                            // if the board is visible.
                            case MSGNAME_CLOSE:
                            case MSGNAME_HIDE:
                                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (_dc.WhiteBoardVisible)
                                        {
                                            _dc.CloseBoardGrid_Click(null, null);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }));
                                break;
                            case MSGNAME_SHOW:
                                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (!_dc.WhiteBoardVisible)
                                        {
                                            _dc.WhiteBoardBtn_Click(null, null);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }));
                                break;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once when the whiteboard is already visible. Otherwise it calls
        /// HideAll(false) if CanActiveSlideWnd returns false, then opens the board. Invoke makes
        /// the caller wait for the UI thread.
        /// </summary>
        private void CallWhiteBoard()
        {
            if (_dc.WhiteBoardVisible)
            {
                return;
            }
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (!_dc.CanActiveSlideWnd())
                    {
                        _dc.HideAll(false);
                    }
                    _dc.WhiteBoardBtn_Click(null, null);
                }
                catch
                {
                }
            }));
        }
        #endregion

        /// <summary>
        /// Only values that are set (&gt;= 0) and differ from what was last sent are included. Each
        /// *_client field is updated as soon as the value is added; if Send then fails, all of them
        /// are reset so the next call sends every set value. Values are sent as JSON strings.
        /// </summary>
        internal void ApplySettings()
        {
            // Each part starts with a comma so the mname key can be put in front. Example:
            // PotBtnType 0 with the other two at -1 gives
            // {"mname":"BOARD/APPLICATION/SETTINGS","button_type":"0"}, since 0 differs from the
            // last sent 1.
            string cmds = "";
            if (PotBtnType >= 0 && PotBtnType != PotBtnType_client)
            {
                cmds += ",\"button_type\":\"" + PotBtnType + "\"";
                PotBtnType_client = PotBtnType;
            }
            if (PotFrameAngle >= 0 && PotFrameAngle != PotFrameAngle_client)
            {
                cmds += ",\"frame_angle\":\"" + PotFrameAngle + "\"";
                PotFrameAngle_client = PotFrameAngle;
            }
            if (PotEraserThreshold >= 0 && PotEraserThreshold != PotEraserThreshold_client)
            {
                cmds += ",\"Finger_Width\":\"" + PotEraserThreshold + "\"";
                PotEraserThreshold_client = PotEraserThreshold;
            }
            if (!string.IsNullOrEmpty(cmds))
            {
                cmds = "{\"mname\":\"BOARD/APPLICATION/SETTINGS\"" + cmds + "}";
                // Send also returns false when no client is connected, so settings applied before
                // the helper connects are kept and sent again on the next call.
                if (!Send(_clientSocket, cmds))
                {
                    // Nothing reached the helper, so every set value is sent again next time.
                    PotBtnType_client = PotFrameAngle_client = PotEraserThreshold_client = -1;
                }
            }
        }

        #region --- Dispose & Constructors & Destructor

        /// <summary>
        /// Closes all server resources, then calls KillProc for the helper process name.
        /// </summary>
        public void Dispose()
        {
            CloseServer();
            ProcUtils.KillProc(PAINT_PROC_NAME, -1);
        }

        /// <summary>
        /// Each step has its own try so a failure in one does not skip the rest. Setting
        /// _listenThread to null does not stop that thread. Closing _serverSocket later makes its
        /// blocked Accept throw, and the loop then sees the nulls and exits.
        /// </summary>
        internal void CloseServer()
        {
            try
            {
                if (_listenThread != null && _listenThread.IsAlive)
                {
                    _listenThread = null;
                }
            }
            catch
            {
            }
            try
            {
                // CloseCurConnect already aborts the receiver and stops the upload timer. The next
                // two steps cover the case where the client was not connected.
                if (_clientSocket != null && _clientSocket.Connected)
                {
                    CloseCurConnect(true);
                    _clientSocket = null;
                }
            }
            catch
            {
            }
            try
            {
                if (_receiver != null && _receiver.IsAlive)
                {
                    _receiver.Abort();
                    _receiver = null;
                }
            }
            catch
            {
            }
            try
            {
                if (_uploadTimer != null)
                {
                    _uploadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _uploadTimerStarted = false;
                }
            }
            catch
            {
            }
            try
            {
                if (_serverSocket != null)
                {
                    // A listening socket never reports Connected, so Shutdown is normally skipped
                    // and only Close runs.
                    if (_serverSocket.Connected)
                    {
                        _serverSocket.Shutdown(SocketShutdown.Both);
                    }
                    _serverSocket.Close();
                    _serverSocket = null;
                }
            }
            catch
            {
            }
            try
            {
                // The processing thread is aborted last, and the ThreadAbortException catches in
                // ProcessRemote end its loop.
                if (_processThread != null && _processThread.IsAlive)
                {
                    _processThread.Abort();
                    _processThread = null;
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
