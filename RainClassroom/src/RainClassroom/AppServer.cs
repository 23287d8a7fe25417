using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;

using Rain;
using Rain.Conf;
using Rain.Data;
using Rain.Data.Conf;
using RainUtils;
using RainClassroom.Lesson;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using Encoding = System.Text.Encoding;

namespace RainClassroom
{
    /// <summary>
    /// Dispose only closes the listening side through CloseServer; client sockets and their
    /// receiver threads are closed one by one by CloseOneConnect.
    /// </summary>
    class AppServer : IDisposable
    {
        #region Attributes
        /// <summary>
        /// Runs ListenClientConnect; CloseServer sets this to null, and the accept loop stops when
        /// it finds it null after Accept returns or fails.
        /// </summary>
        Thread _listenThread;
        /// <summary>
        /// IPv4 TCP socket made in the constructor and bound to loopback in Initialize; it becomes
        /// null after CloseServer, which the accept loop and CheckConn both take as their signal to
        /// stop.
        /// </summary>
        Socket _serverSocket;
        Dictionary<string, Socket> _clients = new Dictionary<string, Socket>();
        /// <summary>
        /// The ReceiveMessage thread of each endpoint; CloseOneConnect aborts it only when asked
        /// to, which CheckConn does for clients that went silent.
        /// </summary>
        Dictionary<string, Thread> _receivers = new Dictionary<string, Thread>();
        /// <summary>
        /// Runs CheckConn; CloseServer aborts it and sets this field to null.
        /// </summary>
        Thread _checkConnThread;
        /// <summary>
        /// A buffer of Rain.Data.Utils.BUFFERLENGTH bytes per endpoint, allocated on accept and
        /// removed together with the connection.
        /// </summary>
        Dictionary<string, byte[]> _buffers = new Dictionary<string, byte[]>();
        /// <summary>
        /// UTC time of the last non-empty message from each endpoint; CheckConn compares its age
        /// with TcpUtils.ReceiveMsgMaxInterval to find dead clients.
        /// </summary>
        Dictionary<string, DateTime> _lastReceiveTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// Shutdown countdown. Each tick begins by disabling the timer and re-arms it only while
        /// the countdown should continue.
        /// </summary>
        Timer _closingCountDown;
        /// <summary>
        /// Milliseconds between countdown ticks, used as both the due time and the period whenever
        /// the timer is armed.
        /// </summary>
        int _closingCountDownInterval = 10000;
        /// <summary>
        /// True while a "beginslideshow" command is being handled; the presentation commands poll
        /// until it clears, and "slidenav" skips its pad refresh and forwarding while it is set.
        /// </summary>
        bool _startingSlideShow = false;
        /// <summary>
        /// Set while a countdown tick does its work, so an overlapping tick returns at once.
        /// </summary>
        bool _countDownTicksRunning = false;
        /// <summary>
        /// How long, in ms, the countdown waits after marking Closing before it shuts down:
        /// CLOSINGWAITTIME_NORMAL without a logged-in user, CLOSINGWAITTIME_LONG with one.
        /// </summary>
        int _closingWaitTime = CLOSINGWAITTIME_NORMAL;
        /// <summary>
        /// UTC start of the current closing phase, set by the tick that first marks Closing.
        /// </summary>
        DateTime _closingBegin = DateTime.UtcNow;

        /// <summary>
        /// Every outgoing string is turned into bytes with this encoding.
        /// </summary>
        internal static Encoding ENCODING = Encoding.UTF8;
        /// <summary>
        /// True while at least one add-in is registered in _clients.
        /// </summary>
        internal bool HavingClient { get { return _clients.Count > 0; } }

        /// <summary>
        /// Pending-connection queue length passed to Listen.
        /// </summary>
        static int LISTEN_BACKLOG = 10;
        /// <summary>
        /// 10 s wait before quitting when no user is logged in.
        /// </summary>
        static int CLOSINGWAITTIME_NORMAL = 10000;
        /// <summary>
        /// 60 s wait before quitting while a user is logged in.
        /// </summary>
        static int CLOSINGWAITTIME_LONG = 60000;

        /// <summary>
        /// Replies for SendWait, keyed by the "exemsgid" of the incoming command. ProcessRemote
        /// adds entries and SendWait polls for its id and removes it; the concurrent dictionary
        /// lets these two threads share it without a lock.
        /// </summary>
        System.Collections.Concurrent.ConcurrentDictionary<int, string> _localSendWaitResponses = new System.Collections.Concurrent.ConcurrentDictionary<int, string>();
        /// <summary>
        /// Static, so all instances draw from one counter; the first result of NewMsgID is 1.
        /// </summary>
        static int _msgID = 0;
        /// <summary>
        /// One lock object per socket, made on the first Send and dropped in CloseOneConnect, so
        /// writes to one socket never interleave while different sockets can send in parallel.
        /// </summary>
        private Dictionary<Socket, object> sendLockers = new Dictionary<Socket, object>();

        #endregion

        #region InitAndClose
        /// <summary>
        /// Only creates the socket; nothing is bound, listening or running until Initialize is
        /// called.
        /// </summary>
        public AppServer()
        {
            _serverSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Walks TcpUtils.AppServerPorts in order: for each port it binds, checks IsBound, then
        /// listens, and any failure moves on to the next port with the same socket. For example, if
        /// the first port is taken, Bind throws, i becomes 1 and the second port is tried. Only
        /// once a port is listening are the accept thread, countdown timer and heartbeat thread
        /// started; when every port has failed it asks the add-in to shut down and returns false.
        /// </summary>
        public bool Initialize()
        {
            // Only loopback is bound, so just processes on this machine can connect.
            IPAddress ip = IPAddress.Loopback;
            int i = 0;
            while (true)
            {
                // Every port has been tried; there is no further fallback.
                if (i >= TcpUtils.AppServerPorts.Length)
                {
                    Globals.ThisAddIn.log("Quit for no port could be used.", Config.LogLevel.ERROR);
                    // Shutdown errors are ignored so the false result still reaches the caller.
                    try { Globals.ThisAddIn.Shutdown(0); }
                    catch { }

                    return false;
                }

                try
                {
                    Globals.ThisAddIn.log(string.Format("Server Socket Bind {0}:{1}", ip.ToString(), TcpUtils.AppServerPorts[i]), Config.LogLevel.INFO);
                    _serverSocket.Bind(new IPEndPoint(ip, TcpUtils.AppServerPorts[i]));

                    // A bind that does not throw but leaves IsBound false is treated like a failed
                    // bind.
                    if (!_serverSocket.IsBound)
                    {
                        Globals.ThisAddIn.log(string.Format("IsBound = false. {0}:{1}", ip.ToString(), TcpUtils.AppServerPorts[i]), Config.LogLevel.WARN);
                        i += 1;
                        continue;
                    }
                    Globals.ThisAddIn.log("Bind Local EndPoint: " + _serverSocket.LocalEndPoint, Config.LogLevel.INFO);
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log(string.Format("Bind Failed. {0}:{1}", ip.ToString(), TcpUtils.AppServerPorts[i]), Config.LogLevel.WARN);
                    Globals.ThisAddIn.log(ex.ToString(), Config.LogLevel.INFO);
                    i += 1;
                    continue;
                }

                try
                {
                    Globals.ThisAddIn.log("Server Socket Listen", Config.LogLevel.DEBUG);
                    // Listen can still fail after a good bind; that also moves on to the next
                    // port.
                    _serverSocket.Listen(LISTEN_BACKLOG);
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log(string.Format("Listen Failed. {0}:{1}", ip.ToString(), TcpUtils.AppServerPorts[i]), Config.LogLevel.WARN);
                    Globals.ThisAddIn.log(ex.ToString(), Config.LogLevel.INFO);
                    i += 1;
                    continue;
                }

                // Reached only with the socket bound and listening.
                break;
            }

            // Background thread, so the accept loop alone does not keep the process alive.
            _listenThread = new Thread(ListenClientConnect);
            _listenThread.IsBackground = true;
            _listenThread.Start();

            Globals.ThisAddIn.log("Init auto-quit settings", Config.LogLevel.DEBUG);
            // Clears any earlier closing state before the countdown starts.
            Globals.ThisAddIn.Closing = false;

            // Created disabled, then armed; with a 10000 ms due time the first tick comes 10 s
            // later unless a client connects and stops the timer before that.
            _closingCountDown = new Timer(ClosingCountDown_Ticks, null, Timeout.Infinite, Timeout.Infinite);
            _closingCountDown.Change(_closingCountDownInterval, _closingCountDownInterval);

            Globals.ThisAddIn.log("Init checking connection state", Config.LogLevel.DEBUG);
            // Started last; CheckConn stops as soon as _serverSocket or this field is null.
            _checkConnThread = new Thread(CheckConn);
            _checkConnThread.IsBackground = true;
            _checkConnThread.Start();

            return true;
        }


        /// <summary>
        /// Heartbeat loop. After each sleep of TcpUtils.HeartbeatInterval it checks every connected
        /// endpoint and closes, with its receiver aborted, any endpoint whose last message is at
        /// least TcpUtils.ReceiveMsgMaxInterval seconds old or that has no receive time at all.
        /// Per-endpoint failures are swallowed so one bad client does not stop the check of the
        /// rest; a ThreadAbortException from CloseServer ends the loop.
        /// </summary>
        private void CheckConn()
        {
            while (true)
            {
                // CloseServer nulls both fields, so either one being null ends the loop.
                if (_serverSocket == null || _checkConnThread == null)
                {
                    break;
                }

                try
                {
                    Thread.Sleep(TcpUtils.HeartbeatInterval);
                    // A snapshot of the keys, since CloseOneConnect removes entries while this
                    // loop runs.
                    foreach (string endPoint in _clients.Keys.ToArray())
                    {
                        try
                        {
                            if (_lastReceiveTimes.ContainsKey(endPoint))
                            {
                                // If ReceiveMsgMaxInterval were 30, a client last heard 29 s ago
                                // would be kept and one heard 31 s ago closed.
                                if ((DateTime.UtcNow - _lastReceiveTimes[endPoint]).TotalSeconds < TcpUtils.ReceiveMsgMaxInterval)
                                {
                                    continue;
                                }
                            }

                            Globals.ThisAddIn.log(string.Format("No msg for long time. {0}", endPoint), Config.LogLevel.INFO);
                            // The client may already have been removed by its own receiver between
                            // the snapshot and this check.
                            if (_clients.ContainsKey(endPoint))
                            {
                                // abortReceiver is true so the receiver thread, which may be
                                // blocked waiting for data, is aborted as well.
                                CloseOneConnect(_clients[endPoint], endPoint, true);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort from CloseServer can land while a client is being closed;
                            // returning here ends the thread.
                            return;
                        }
                        catch { }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch { }
            }
        }

        public void Dispose()
        {
            CloseServer();
        }

        /// <summary>
        /// Stops the heartbeat thread, signals the accept loop, then shuts down and closes the
        /// listening socket, nulling each field so a second call finds nothing left to do.
        /// Connected clients are not closed here. Each step logs and swallows its own failure so
        /// the later steps still run.
        /// </summary>
        internal void CloseServer()
        {
            if (_checkConnThread != null)
            {
                try
                {
                    if (_checkConnThread.IsAlive)
                    {
                        Globals.ThisAddIn.log("Stop checking connections.", Config.LogLevel.INFO);
                        // Thread.Abort raises ThreadAbortException in CheckConn, which its catch
                        // blocks turn into an exit.
                        _checkConnThread.Abort();
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Stop checking connections Failed. " + ex.ToString(), Config.LogLevel.ERROR);
                }

                _checkConnThread = null;
            }

            if (_listenThread != null)
            {
                // The accept loop is not aborted; it sees this null once the socket below is
                // closed and Accept fails.
                _listenThread = null;
            }

            if (_serverSocket != null)
            {
                try
                {
                    // Shutdown is only attempted when the socket reports Connected.
                    if (_serverSocket.Connected)
                    {
                        Globals.ThisAddIn.log("Shutdown AppServer connections.", Config.LogLevel.INFO);
                        _serverSocket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Shutdown AppServer connections Failed. " + ex.ToString(), Config.LogLevel.ERROR);
                }
                try
                {
                    Globals.ThisAddIn.log("Close AppServer socket.", Config.LogLevel.INFO);
                    // Closing the listening socket makes a blocked Accept throw, which lets
                    // ListenClientConnect reach its exit check.
                    _serverSocket.Close();
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Close AppServer socket Failed. " + ex.ToString(), Config.LogLevel.ERROR);
                }
                // Nulling also ends CheckConn and ListenClientConnect at their next check.
                _serverSocket = null;
            }
        }

        #endregion

        #region Data Transmission

        /// <summary>
        /// Sends the same string to every connected client. It waits at most 2000 ms for the
        /// _clients lock, and if the lock is not acquired the message is dropped without notice.
        /// Monitor is re-entrant, so a failed Send that calls CloseOneConnect, which locks _clients
        /// again, does not deadlock on this thread.
        /// </summary>
        internal void Broadcast(string data)
        {
            if (Monitor.TryEnter(_clients, 2000))
            {
                try
                {
                    if (_clients.Count > 0)
                    {
                        // A snapshot copy, because a failed Send removes that client from _clients
                        // during the loop.
                        foreach (KeyValuePair<string, Socket> pair in _clients.ToArray())
                        {
                            // A failure to one client does not stop delivery to the others.
                            try { Send(pair.Value, data); }
                            catch { }
                        }
                    }
                }
                finally { Monitor.Exit(_clients); }
            }
        }

        /// <summary>
        /// Sends obj to one endpoint and blocks until a reply with the matching "exemsgid" arrives
        /// or the timeout runs out. ProcessRemote stores such a reply in _localSendWaitResponses
        /// instead of handling it; this method polls every 100 ms, so the default 15000 ms allows
        /// up to 150 checks. Returns null when the endpoint is unknown or the send fails, "" on
        /// timeout, and otherwise the raw JSON text of the reply.
        /// </summary>
        public string SendWait(int localMsgID, string endPoint, object obj, int timeout = 15000)
        {
            string ret = null;
            if (endPoint != null
                && _clients.ContainsKey(endPoint)
                && Send(_clients[endPoint], JsonConvert.SerializeObject(obj)))
            {
                while (timeout > 0 && !_localSendWaitResponses.ContainsKey(localMsgID))
                {
                    Thread.Sleep(100);
                    timeout -= 100;
                }

                // The id is removed even after a timeout, so a reply that lands between the last
                // poll and here is still taken.
                if (!_localSendWaitResponses.TryRemove(localMsgID, out ret))
                {
                    ret = "";
                }
            }

            return ret;
        }

        /// <summary>
        /// Serializes obj with JsonConvert and sends it; a null or unknown endpoint returns false
        /// without sending.
        /// </summary>
        internal bool Send(string endPoint, object obj)
        {
            return endPoint != null
                && _clients.ContainsKey(endPoint)
                && Send(_clients[endPoint], JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Sends the string unchanged, so the caller supplies already-formed JSON; a null or
        /// unknown endpoint returns false.
        /// </summary>
        internal bool Send(string endPoint, string cmd)
        {
            return endPoint != null
                && _clients.ContainsKey(endPoint)
                && Send(_clients[endPoint], cmd);
        }

        /// <summary>
        /// The bytes are not written to the socket; they go to a temp file and only its
        /// "write2file" command is sent.
        /// </summary>
        internal bool Send(string endPoint, byte[] data)
        {
            return endPoint != null
                && _clients.ContainsKey(endPoint)
                && Send(_clients[endPoint], data);
        }

        /// <summary>
        /// Interlocked.Increment gives each caller a distinct id even across threads; after
        /// int.MaxValue the counter wraps to int.MinValue.
        /// </summary>
        public static int NewMsgID()
        {
            return Interlocked.Increment(ref _msgID);
        }
        #region Preparing Connection of Addin
        /// <summary>
        /// Accept loop. Each accepted socket stops the shutdown countdown, is registered under its
        /// endpoint in all four per-client dictionaries, becomes the active add-in and gets its own
        /// receiver thread. Accept failures are logged and the loop goes on; it ends when
        /// _listenThread or _serverSocket is null, which CloseServer arranges.
        /// </summary>
        private void ListenClientConnect()
        {
            Globals.ThisAddIn.log("Run for Server Socket Listen", Config.LogLevel.INFO);

            while (true)
            {
                if (_serverSocket == null)
                {
                    break;
                }

                Globals.ThisAddIn.log("Try Socket Accept", Config.LogLevel.DEBUG);
                Socket clientSocket = null;
                try
                {
                    // Blocks until a client connects or the listening socket is closed.
                    clientSocket = _serverSocket.Accept();
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Socket Accept Failed. " + ex.ToString(), Config.LogLevel.INFO);
                    // A failed accept keeps the loop running; the null checks below decide whether
                    // to stop.
                    clientSocket = null;
                }

                // Checked after Accept returns because CloseServer may have run while it was
                // blocked.
                if (_listenThread == null || _serverSocket == null)
                {
                    break;
                }

                Globals.ThisAddIn.log("Socket Accepted", Config.LogLevel.DEBUG);

                if (clientSocket != null)
                {
                    // A connection cancels any running countdown; CloseOneConnect restarts it when
                    // the last client leaves.
                    _closingCountDown.Change(Timeout.Infinite, Timeout.Infinite);
                    // Also cancels a closing phase that a countdown tick has already started.
                    Globals.ThisAddIn.Closing = false;

                    Thread receiver = new Thread(ReceiveMessage);
                    string endpoint = clientSocket.RemoteEndPoint.ToString();
                    Globals.ThisAddIn.log(string.Format("Socket Accept {0}", endpoint), Config.LogLevel.INFO);
                    // All four dictionaries change together under one lock, the same one
                    // CloseOneConnect takes for removal.
                    lock (_clients)
                    {
                        _clients[endpoint] = clientSocket;
                        _buffers[endpoint] = new byte[Rain.Data.Utils.BUFFERLENGTH];
                        _receivers[endpoint] = receiver;
                        _lastReceiveTimes[endpoint] = DateTime.UtcNow;
                        // The newest connection becomes the target of replies sent to ActiveAddin.
                        Globals.ThisAddIn.ActiveAddin = endpoint;
                    }

                    // Started only after registration, so the first message it reads finds its
                    // endpoint in the dictionaries.
                    receiver.Start(clientSocket);

                    // Called only after the receiver thread has started.
                    Rain.Data.Utils.StartReceiveData(clientSocket);
                }
            }

            Globals.ThisAddIn.log("Done for Server Socket Listen", Config.LogLevel.INFO);
        }

        /// <summary>
        /// Answers an add-in with a "helloexe" message carrying role, connection mode and UI
        /// language. When a user is logged in it adds the user and avatar path, and when there is
        /// also a lesson with a positive ID it adds that lesson. User and lesson are serialized to
        /// JSON strings nested inside the JSON, the same shape ProcessRemote reads back with
        /// PopulateObject. Nothing is sent for a null or unknown endpoint, and send errors are only
        /// logged.
        /// </summary>
        private void SendHello(string endPoint)
        {
            Globals.ThisAddIn.log("Try send hello to addin", Config.LogLevel.DEBUG);
            Socket clientSocket = null;
            if (endPoint != null && _clients.ContainsKey(endPoint))
            {
                clientSocket = _clients[endPoint];
            }

            if (clientSocket == null) { return; }

            Globals.ThisAddIn.log("Send hello to addin", Config.LogLevel.INFO);
            try
            {
                if (Globals.ThisAddIn.IsLogin)
                {
                    // A lesson is only included when its ID is positive; an ID of 0 counts as no
                    // lesson.
                    if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.ID > 0)
                    {
                        Send(clientSocket, JsonConvert.SerializeObject(new
                        {
                            op = "helloexe",
                            role = "exe",
                            mode = (Globals.ThisAddIn.RainMessager.IsBluetooth ? "Bluetooth" : "WS"),
                            user = JsonConvert.SerializeObject(Globals.ThisAddIn.ActiveUser),
                            avaterfile = Globals.ThisAddIn.GetAvaterPath(),
                            lesson = JsonConvert.SerializeObject(Globals.ThisAddIn.ActiveLesson),
                            lang = ResourcesManager.CurrentUsedCultureName
                        }));
                    }
                    else
                    {
                        Send(clientSocket, JsonConvert.SerializeObject(new
                        {
                            op = "helloexe",
                            role = "exe",
                            mode = (Globals.ThisAddIn.RainMessager.IsBluetooth ? "Bluetooth" : "WS"),
                            user = JsonConvert.SerializeObject(Globals.ThisAddIn.ActiveUser),
                            avaterfile = Globals.ThisAddIn.GetAvaterPath(),
                            lang = ResourcesManager.CurrentUsedCultureName
                        }));
                    }
                }
                else
                {
                    Send(clientSocket, JsonConvert.SerializeObject(new
                    {
                        op = "helloexe",
                        role = "exe",
                        mode = (Globals.ThisAddIn.RainMessager.IsBluetooth ? "Bluetooth" : "WS"),
                        lang = ResourcesManager.CurrentUsedCultureName
                    }));
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Send hello to addin failed. " + ex.ToString(), Config.LogLevel.INFO);
            }
        }
        #endregion
        #region Sending
        /// <summary>
        /// Writes a string to a socket in pieces of at most 512 chars, each encoded to UTF-8 on its
        /// own. For a 1030-char string that gives 512, 512 and 6 chars; if char 512 is a high
        /// surrogate and more follow, the first piece is cut to 511 so the surrogate pair stays
        /// whole. Returns true only when every piece went out; an empty string sends nothing and
        /// still returns true. A send exception closes the connection through CloseOneConnect.
        /// </summary>
        private bool Send(Socket socket, string cmd)
        {
            bool sent = false;
            // A null or disconnected socket is logged and returns false without sending.
            if (socket != null && socket.Connected)
            {
                // Long commands appear in the log as their first 32 chars plus "...".
                Globals.ThisAddIn.log(string.Format("Try send data to addin({0}): {1}", socket.RemoteEndPoint, (cmd != null && cmd.Length > 40 ? cmd.Substring(0, 32) + "..." : cmd)), Config.LogLevel.INFO);
                string cmdShort = null;
                if (cmd.Length > 40)
                {
                    cmdShort = cmd.Substring(0, 32) + "...";
                }
                else
                {
                    cmdShort = cmd;
                }
                object locker;
                // This lock is held only to find or create the socket's own lock object, so the
                // sending below does not block other sockets.
                lock (sendLockers)
                {
                    if (!sendLockers.ContainsKey(socket) || sendLockers[socket] == null)
                    {
                        sendLockers[socket] = new object();
                    }

                    locker = sendLockers[socket];
                }

                try
                {
                    lock (locker)
                    {
                        // Checked again inside the lock, since another thread may have closed the
                        // socket while this one waited.
                        if (socket != null && socket.Connected)
                        {
                            Globals.ThisAddIn.log("Sending data to addin: " + cmdShort, Config.LogLevel.INFO);
                            List<char> chars = new List<char>(cmd);
                            int startIndex = 0;
                            int total = chars.Count;
                            while (startIndex != total)
                            {
                                // The limit counts chars, not bytes: a 512-char piece of non-ASCII
                                // text can encode to more than 512 bytes.
                                int bufferlength = chars.Count >= 512 ? 512 : chars.Count;
                                // Moving a trailing high surrogate to the next piece keeps each
                                // piece valid UTF-16 before it is encoded.
                                if (bufferlength < chars.Count && char.IsHighSurrogate(chars[bufferlength - 1]))
                                {
                                    bufferlength -= 1;
                                }

                                List<char> sendChars = chars.Take(bufferlength).ToList();
                                startIndex += bufferlength;
                                // The sent chars are dropped from the list so the next piece
                                // starts where this one ended.
                                chars = chars.Skip(bufferlength).ToList();

                                socket.Send(ENCODING.GetBytes(new string(sendChars.ToArray())));
                            }

                            sent = true;
                        }
                    }

                    if (sent) { Globals.ThisAddIn.log("Sent to addin: " + cmdShort, Config.LogLevel.INFO); }
                }                
                catch (Exception ex)
                {
                    // After a failed send the connection is closed without aborting its receiver
                    // thread.
                    Globals.ThisAddIn.log("Send data to addin failed. " + cmdShort + Environment.NewLine + ex.ToString(), Config.LogLevel.ERROR);

                    // 强制关闭
                    try { CloseOneConnect(socket, socket.RemoteEndPoint.ToString()); }
                    catch { }
                }
            }
            else
            {
                Globals.ThisAddIn.log("Send data to addin failed for disconnected. " + (cmd != null && cmd.Length > 40 ? cmd.Substring(0, 32) + "..." : cmd), Config.LogLevel.WARN);
            }

            return sent;
        }

        /// <summary>
        /// The bytes travel through a temp file; the add-in receives only its path in a
        /// "write2file" command.
        /// </summary>
        private bool Send(Socket socket, byte[] data)
        {
            return Send(socket, Write2File(data));
        }       
        #endregion

        #region Receiving
        /// <summary>
        /// Receive loop for one client, run on its own thread with the Socket as argument. Each
        /// message read by Rain.Data.Utils.ReceiveData refreshes the client's receive time and is
        /// parsed as JSON; its "op" decides whether it is handled right here, passed to
        /// RainMessager, or started on a new ProcessRemote thread. The loop ends on a read error,
        /// on an empty read from a disconnected socket, on "closeconnection", or on thread abort.
        /// </summary>
        private void ReceiveMessage(object clientSocket)
        {
            Socket socket = (Socket)clientSocket;
            // The key is read once; it matches the one ListenClientConnect used to register this
            // socket.
            string endPoint = socket.RemoteEndPoint.ToString();
            Globals.ThisAddIn.log("Run for Receive data from addin: " + endPoint, Config.LogLevel.INFO);
            while (true)
            {
                string cmd = null;
                try
                {
                    cmd = Rain.Data.Utils.ReceiveData(socket);
                }
                catch (ThreadAbortException)
                {
                    Globals.ThisAddIn.log("Thread Aborted for Receive data from addin", Config.LogLevel.INFO);
                    break;
                }
                catch (Exception ex)
                {
                    // A read error closes the connection; abortReceiver is false because this is
                    // the receiver thread itself.
                    Globals.ThisAddIn.log("Receive data from addin failed. " + ex.ToString(), Config.LogLevel.ERROR);
                    CloseOneConnect(socket, endPoint);

                    break;
                }

                Globals.ThisAddIn.log("Receive data from addin: " + (cmd != null && cmd.Length > 40 ? cmd.Substring(0, 32) + "..." : cmd), Config.LogLevel.INFO);
                // An empty read from a socket that is still connected is skipped and does not
                // refresh the receive time, so a client sending only empty data is still dropped
                // by CheckConn.
                if (string.IsNullOrEmpty(cmd))
                {
                    if (socket == null) { continue; }
                    if (socket.Connected) { continue; }
                    CloseOneConnect(socket, endPoint);

                    break;
                }

                lock (_clients)
                {
                    // Written under the _clients lock, the same one CloseOneConnect holds when it
                    // removes this entry.
                    _lastReceiveTimes[endPoint] = DateTime.UtcNow;
                }

                try
                {
                    // A message that is not valid JSON throws here and is only logged; the loop
                    // keeps reading.
                    JObject jcmd = JObject.Parse(cmd);

                    string cmdType = (string)jcmd["op"];
                    switch (cmdType)
                    {
                        // Login results are passed on unchanged to RainMessager.
                        case "loginsuccess":
                        case "loginconfirm":
                            Globals.ThisAddIn.RainMessager.SendLogin(cmd);
                            break;
                        case "bluetoothlogin":
                            {
                                // A missing or non-boolean "haslogin" makes this cast throw; the
                                // catch below logs it.
                                bool bluetoothLogined = (bool)jcmd["haslogin"];
                                Globals.ThisAddIn.RainMessager.SetBluetooth(true, bluetoothLogined);
                                break;
                            }
                        case "wslogin":
                            {
                                // Read before switching, so a reconnect happens only when leaving
                                // Bluetooth mode with a logged-in user.
                                bool leavingBluetooth = Globals.ThisAddIn.RainMessager.IsBluetooth;
                                Globals.ThisAddIn.RainMessager.SetBluetooth(false);
                                if (leavingBluetooth && Globals.ThisAddIn.ActiveUser.IsLogined)
                                {
                                    Globals.ThisAddIn.RainMessager.initConnection();
                                }
                                break;
                            }
                        case "closeconnection":
                            // The thread returns at once, so the closing log line below is not
                            // written.
                            CloseOneConnect(socket, endPoint);
                            return;
                        case "newmsgid":
                        case "helloexe":
                        case "useravatar":
                        case "connectserver":
                        case "beginslideshow":
                        case "showpresasync":
                        case "presentationcreated":
                        case "presentationupdated":
                        case "showpresentation":
                            // These ops first make the sender the active add-in, so replies that
                            // ProcessRemote sends to ActiveAddin reach this client.
                            Globals.ThisAddIn.ActiveAddin = endPoint;
                            // A new thread per command keeps slow work such as HTTP calls or waits
                            // off the receive loop; commands on separate threads may complete in
                            // any order.
                            Thread processThread = new Thread(ProcessRemote);
                            processThread.Start(cmd);
                            break;
                        case "tryhello":
                            // Answered at once on the receive thread; a failed reply is ignored.
                            try { Globals.ThisAddIn.SendTo(endPoint, new { op = "running" }); }
                            catch { }
                            break;
                        case "xintiao":
                            try
                            {
                                // Echoes the incoming "messageid"; a missing id makes the cast
                                // throw inside the try, and then no reply is sent.
                                Globals.ThisAddIn.SendTo(endPoint, new
                                {
                                    op = "xintiao",
                                    messageid = (int)jcmd["messageid"],
                                });
                            }
                            catch { }
                            break;
                        default:
                             // Ops not listed above also go to ProcessRemote, but ActiveAddin is
                             // left unchanged.
                             processThread = new Thread(ProcessRemote);
                            processThread.Start(cmd);
                            break;
                    }

                }
                catch (ThreadAbortException) { break; }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Preprocess addin data failed. " + ex.ToString(), Config.LogLevel.ERROR);
                }
            }

            Globals.ThisAddIn.log("Done for Receive data from addin: " + endPoint, Config.LogLevel.INFO);
        }

        /// <summary>
        /// Performs a GET for the add-in and replies with op "getjson", the same msgid and the
        /// result text. Outside Bluetooth mode it calls GetResponse, which prefixes
        /// Config.SERVER_HOST; in Bluetooth mode the request goes through
        /// RainMessager.SendStringMessage. A missing "timeout" makes the cast throw, which
        /// ProcessRemote logs, and no reply is sent.
        /// </summary>
        private void GetJson(JObject jcmd)
        {
            string msgid = (string)jcmd["msgid"];
            string url = (string)jcmd["url"];
            int timeout = (int)jcmd["timeout"];

            string ret = string.Empty;

            bool usingHTTP = !Globals.ThisAddIn.RainMessager.IsBluetooth;

            if (usingHTTP)
            {
                // retryTimes is left at 0, so there is a single attempt; ret is a serialized
                // CallRet.
                ret = GetResponse(url,
                    "GET",
                    Config.USEIEPROXY,
                    true,
                    null,
                    timeout);
            }
            else
            {
                object reqObj = new
                {
                    op = "getjson",
                    msgid = (string)jcmd["msgid"],
                    authstyle = "http",
                    url = (string)jcmd["url"],
                    method = "get",
                    timeout = (int)jcmd["timeout"],
                    cType = "text/json",
                };

                ret = Globals.ThisAddIn.RainMessager.SendStringMessage(reqObj);
            }

            object obj = new
            {
                op = "getjson",
                msgid = msgid,
                result = ret
            };
            // The reply goes to whichever add-in is active when it is sent.
            Globals.ThisAddIn.AddinsServer.Send(Globals.ThisAddIn.ActiveAddin, obj);
        }

        /// <summary>
        /// Downloads a string from a full URL, with no server prefix, and replies with op
        /// "downloadstring" and the same msgid. On failure ret stays empty, so the add-in still
        /// gets a reply, with an empty result.
        /// </summary>
        private void DownloadString(JObject jcmd)
        {
            string msgid = (string)jcmd["msgid"];
            string url = (string)jcmd["url"];

            bool usingHTTP = !Globals.ThisAddIn.RainMessager.IsBluetooth;

            string ret = string.Empty;


            if (usingHTTP)
            {
                try
                {
                    RainWebClient wc = new RainWebClient();
                    // When a proxy applies to this URL and Config.USEIEPROXY is off, an empty
                    // WebProxy replaces it so the request goes direct.
                    if (wc.Proxy != null
                        && !wc.Proxy.IsBypassed(new Uri(url))
                        && !Config.USEIEPROXY)
                    {
                        wc.Proxy = new WebProxy();
                    }

                    ret = wc.DownloadString(url);
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Download string failed. " + ex.ToString(), Config.LogLevel.ERROR);
                }
            }
            else
            {
                // In Bluetooth mode the request object carries msgid, auth style and URL but no
                // op.
                object reqObj = new
                {
                    msgid = msgid,
                    authstyle = "http",
                    url = url
                };

                ret = Globals.ThisAddIn.RainMessager.SendStringMessage(reqObj);
            }

            object obj = new { op = "downloadstring", msgid = msgid, result = ret };
            Globals.ThisAddIn.AddinsServer.Send(Globals.ThisAddIn.ActiveAddin, obj);
        }

        /// <summary>
        /// Creates an empty temp file with Path.GetTempFileName, writes the bytes to it and returns
        /// the "write2file" command naming that path. The file is left in place for the add-in to
        /// read.
        /// </summary>
        private string Write2File(byte[] data)
        {
            string tempFile = Path.GetTempFileName();
            // OpenOrCreate opens the file GetTempFileName has just made, so writing starts at
            // offset 0.
            using (FileStream fs = new FileStream(tempFile, FileMode.OpenOrCreate))
            {
                fs.Write(data, 0, data.Length);
            }
            return JsonConvert.SerializeObject(new { op = "write2file", tempfilepath = tempFile });
        }

        /// <summary>
        /// Fetches binary data for the add-in and hands it over as a temp file. On the HTTP path
        /// the downloaded bytes are prefixed with DataTransmission.HeadBytes, the int 1 and msgid
        /// as an int, each int written by BitConverter in machine byte order; for msgid "42" on a
        /// little-endian machine that is the head bytes, 01 00 00 00, 2A 00 00 00, then the
        /// payload. In Bluetooth mode the bytes from RainMessager.SendByteMessage are used as they
        /// are.
        /// </summary>
        private void DownloadData(JObject jcmd)
        {
            string msgid = (string)jcmd["msgid"];
            string url = (string)jcmd["url"];

            byte[] data = null;

            bool usingHTTP = !Globals.ThisAddIn.RainMessager.IsBluetooth;

            if (usingHTTP)
            {
                // No download is tried when the network is reported down or the URL is empty; data
                // then stays null.
                if (Globals.ThisAddIn.RainMessager.IsNetworkOK)
                {
                    if (!string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            RainWebClient wc = new RainWebClient();
                            if (wc.Proxy != null
                                && !wc.Proxy.IsBypassed(new Uri(url))
                                && !Config.USEIEPROXY)
                            {
                                wc.Proxy = new WebProxy();
                            }
                            byte[] downloaded = wc.DownloadData(url);

                            List<byte> convertedData = new List<byte>();
                            convertedData.AddRange(DataTransmission.HeadBytes);
                            convertedData.AddRange(BitConverter.GetBytes(1));
                            // A msgid that is not a number throws here; the catch logs it and data
                            // stays null.
                            convertedData.AddRange(BitConverter.GetBytes(Convert.ToInt32(msgid)));
                            convertedData.AddRange(downloaded);

                            data = convertedData.ToArray();
                        }
                        catch (Exception ex)
                        {
                            Globals.ThisAddIn.log("Download data failed. " + ex.ToString(), Config.LogLevel.ERROR);
                        }
                    }
                }
            }
            else
            {
                object reqObj = new
                {
                    msgid = msgid,
                    requesttype = "http",
                    authstyle = "file",
                    filepath = url
                };

                // The URL is sent as "filepath" with request type "http" and auth style "file".
                data = Globals.ThisAddIn.RainMessager.SendByteMessage(reqObj);
            }

            // A msgid that could not be converted above fails again in this branch, outside any
            // try, so ProcessRemote logs it and the add-in gets no reply.
            if (data == null)
            {
                // Nothing came: the add-in still gets its message id, with no data.
                data = DataTransmission.HeadBytes.Concat(BitConverter.GetBytes(1)).Concat(BitConverter.GetBytes(Convert.ToInt32(msgid))).ToArray();
            }

            // Write2File already returns the command text, so the string overload of Send is used
            // to deliver it to ActiveAddin.
            Globals.ThisAddIn.AddinsServer.Send(Globals.ThisAddIn.ActiveAddin, Write2File(data));
        }

        /// <summary>
        /// POSTs JSON for the add-in and replies with op "postjson", the same msgid and the result.
        /// The body is the "jsonobj" token or, when "jsonPath" is set, the file at that path parsed
        /// as UTF-8 JSON, which replaces it. Like GetJson it uses GetResponse with a single
        /// attempt, or RainMessager in Bluetooth mode; a missing "timeout" throws before any
        /// request.
        /// </summary>
        private void PostJson(JObject jcmd)
        {
            string msgid = (string)jcmd["msgid"];
            object jsonobj = jcmd["jsonobj"];
            string url = (string)jcmd["url"];
            int timeout = (int)jcmd["timeout"];

            string ret = string.Empty;

            bool usingHTTP = !Globals.ThisAddIn.RainMessager.IsBluetooth;

            string jsonPath = (string)jcmd["jsonPath"];
            if (!string.IsNullOrEmpty(jsonPath))
            {
                byte[] data = null;
                // OpenOrCreate creates the file if it does not exist, so a missing path reads as
                // zero bytes rather than failing.
                using (FileStream fs = new FileStream(jsonPath, FileMode.OpenOrCreate))
                {
                    data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                }

                // The token from "jsonobj" is discarded in favor of the file contents.
                jsonobj = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data));
            }

            if (usingHTTP)
            {
                // GetResponse writes the body only when jsonobj is not null.
                ret = GetResponse(url,
                    "POST",
                    Config.USEIEPROXY,
                    true,
                    jsonobj,
                    timeout);
            }
            else
            {
                object reqObj = new
                {
                    msgid = msgid,
                    authstyle = "http",
                    url = url,
                    method = "post",
                    jsonObj = jsonobj,
                    timeout = timeout,
                    cType = "text/json"
                };

                ret = Globals.ThisAddIn.RainMessager.SendStringMessage(reqObj);
            }

            object obj = new { op = "postjson", msgid = msgid, result = ret };
            Globals.ThisAddIn.AddinsServer.Send(Globals.ThisAddIn.ActiveAddin, obj);
        }

        /// <summary>
        /// 完整展示Response的状态
        /// </summary>
        private string GetResponse(string url_sub,
            string method,
            bool useIEProxy,
            bool usingConfigProxy,
            object jsonObj = null,
            int timeout = 100000,
            int retryTimes = 0,
            int sleepBeforeRetry = 0)
        {
            // Sends one request to Config.SERVER_HOST + url_sub and always returns a serialized
            // CallRet, never an exception. A network reported down returns BadRequest at once. A
            // proxy that applies to the URL is kept when useIEProxy is true and replaced by an
            // empty WebProxy, a direct connection, when it is false. TrustFailure or SendFailure
            // switches Config.SERVER_INDEX to 1 and retries once; a ConnectFailure through a proxy
            // retries once with useIEProxy flipped and usingConfigProxy false, so there is no
            // second flip.
            bool usingHasProxy = false;

            try
            {
                if (!Globals.ThisAddIn.RainMessager.IsNetworkOK)
                {
                    return JsonConvert.SerializeObject(new CallRet(HttpStatusCode.BadRequest, RainData.Properties.Resources.String_GENERAL_NETWORKNOTAVAILABLE));
                }

                HttpWebRequest httpWebRequest = WebRequest.Create(Config.SERVER_HOST + url_sub) as HttpWebRequest;
                httpWebRequest.Method = method;
                httpWebRequest.Timeout = timeout;
                httpWebRequest.ContentType = "text/json";


                // usingHasProxy records that a proxy applied, whether or not it is then used; only
                // then may a ConnectFailure retry with the other proxy setting.
                if (httpWebRequest.Proxy != null && !httpWebRequest.Proxy.IsBypassed(httpWebRequest.RequestUri))
                {
                    usingHasProxy = true;
                    if (!useIEProxy)
                    {
                        httpWebRequest.Proxy = new WebProxy();
                    }
                }

                // The body is written before the response is requested; with no jsonObj the
                // request has no body.
                if (jsonObj != null)
                {
                    using (StreamWriter sw = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        sw.Write(JsonConvert.SerializeObject(jsonObj, Formatting.None));
                        sw.Flush();
                        sw.Close();
                    }
                }

                // Trust, send and connect failures are rethrown from here into the catch below;
                // other failures come back as a BadRequest CallRet.
                CallRet response = GetResponse(httpWebRequest,retryTimes, sleepBeforeRetry);

                // The proxy choice that got a response is stored, so later calls start with it.
                // For example, with Config.USEIEPROXY true, a connect failure through the proxy
                // and a direct retry that succeeds, Config.USEIEPROXY becomes false.
                if (Config.USEIEPROXY != useIEProxy)
                {
                    Config.USEIEPROXY = useIEProxy;
                }

                return JsonConvert.SerializeObject(response);
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    if ((ex as WebException).Status == WebExceptionStatus.TrustFailure
                        || (ex as WebException).Status == WebExceptionStatus.SendFailure)
                    {
                        // The retry happens only when SERVER_INDEX is not already 1, so this
                        // branch recurses at most once.
                        if (Config.SERVER_INDEX != 1)
                        {
                            Config.SERVER_INDEX = 1;
                            return GetResponse(url_sub,
                                                method,
                                                useIEProxy,
                                                usingConfigProxy,
                                                jsonObj,
                                                timeout,
                                                retryTimes,
                                                sleepBeforeRetry);
                        }
                    }
                }
                // Reached when the SERVER_INDEX retry did not apply; a connect failure with no
                // proxy in play goes straight to the BadRequest result.
                if (ex is WebException
                    && (ex as WebException).Status == WebExceptionStatus.ConnectFailure
                    && usingHasProxy
                    && usingConfigProxy)
                {
                    return GetResponse(url_sub,
                        method,
                        !useIEProxy,
                        false, jsonObj, timeout, retryTimes, sleepBeforeRetry);
                }

                // All other failures become a BadRequest CallRet holding the exception.
                return JsonConvert.SerializeObject(new CallRet(HttpStatusCode.BadRequest, ex));
            }
        }

        /// <summary>
        /// Gets the response and reads its body into a CallRet with the response's status code.
        /// Trust, send and connect failures are rethrown for the caller's fallbacks; other
        /// exceptions, including HTTP error statuses that HttpWebRequest raises as a WebException,
        /// retry while retryTimes is positive and otherwise become BadRequest. With retryTimes 2
        /// there are at most three attempts, with sleepBeforeRetry ms between them.
        /// </summary>
        private CallRet GetResponse(HttpWebRequest httpWebRequest,int retryTimes,int sleepBeforeRetry)
        {
            HttpWebResponse response = null;
            try
            {
                response = httpWebRequest.GetResponse() as HttpWebResponse;
            }
            catch(Exception ex)
            {
                if (ex is WebException)
                {
                    if ((ex as WebException).Status == WebExceptionStatus.TrustFailure
                        || (ex as WebException).Status == WebExceptionStatus.SendFailure
                        || (ex as WebException).Status == WebExceptionStatus.ConnectFailure)
                    {
                        // Passed up to the string GetResponse, which handles these by switching
                        // the server index or the proxy setting.
                        throw ex;
                    }
                }

                // With no retries left the exception is wrapped in the result, not thrown.
                if (retryTimes <= 0)
                {
                    return new CallRet(HttpStatusCode.BadRequest, ex);
                }
                else
                {
                    if (sleepBeforeRetry > 0)
                    {
                        Thread.Sleep(sleepBeforeRetry);
                    }

                    return GetResponse(httpWebRequest, retryTimes - 1, sleepBeforeRetry);
                }
            }

            if (response != null)
            {
                HttpStatusCode resultCode = response.StatusCode;

                // A response with one of these statuses is retried while attempts remain; with
                // none left it is returned like any other.
                if (retryTimes > 0)
                {
                    if (resultCode == HttpStatusCode.ServiceUnavailable || resultCode == HttpStatusCode.InternalServerError
                            || resultCode == HttpStatusCode.RequestTimeout || resultCode == HttpStatusCode.NotFound
                            || resultCode == HttpStatusCode.Forbidden
                            || resultCode == HttpStatusCode.GatewayTimeout
                        )
                    {
                        if (sleepBeforeRetry > 0)
                        {
                            Thread.Sleep(sleepBeforeRetry);
                        }
                        return GetResponse(httpWebRequest, retryTimes - 1, sleepBeforeRetry);
                    }
                }
                

                // The body is read to the end as text and stored with the status code.
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    string content = sr.ReadToEnd();

                    return new CallRet(resultCode, content);
                }
            }
            else
            {
                // Used when GetResponse returned something that is not an HttpWebResponse.
                return new CallRet(HttpStatusCode.BadRequest, "No response is got.");
            }
        }

        /// <summary>
        /// Hands the whole command to Utils.PutFileWithoutKey and replies to ActiveAddin with op
        /// "putqiniu", the same msgid and the returned string.
        /// </summary>
        private void PutFileWithoutKey(Newtonsoft.Json.Linq.JObject jcmd)
        {
            string msgid = (string)jcmd["msgid"];
            string ret = Utils.PutFileWithoutKey(jcmd);
            object obj = new { op = "putqiniu", msgid = msgid, result = ret };
            Globals.ThisAddIn.AddinsServer.Send(Globals.ThisAddIn.ActiveAddin, obj);
        }

        #endregion
        /// <summary>
        /// Closes one client and removes all of its entries; each step checks first, so a repeated
        /// call for the same client finds the entries gone. Callers are the receiver thread, a
        /// failed Send and CheckConn. When this was the last client, the countdown restarts with
        /// due time 0.
        /// </summary>
        private void CloseOneConnect(Socket clientSocket, string endPoint, bool abortReceiver = false)
        {
            Globals.ThisAddIn.log("Close one connection from addin", Config.LogLevel.INFO);
            // Clearing ActiveAddin first keeps replies from being routed to a client that is being
            // closed.
            if (Globals.ThisAddIn.ActiveAddin == endPoint)
            {
                Globals.ThisAddIn.ActiveAddin = null;
            }

            // Callers may pass only the endpoint; the socket is then looked up.
            if (clientSocket == null && endPoint != null && _clients.ContainsKey(endPoint))
            {
                clientSocket = _clients[endPoint];
            }

            if (clientSocket != null)
            {
                lock (sendLockers)
                {
                    // A Send already holding the old lock finishes; the next Send makes a fresh
                    // lock and then finds the socket not connected.
                    sendLockers.Remove(clientSocket);
                }
                Rain.Data.Utils.AbortThread(clientSocket);
                // Shutdown and Close failures are ignored so the dictionary cleanup below runs
                // regardless.
                try
                {
                    if (clientSocket.Connected)
                    {
                        clientSocket.Shutdown(SocketShutdown.Both);
                    }
                    clientSocket.Close();
                }
                catch { }
            }

            if (endPoint != null)
            {
                lock (_clients)
                {
                    if (_clients.ContainsKey(endPoint))
                    {
                        _clients.Remove(endPoint);
                    }
                    if (_buffers.ContainsKey(endPoint))
                    {
                        _buffers.Remove(endPoint);
                    }
                    if (_receivers.ContainsKey(endPoint))
                    {
                        // Only CheckConn asks for this; the receiver thread calling here for
                        // itself must not abort its own thread.
                        if (abortReceiver)
                        {
                            try
                            {
                                _receivers[endPoint].Abort();
                            }
                            catch { }
                        }
                        _receivers.Remove(endPoint);
                    }
                    if (_lastReceiveTimes.ContainsKey(endPoint))
                    {
                        _lastReceiveTimes.Remove(endPoint);
                    }

                    if (_clients.Count == 0)
                    {
                        // Due time 0 makes the first tick run at once; that tick only starts the
                        // closing phase, so quitting still waits _closingWaitTime.
                        _closingCountDown.Change(0, _closingCountDownInterval);
                    }
                }
            }
        }

        /// <summary>
        /// Handles one add-in command on its own thread. A command with a positive integer
        /// "exemsgid" is first offered to _localSendWaitResponses as a SendWait reply; if TryAdd
        /// succeeds nothing else happens, and if that id is already present the command is
        /// processed normally. Other commands are dispatched on "op": network requests are
        /// performed and answered with the same msgid, user, lesson and window state is updated, UI
        /// work goes through Dispatcher.Invoke, and unknown ops are forwarded to RainMessager. Any
        /// exception is logged and the command is dropped.
        /// </summary>
        private void ProcessRemote(object cmd)
        {
            try
            {
                JObject jcmd = JObject.Parse(cmd as string);

                // Only an integer token counts; a string "exemsgid" goes through normal dispatch.
                if (jcmd["exemsgid"] != null && jcmd["exemsgid"].Type == JTokenType.Integer)
                {
                    try 
                    {
                        int exemsgid = (int)jcmd["exemsgid"];
                        // Zero and negative ids are never taken as replies.
                        if (exemsgid > 0)
                        {
                            if (_localSendWaitResponses.TryAdd(exemsgid, cmd as string))
                            {
                                return;
                            }
                        }
                    }
                    catch { }
                }

                string cmdType = (string)jcmd["op"];
                switch (cmdType)
                {
                    case "downloadstring":
                        DownloadString(jcmd);
                        break;
                    case "downloaddata":
                        DownloadData(jcmd);
                        break;
                    case "postjson":
                        PostJson(jcmd);
                        break;
                    case "getjson":
                        GetJson(jcmd);
                        break;
                    case "putqiniu":
                        PutFileWithoutKey(jcmd);
                        break;
                    // Replies to the active add-in with its own "addinmsgid" echoed and a new
                    // "exemsgid" from RainProtocol.NewMsgID, not from this class's counter.
                    case "newmsgid":
                        {
                            // Without a known active add-in no reply is sent.
                            if (Globals.ThisAddIn.ActiveAddin != null
                                && _clients.ContainsKey(Globals.ThisAddIn.ActiveAddin))
                            {
                                // A missing "addinmsgid" throws here and is logged by the outer
                                // catch.
                                int addinmsgid = (int)jcmd["addinmsgid"];
                                int exemsgid = RainProtocol.NewMsgID();

                                Send(_clients[Globals.ThisAddIn.ActiveAddin], JsonConvert.SerializeObject(new
                                {
                                    op = "newmsgid",
                                    role = "exe",
                                    addinmsgid = addinmsgid,
                                    exemsgid = exemsgid
                                }));
                            }

                            break;
                        }
                    // Brings this side in line with what the add-in reports, then answers. The
                    // order is language, user, lesson, then SendHello, so the reply already
                    // reflects the adopted state; user and lesson broadcasts follow only when they
                    // changed.
                    case "helloexe":
                        {
                            Globals.ThisAddIn.log("Receive hello from addin", Config.LogLevel.DEBUG);
                            try
                            {
                                if (jcmd["lang"] != null)
                                {
                                    Globals.ThisAddIn.log("Populate culture info", Config.LogLevel.DEBUG);
                                    try
                                    {
                                        string lang = (string)jcmd["lang"];
                                        // The culture is changed only when it differs from the
                                        // current one.
                                        if (!string.Equals(lang, ResourcesManager.CurrentUsedCultureName))
                                        {
                                            ResourcesManager.ChangeCulture(lang);
                                        }
                                    }
                                    catch (Exception ex) { Globals.ThisAddIn.log("Populate culture info failed. " + ex.ToString(), Config.LogLevel.ERROR); }
                                }

                                bool needBroadcast = false;

                                RainUser rainUser = null;
                                if (jcmd["user"] != null)
                                {
                                    Globals.ThisAddIn.log("Populate addin user info", Config.LogLevel.DEBUG);
                                    rainUser = new RainUser();
                                    try
                                    {
                                        // "user" is itself a JSON string, parsed with the "s"
                                        // (sortable ISO 8601) date format into a fresh RainUser.
                                        JsonConvert.PopulateObject(
                                            (string)jcmd["user"],
                                            rainUser,
                                            new JsonSerializerSettings
                                            {
                                                DateFormatString = "s"
                                            });
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ThisAddIn.log("Populate addin user info failed. " + ex.ToString(), Config.LogLevel.ERROR);
                                    }
                                }

                                // An add-in user that is not logged in never logs this side out
                                // here; that only happens in "updateuser".
                                if (rainUser != null && rainUser.IsLogined)
                                {
                                    Globals.ThisAddIn.log("Addin user is logined", Config.LogLevel.DEBUG);
                                    // The add-in's user is adopted only when UserID or Auth
                                    // differ; the same user leaves everything untouched.
                                    if (Globals.ThisAddIn.ActiveUser.UserID != rainUser.UserID
                                        || Globals.ThisAddIn.ActiveUser.Auth != rainUser.Auth)
                                    {
                                        Globals.ThisAddIn.log("Relogin for that users are different.", Config.LogLevel.DEBUG);

                                        needBroadcast = true;

                                        if (Globals.ThisAddIn.RainMessager == null)
                                        {
                                            // A messager is created first because the steps below
                                            // call into it.
                                            Globals.ThisAddIn.RainMessager = new RainMessager(false);
                                        }

                                        Globals.ThisAddIn.ActiveUser.update((string)jcmd["user"]);
                                        if (jcmd["avaterfile"] != null && jcmd["avaterfile"].Type == JTokenType.String)
                                        {
                                            UpdateAvater((string)jcmd["avaterfile"], false);
                                        }

                                        bool usingBTUser = false;
                                        // Any "mode" other than "Bluetooth", or none at all,
                                        // selects the non-Bluetooth mode.
                                        if (jcmd["mode"] != null && (string)jcmd["mode"] == "Bluetooth")
                                        {
                                            usingBTUser = true;
                                        }
                                        if (Globals.ThisAddIn.RainMessager.IsBluetooth != usingBTUser)
                                        {
                                            Globals.ThisAddIn.RainMessager.SetBluetooth(usingBTUser);
                                        }
                                        Globals.ThisAddIn.updateLoginBtn(Globals.ThisAddIn.ActiveUser);

                                        // The server connection is started only outside Bluetooth
                                        // mode.
                                        if (!Globals.ThisAddIn.RainMessager.IsBluetooth)
                                        {
                                            Globals.ThisAddIn.RainMessager.initConnection();
                                        }
                                    }
                                }

                                bool asyncLessons = false;
                                RainLesson lesson = null;
                                if (jcmd["lesson"] != null)
                                {
                                    Globals.ThisAddIn.log("Populate addin lesson info", Config.LogLevel.DEBUG);
                                    // Placeholder filled from the add-in's JSON; if parsing fails
                                    // its fields keep the constructor values.
                                    lesson = new RainLesson("", 0, 0, "", "", "", 0, null);
                                    try
                                    {
                                        JsonConvert.PopulateObject(
                                            (string)jcmd["lesson"],
                                            lesson,
                                            new JsonSerializerSettings
                                            {
                                                DateFormatString = "s"
                                            });
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ThisAddIn.log("Populate addin lesson info failed. " + ex.ToString(), Config.LogLevel.ERROR);
                                    }
                                }

                                try
                                {
                                    // With no user logged in here, lesson data is cleared whatever
                                    // the add-in sent.
                                    if (!Globals.ThisAddIn.IsLogin)
                                    {
                                        Globals.ThisAddIn.log("Clear lesson data for no user logined.", Config.LogLevel.DEBUG);
                                        Globals.ThisAddIn.ClearLessonData();
                                    }
                                    else if (lesson != null && lesson.ID > 0)
                                    {
                                        Globals.ThisAddIn.log("Addin Lesson is started.", Config.LogLevel.DEBUG);
                                        // An equal lesson ID keeps the current lesson object and
                                        // its data.
                                        if (Globals.ThisAddIn.ActiveLesson == null
                                            || Globals.ThisAddIn.ActiveLesson.ID != lesson.ID)
                                        {
                                            Globals.ThisAddIn.log("Clear exe lesson data for that lessons are different.", Config.LogLevel.DEBUG);
                                            Globals.ThisAddIn.ClearLessonData();

                                            Globals.ThisAddIn.log("Set new lesson data.", Config.LogLevel.DEBUG);
                                            // ActiveLesson gets a new object built from the parsed
                                            // fields, not the parsed object itself.
                                            Globals.ThisAddIn.ActiveLesson = new RainLesson(lesson.Title
                                                , lesson.ID
                                                , lesson.ClassroomID
                                                , lesson.QRCodeURL
                                                , lesson.InviteCode
                                                , lesson.QRCodeText
                                                , lesson.Clone
                                                , lesson.CloneClassrooms);

                                            asyncLessons = true;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ThisAddIn.log("Async addin lesson info failed. " + ex.ToString(), Config.LogLevel.ERROR);
                                }

                                // ActiveAddin was set to the sender by ReceiveMessage before this
                                // thread started.
                                SendHello(Globals.ThisAddIn.ActiveAddin);

                                if (needBroadcast)
                                {
                                    Globals.ThisAddIn.log("Broadcast with user info.", Config.LogLevel.DEBUG);
                                    BroadcastUser();
                                }

                                if (asyncLessons)
                                {
                                    Globals.ThisAddIn.log("Broadcast with lesson info.", Config.LogLevel.DEBUG);
                                    BroadcastLesson();
                                    Globals.ThisAddIn.log("Request lessonresume for window size and position.", Config.LogLevel.DEBUG);
                                    // The "lessonresume" request is sent only when NIsShown is
                                    // false.
                                    if (!Globals.ThisAddIn.NIsShown)
                                    {
                                        Globals.ThisAddIn.SendToActiveClient(new
                                        {
                                            op = "lessonresume",
                                            lessonid = Globals.ThisAddIn.ActiveLesson.ID
                                        });
                                    }
                                }
                            }
                            catch (Exception ex) 
                            { 
                                Globals.ThisAddIn.log("Response helloexe to addin failed. " + ex.ToString(), Config.LogLevel.ERROR); 
                            }

                            break;
                        }
                    // Changes the culture only when it differs; errors are ignored.
                    case "updatelang":
                        {
                            if (jcmd["lang"] != null)
                            {
                                try
                                {
                                    string lang = (string)jcmd["lang"];
                                    if (!string.Equals(lang, ResourcesManager.CurrentUsedCultureName))
                                    {
                                        ResourcesManager.ChangeCulture(lang);
                                    }
                                }
                                catch { }
                            }
                            break;
                        }
                    // Makes this side follow the add-in's user. A different logged-in user is
                    // adopted as in "helloexe"; a logged-out user logs this side out, closes the
                    // messager connection and clears its data. Any change is broadcast to every
                    // client including the sender, while an identical UserID and Auth does
                    // nothing.
                    case "updateuser":
                        {
                            RainUser rainUser = new RainUser();
                            if (jcmd["user"] != null)
                            {
                                // Unlike in "helloexe", a parse failure here is not caught locally
                                // and ends the command in the outer catch.
                                JsonConvert.PopulateObject(
                                    (string)jcmd["user"],
                                    rainUser,
                                    new JsonSerializerSettings
                                    {
                                        DateFormatString = "s"
                                    });
                            }

                            if (Globals.ThisAddIn.ActiveUser.UserID != rainUser.UserID
                                || Globals.ThisAddIn.ActiveUser.Auth != rainUser.Auth)
                            {
                                if (rainUser.IsLogined)
                                {
                                    if (Globals.ThisAddIn.RainMessager == null)
                                    {
                                        Globals.ThisAddIn.RainMessager = new RainMessager(false);
                                    }

                                    Globals.ThisAddIn.ActiveUser.update((string)jcmd["user"]);
                                    if (jcmd["avaterfile"] != null && jcmd["avaterfile"].Type == JTokenType.String)
                                    {
                                        UpdateAvater((string)jcmd["avaterfile"], false);
                                    }
                                    Globals.ThisAddIn.updateLoginBtn(Globals.ThisAddIn.ActiveUser);

                                    if (!Globals.ThisAddIn.RainMessager.IsBluetooth)
                                    {
                                        Globals.ThisAddIn.RainMessager.initConnection();
                                    }
                                }
                                else if (Globals.ThisAddIn.ActiveUser.IsLogined)
                                {
                                    // Logs out only when a user was logged in on this side.
                                    Globals.ThisAddIn.ActiveUser.Logout();

                                    if (Globals.ThisAddIn.RainMessager != null)
                                    {
                                        Globals.ThisAddIn.RainMessager.CloseConnection();
                                        Globals.ThisAddIn.RainMessager.ClearData();
                                    }
                                }

                                BroadcastUser();
                            }

                            break;
                        }
                    // Loads the avatar from "file" only when a user is logged in, has no avatar
                    // image yet and "uid" matches; the update is then broadcast.
                    case "updateavatar":
                        {
                            if (Globals.ThisAddIn.IsLogin && Globals.ThisAddIn.ActiveUser.avatarImage == null)
                            {
                                int uid = (int)jcmd["uid"];
                                if (Globals.ThisAddIn.ActiveUser.UserID == uid)
                                {
                                    UpdateAvater((string)jcmd["file"], true);
                                }
                            }

                            break;
                        }
                    // Answers an add-in asking for the avatar of user "uid", with an optional
                    // integer "addinmsgid" that defaults to -1.
                    case "useravatar":
                        {
                            int addinmsgid = -1;
                            if (jcmd["addinmsgid"] != null && jcmd["addinmsgid"].Type == JTokenType.Integer)
                            {
                                addinmsgid = (int)jcmd["addinmsgid"];
                            }

                            if ((int)jcmd["uid"] == Globals.ThisAddIn.ActiveUser.UserID)
                            {
                                // Waits up to 100000 ms, polling every 100 ms (1000 checks), while
                                // an avatar download is in progress.
                                int wait = 100000;

                                while (wait > 0 && Globals.ThisAddIn.DownloadingUserAvatar)
                                {
                                    Thread.Sleep(100);
                                    wait -= 100;
                                }

                                // Still having no image after the wait starts a fetch; otherwise
                                // the existing avatar is sent back to the active add-in with its
                                // message id.
                                if (Globals.ThisAddIn.IsLogin && Globals.ThisAddIn.ActiveUser.avatarImage == null)
                                {
                                    Globals.ThisAddIn.TryGetAvatar(Globals.ThisAddIn.ActiveUser);
                                }
                                else
                                {
                                    Globals.ThisAddIn.TryResetAvatar(Globals.ThisAddIn.ActiveAddin, addinmsgid);
                                }
                            }
                            else if (addinmsgid > 0)
                            {
                                // For another user an empty "file" is returned with the add-in's
                                // id as "exemsgid"; without a positive id nothing is sent.
                                Globals.ThisAddIn.SendToActiveClient(
                                    new
                                    {
                                        op = "updateavatar",
                                        file = "",
                                        uid = (int)jcmd["uid"],
                                        exemsgid = addinmsgid
                                    });
                            }
                            break;
                        }
                    // Applies the add-in's user config to the current user, then echoes the raw
                    // command to every connected client, including the sender.
                    case "updateuserconf":
                        {
                            RainUserConfig userConf = new RainUserConfig();
                            if (jcmd["conf"] != null)
                            {
                                JsonConvert.PopulateObject(
                                    (string)jcmd["conf"],
                                    userConf,
                                    new JsonSerializerSettings
                                    {
                                        DateFormatString = "s"
                                    });
                            }

                            // A null ActiveUser only skips applying the config; the broadcast
                            // still happens.
                            if (Globals.ThisAddIn.ActiveUser != null)
                            {
                                Globals.ThisAddIn.ActiveUser.PPT_Config_Data.SetProperties(userConf);
                            }

                            string cmdStr = cmd as string;
                            if (!string.IsNullOrEmpty(cmdStr))
                            {
                                Broadcast(cmdStr);
                            }
                            break;
                        }
                    // Mirrors the add-in's lesson: no lesson or an ID of 0 or less clears an
                    // active lesson, a different ID replaces it, and the same ID changes nothing.
                    // Only a clear or a replace is broadcast.
                    case "updatelesson":
                        {
                            bool needBroadcast = false;
                            RainLesson lesson = null;
                            if (jcmd["lesson"] != null)
                            {
                                Globals.ThisAddIn.log("Populate addin lessons info with main thread.", Config.LogLevel.DEBUG);
                                lesson = new RainLesson("", 0, 0, "", "", "", 0, null);
                                try
                                {
                                    JsonConvert.PopulateObject(
                                        (string)jcmd["lesson"],
                                        lesson,
                                        new JsonSerializerSettings
                                        {
                                            DateFormatString = "s"
                                        });
                                }
                                catch (Exception ex)
                                {
                                    Globals.ThisAddIn.log("Populate addin lesson info failed. " + ex.ToString(), Config.LogLevel.ERROR);
                                }
                            }

                            try
                            {
                                // Both a missing "lesson" and an ID of 0 or less mean the add-in
                                // has no lesson.
                                if (lesson == null || lesson.ID <= 0)
                                {
                                    Globals.ThisAddIn.log("Addin lesson is closed.", Config.LogLevel.DEBUG);
                                    if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.ID > 0)
                                    {
                                        Globals.ThisAddIn.log("Clear exe lesson data.", Config.LogLevel.DEBUG);
                                        Globals.ThisAddIn.ClearLessonData();
                                        needBroadcast = true;
                                    }
                                    
                                }
                                else if (Globals.ThisAddIn.ActiveLesson == null
                                    || Globals.ThisAddIn.ActiveLesson.ID != lesson.ID)
                                {
                                    Globals.ThisAddIn.log("Clear exe lesson data for that lessons are different.", Config.LogLevel.DEBUG);
                                    Globals.ThisAddIn.ClearLessonData();

                                    Globals.ThisAddIn.log("Set new lesson data.", Config.LogLevel.DEBUG);
                                    Globals.ThisAddIn.ActiveLesson = new RainLesson(lesson.Title
                                        , lesson.ID
                                        , lesson.ClassroomID
                                        , lesson.QRCodeURL
                                        , lesson.InviteCode
                                        , lesson.QRCodeText
                                        , lesson.Clone
                                        , lesson.CloneClassrooms);

                                    needBroadcast = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ThisAddIn.log("Update lesson from addin lesson info failed. " + ex.ToString(), Config.LogLevel.ERROR);
                            }
                            if (needBroadcast)
                            {
                                Globals.ThisAddIn.log("Broadcast with lesson info.", Config.LogLevel.DEBUG);
                                BroadcastLesson();
                            }

                            break;
                        }
                    // Applies only to the active lesson; a command for any other lesson ID is
                    // ignored.
                    case "lessonresumed":
                        {
                            int lid = (int)jcmd["lessonid"];
                            if (Globals.ThisAddIn.ActiveLesson == null
                                    || Globals.ThisAddIn.ActiveLesson.ID != lid)
                            {
                                break;
                            }
                            else
                            {
                                Globals.ThisAddIn.LessonResumed();
                            }

                            // Window data is stored first, then all windows are repositioned on
                            // the UI thread.
                            if (jcmd["wWidth"] != null)
                            {
                                RefreshWndPosData(jcmd);
                                // Dispatcher.Invoke is synchronous, so this thread waits for the
                                // UI work to finish.
                                Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    try
                                    {
                                        Globals.ThisAddIn.ResetAllWndPos();
                                    }
                                    catch { }
                                }));
                            }

                            // 恢复，显示PPT
                            if (jcmd["presentation"] != null)
                            {

                                // Parsed before the UI call so the UI thread only applies the
                                // result.
                                ActivePresRet presRet = GetPresRet(cmd);
                                Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    try
                                    {
                                        Globals.ThisAddIn.PresentationUpdated(presRet.fullname, presRet.presentation, presRet.slideinfos);
                                    }
                                    catch { }
                                }));


                                int hwnd = -1;
                                if (jcmd["hwnd"] != null && jcmd["hwnd"].Type == JTokenType.Integer)
                                {
                                    hwnd = (int)jcmd["hwnd"];
                                }
                                // Only a positive window handle is passed on.
                                if (hwnd > 0)
                                {
                                    Globals.ThisAddIn.SetSlideShowWnd(hwnd);
                                }
                            }
                            Globals.ThisAddIn.ShowNTWin();

                            int si = -1;
                            if (jcmd["si"] != null && jcmd["si"].Type == JTokenType.Integer)
                            {
                                si = (int)jcmd["si"];
                            }
                            // Without a positive "si" the slide index and pad stay as they are.
                            if (si <= 0) { break; }

                            Globals.ThisAddIn.CurrentSlideIndex = si;

                            

                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.RefreshProblemPad();
                                }
                                catch { }
                            }));

                            break;
                        }
                    // Starts the server connection in non-Bluetooth mode when its thread is not
                    // running; otherwise tells every client it is already connected.
                    case "connectserver":
                        {
                            if (!Globals.ThisAddIn.RainMessager.ConnectionThreadIsAlive)
                            {
                                Globals.ThisAddIn.RainMessager.SetBluetooth(false);
                                Globals.ThisAddIn.RainMessager.initConnection();
                            }
                            else
                            {
                                Globals.ThisAddIn.AddinsServer.Broadcast(JsonConvert.SerializeObject(new
                                {
                                    op = "connectserver",
                                    role = "exe",
                                    connected = true
                                }));
                            }
                            break;
                        }
                    case "disconnectserver":
                        {
                            // With no messager there is nothing to close.
                            if (Globals.ThisAddIn.RainMessager != null)
                            {
                                Globals.ThisAddIn.RainMessager.CloseConnection();
                            }
                            break;
                        }
                    case "reconnect":
                        {
                            if (Globals.ThisAddIn.RainMessager != null)
                            {
                                Globals.ThisAddIn.RainMessager.Reconnect();
                            }
                            break;
                        }
                    // Refreshes both window and area values and shows the window; "resetwndarea"
                    // below refreshes only the area values and does not show it.
                    case "resetwndpos":
                        {
                            RefreshWndPosData(jcmd);
                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.ResetAllWndPos();
                                }
                                catch { }
                            }));
                            Globals.ThisAddIn.ShowNTWin();
                            break;
                        }
                    case "resetwndarea":
                        {
                            RefreshWndAreaData(jcmd);
                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.ResetAllWndPos();
                                }
                                catch { }
                            }));
                            break;
                        }
                    case "activate":
                        {
                            Globals.ThisAddIn.NTWinActivate(false);

                            break;
                        }
                    case "activated":
                        {
                            // Only an integer "hwnd" with "active" false calls
                            // NTWinActivate(false); a missing "active" throws and is logged.
                            if (jcmd["hwnd"] != null && jcmd["hwnd"].Type == JTokenType.Integer)
                            {
                                if (!(bool)jcmd["active"])
                                {
                                    Globals.ThisAddIn.NTWinActivate(false);
                                }
                            }

                            break;
                        }
                    case "customlogo":
                        {
                            // Ignored unless "def" is a boolean.
                            if (jcmd["def"] != null && jcmd["def"].Type == JTokenType.Boolean)
                            {
                                Rain.CResources.SetDefault((bool)jcmd["def"]);
                            }

                            break;
                        }
                    case "slidenav":
                        {
                            // Defaults to true: a missing or non-boolean "im" makes the cast throw
                            // and leaves it true.
                            bool needHide = true;
                            try { needHide = (bool)jcmd["im"]; }
                            catch { }
                            if (needHide)
                            {
                                // A failure here, such as a missing "to", skips the rest of this
                                // block but not the forwarding below.
                                try
                                {
                                    Globals.ThisAddIn.ClearProblemDisplay();
                                    Globals.ThisAddIn.HideMediaPlayer();
                                    Globals.ThisAddIn.CurrentSlideIndex = (int)jcmd["to"];

                                    Globals.ThisAddIn.log("RainClassroom Goto Slide: " + Globals.ThisAddIn.CurrentSlideIndex, Config.LogLevel.INFO);
                                    // Pads are redrawn only with a presentation attached, outside
                                    // a slide-show start, and with neither NPIsAlive nor
                                    // NSVIsAlive set.
                                    if (jcmd["presentation"] != null && !_startingSlideShow
                                        && !Globals.ThisAddIn.NPIsAlive && !Globals.ThisAddIn.NSVIsAlive)
                                    {
                                        Globals.ThisAddIn.log("Hide all pads", Config.LogLevel.DEBUG);
                                        Globals.ThisAddIn.HideAll(false);
                                        Globals.ThisAddIn.log("Show Rain Buttons", Config.LogLevel.DEBUG);
                                        Globals.ThisAddIn.RefreshProblemPad();
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // The same condition gates forwarding, so with "im" false the command
                            // can still be forwarded without any local change.
                            if (jcmd["presentation"] != null && !_startingSlideShow
                                && !Globals.ThisAddIn.NPIsAlive && !Globals.ThisAddIn.NSVIsAlive)
                            {
                                Globals.ThisAddIn.log("slidenav", Config.LogLevel.DEBUG);
                                string cmdStr = cmd as string;
                                if (!string.IsNullOrEmpty(cmdStr))
                                {
                                    Globals.ThisAddIn.RainMessager.Send(JsonConvert.DeserializeObject(cmdStr));
                                }
                            }
                            break;
                        }
                    case "showfinished":
                        {
                            // The slide show is ended on the UI thread before the forwarding
                            // decision.
                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.DoEndSlideShow();
                                    Globals.ThisAddIn.HideMediaPlayer();
                                }
                                catch { }
                            }));

                            string role = "";
                            bool needSend = true;
                            try
                            {
                                if (jcmd["role"] != null) { role = (string)jcmd["role"]; }
                            }
                            catch { }
                            // Commands with role "exe" are not forwarded to RainMessager; any
                            // other role, or none, is.
                            if (!string.IsNullOrEmpty(role) && role == "exe") { needSend = false; }

                            string cmdStr = cmd as string;
                            if (!string.IsNullOrEmpty(cmdStr) && needSend)
                            {
                                Globals.ThisAddIn.RainMessager.Send(JsonConvert.DeserializeObject(cmdStr));
                            }

                            break;
                        }
                    // A positive "slideindex" that differs from the current one moves the index
                    // and refreshes the UI; the command is forwarded in every case.
                    case "showpresentation":
                        {
                            try
                            {
                                int si = -1;
                                if (jcmd["slideindex"] != null && jcmd["slideindex"].Type == JTokenType.Integer)
                                {
                                    si = (int)jcmd["slideindex"];
                                }
                                if (si > 0 && Globals.ThisAddIn.CurrentSlideIndex != si)
                                {
                                    Globals.ThisAddIn.CurrentSlideIndex = si;
                                    Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        try
                                        {
                                            Globals.ThisAddIn.ResetMagicBoxPos();
                                            Globals.ThisAddIn.RefreshProblemPad();
                                            Globals.ThisAddIn.log("showpresentation", Config.LogLevel.DEBUG);
                                        }
                                        catch { }
                                    }));
                                }
                            }
                            catch { }

                            string cmdStr = cmd as string;
                            if (!string.IsNullOrEmpty(cmdStr))
                            {
                                Globals.ThisAddIn.RainMessager.Send(JsonConvert.DeserializeObject(cmdStr));
                            }
                            break;
                        }
                    case "blackpage":
                        {
                            Globals.ThisAddIn.BlackPage();

                            break;
                        }
                    case "renewpresconfirm":
                        {
                            Globals.ThisAddIn.ReconnectConfirm();
                            break;
                        }
                    // Keeps _startingSlideShow set for the whole handling, and the finally clears
                    // it even when a cast fails. Window data is applied, then BeginSlideShow runs
                    // on the UI thread; when "sv" is false the active add-in is asked for
                    // "showpresasync".
                    case "beginslideshow":
                        {
                            _startingSlideShow = true;
                            try
                            {
                                RefreshWndPosData(jcmd);
                                Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    try
                                    {
                                        Globals.ThisAddIn.ResetAllWndPos();
                                    }
                                    catch { }
                                }));

                                // Both "sv" and "hwnd" are required; a missing one throws, the
                                // flag is still cleared and the outer catch logs it.
                                bool sv = (bool)jcmd["sv"];
                                int hwnd = (int)jcmd["hwnd"];
                                Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    try
                                    {
                                        Globals.ThisAddIn.BeginSlideShow(sv, hwnd);
                                    }
                                    catch { }
                                }));

                                if (!sv)
                                {
                                    Globals.ThisAddIn.SendToActiveClient(new
                                    {
                                        op = "showpresasync"
                                    });
                                }
                            }
                            finally
                            {
                                _startingSlideShow = false;
                            }

                            break;
                        }
                    // Ignored unless "lessonid" matches the active lesson; a missing "lessonid"
                    // throws only when a lesson is active.
                    case "showpresasync":
                        {
                            if (Globals.ThisAddIn.ActiveLesson == null
                                || Globals.ThisAddIn.ActiveLesson.ID != (int)jcmd["lessonid"])
                            {
                                break;
                            }

                            ActivePresRet presRet = GetPresRet(cmd);
                            // Polls every 10 ms until a concurrent "beginslideshow" finishes, so
                            // the presentation is applied after the slide show has started.
                            while (_startingSlideShow)
                            {
                                Thread.Sleep(10);
                            }
                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.ShowPresAsync(presRet.fullname, presRet.presentation, presRet.slideinfos);
                                }
                                catch { }
                            }));
                            break;
                        }
                    // Applies the new presentation on the UI thread, then reports it to
                    // RainMessager with its ID and DataCompleted.
                    case "presentationcreated":
                        {
                            if (Globals.ThisAddIn.ActiveLesson == null
                                || Globals.ThisAddIn.ActiveLesson.ID != (int)jcmd["lessonid"])
                            {
                                break;
                            }

                            ActivePresRet presRet = GetPresRet(cmd);
                            while (_startingSlideShow)
                            {
                                Thread.Sleep(10);
                            }
                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.PresentationUpdated(presRet.fullname, presRet.presentation, presRet.slideinfos);
                                    Globals.ThisAddIn.PadResumeButton(false);
                                }
                                catch { }
                            }));

                            // isclone true is added only when ActiveLesson.Clone is 1.
                            if (Globals.ThisAddIn.ActiveLesson.Clone == 1)
                            {
                                Globals.ThisAddIn.RainMessager.Send(
                                        new
                                        {
                                            op = "presentationcreated",
                                            lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                                            presID = Globals.ThisAddIn.ActivePres.PresentationID,
                                            completeDataLife = Globals.ThisAddIn.ActivePres.DataCompleted,
                                            isclone = true
                                        });
                            }
                            else
                            {
                                Globals.ThisAddIn.RainMessager.Send(
                                        new
                                        {
                                            op = "presentationcreated",
                                            lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                                            presID = Globals.ThisAddIn.ActivePres.PresentationID,
                                            completeDataLife = Globals.ThisAddIn.ActivePres.DataCompleted
                                        });
                            }

                            break;
                        }
                    // Handled like "presentationcreated", except that PadResumeButton is not
                    // called.
                    case "presentationupdated":
                        {
                            if (Globals.ThisAddIn.ActiveLesson == null
                                || Globals.ThisAddIn.ActiveLesson.ID != (int)jcmd["lessonid"])
                            {
                                break;
                            }

                            ActivePresRet presRet = GetPresRet(cmd);

                            while (_startingSlideShow)
                            {
                                Thread.Sleep(10);
                            }
                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.PresentationUpdated(presRet.fullname, presRet.presentation, presRet.slideinfos);
                                }
                                catch { }
                            }));


                            if (Globals.ThisAddIn.ActiveLesson.Clone == 1)
                            {
                                Globals.ThisAddIn.RainMessager.Send(
                                        new
                                        {
                                            op = "presentationupdated",
                                            lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                                            presID = Globals.ThisAddIn.ActivePres.PresentationID,
                                            completeDataLife = Globals.ThisAddIn.ActivePres.DataCompleted,
                                            isclone = true
                                        });
                            }
                            else
                            {
                                Globals.ThisAddIn.RainMessager.Send(
                                    new
                                    {
                                        op = "presentationupdated",
                                        lessonid = Globals.ThisAddIn.ActiveLesson.ID,
                                        presID = Globals.ThisAddIn.ActivePres.PresentationID,
                                        completeDataLife = Globals.ThisAddIn.ActivePres.DataCompleted
                                    });
                            }

                            break;
                        }
                    default:
                        {
                            // Any other op is parsed back into an object and forwarded to
                            // RainMessager unchanged.
                            string cmdStr = cmd as string;
                            if (!string.IsNullOrEmpty(cmdStr))
                            {
                                Globals.ThisAddIn.RainMessager.Send(JsonConvert.DeserializeObject(cmdStr));
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Process addin data failed. " + ex.ToString(), Config.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Copies twelve window and area values from the command into the shared fields. Each value
        /// has its own try, so a missing or non-numeric one keeps its previous value and does not
        /// stop the rest.
        /// </summary>
        private static void RefreshWndPosData(JObject jcmd)
        {
            try { Globals.ThisAddIn.wWidth = (double)jcmd["wWidth"]; }
            catch { }

            try { Globals.ThisAddIn.wHeight = (double)jcmd["wHeight"]; }
            catch { }

            try { Globals.ThisAddIn.wLeft = (double)jcmd["wLeft"]; }
            catch { }

            try { Globals.ThisAddIn.wTop = (double)jcmd["wTop"]; }
            catch { }

            try { Globals.ThisAddIn.wRight = (double)jcmd["wRight"]; }
            catch { }

            try { Globals.ThisAddIn.wBottom = (double)jcmd["wBottom"]; }
            catch { }

            try { Globals.ThisAddIn.aWidth = (double)jcmd["aWidth"]; }
            catch { }

            try { Globals.ThisAddIn.aHeight = (double)jcmd["aHeight"]; }
            catch { }

            try { Globals.ThisAddIn.aLeft = (double)jcmd["aLeft"]; }
            catch { }

            try { Globals.ThisAddIn.aTop = (double)jcmd["aTop"]; }
            catch { }

            try { Globals.ThisAddIn.aRight = (double)jcmd["aRight"]; }
            catch { }

            try { Globals.ThisAddIn.aBottom = (double)jcmd["aBottom"]; }
            catch { }
        }

        /// <summary>
        /// Only the six area values are copied; the window values stay as they are.
        /// </summary>
        private static void RefreshWndAreaData(JObject jcmd)
        {
            try { Globals.ThisAddIn.aWidth = (double)jcmd["aWidth"]; }
            catch { }

            try { Globals.ThisAddIn.aHeight = (double)jcmd["aHeight"]; }
            catch { }

            try { Globals.ThisAddIn.aLeft = (double)jcmd["aLeft"]; }
            catch { }

            try { Globals.ThisAddIn.aTop = (double)jcmd["aTop"]; }
            catch { }

            try { Globals.ThisAddIn.aRight = (double)jcmd["aRight"]; }
            catch { }

            try { Globals.ThisAddIn.aBottom = (double)jcmd["aBottom"]; }
            catch { }
        }


        /// <summary>
        /// Sends every client the current user as a nested JSON string with the avatar path when
        /// logged in; otherwise only op and role.
        /// </summary>
        private void BroadcastUser()
        {
            string broadcastStr = null;
            if (Globals.ThisAddIn.IsLogin)
            {
                broadcastStr = JsonConvert.SerializeObject(new
                {
                    op = "updateuser",
                    role = "exe",
                    user = JsonConvert.SerializeObject(Globals.ThisAddIn.ActiveUser),
                    avaterfile = Globals.ThisAddIn.GetAvaterPath()
                });
            }
            else
            {
                broadcastStr = JsonConvert.SerializeObject(new
                {
                    op = "updateuser",
                    role = "exe"
                });
            }

            Broadcast(broadcastStr);
        }

        /// <summary>
        /// Same pattern for the lesson, which is included only when it has a positive ID.
        /// </summary>
        private void BroadcastLesson()
        {
            string broadcastStr = null;
            if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.ID > 0)
            {
                broadcastStr = JsonConvert.SerializeObject(new
                {
                    op = "updatelesson",
                    role = "exe",
                    lesson = JsonConvert.SerializeObject(Globals.ThisAddIn.ActiveLesson)
                });
            }
            else
            {
                broadcastStr = JsonConvert.SerializeObject(new
                {
                    op = "updatelesson",
                    role = "exe"
                });
            }

            Broadcast(broadcastStr);
        }

        /// <summary>
        /// 更新头像
        /// </summary>
        /// <param name="broadcast">
        /// 是否给当前的APP广播更新了头像，
        /// false时，不进行广播。
        /// </param>
        private static void UpdateAvater(string filepath, bool broadcast)
        {
            // A path that does not exist changes nothing, and any load error is swallowed, leaving
            // the old avatar in place.
            if (File.Exists(filepath))
            {
                try
                {
                    System.Drawing.Image avatarImage;
                    // A copy, so the add-in's file is not kept locked.
                    using (System.Drawing.Image loaded = new System.Drawing.Bitmap(filepath))
                    {
                        avatarImage = new System.Drawing.Bitmap(loaded);
                    }
                    // The old image is disposed only after the new one is stored, so ActiveUser
                    // never holds a disposed image.
                    System.Drawing.Image oldImage = Globals.ThisAddIn.ActiveUser.avatarImage;
                    Globals.ThisAddIn.ActiveUser.avatarImage = avatarImage;
                    Globals.ThisAddIn.ActiveUser.avatarLocalPath = filepath;
                    if (oldImage != null)
                    {
                        oldImage.Dispose();
                    }

                    // broadcast is true only for "updateavatar" from an add-in; "helloexe" and
                    // "updateuser" pass false.
                    if (broadcast)
                    {
                        Globals.ThisAddIn.Broadcast(new
                        {
                            op = "updateavatar",
                            file = filepath,
                            uid = Globals.ThisAddIn.ActiveUser.UserID
                        });
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts from an ActivePresRet for the current ActiveLesson and overlays the fields found
        /// in the raw command JSON. A parse error is ignored and the object is returned with
        /// whatever it holds.
        /// </summary>
        private static ActivePresRet GetPresRet(object cmd)
        {
            ActivePresRet presRet = new ActivePresRet(Globals.ThisAddIn.ActiveLesson);
            try
            {
                JsonConvert.PopulateObject(
                    (string)cmd,
                    presRet,
                    new JsonSerializerSettings
                    {
                        DateFormatString = "s"
                    });
            }
            catch { }

            return presRet;
        }

        /// <summary>
        /// One countdown step. With clients present it clears Closing and leaves the timer off.
        /// With none, the first tick starts the closing phase, records _closingBegin, picks a 10 s
        /// or 60 s wait by login state and re-arms; later ticks re-arm until the wait has passed,
        /// then close the server, end a shared-version lesson and shut down on the UI thread.
        /// Without login: phase starts at 0, and the tick about 10 s later normally finds 10000 ms
        /// passed and quits; with login, ticks at 10, 20, … 60 s and quits at the first one past
        /// 60000 ms.
        /// </summary>
        private void ClosingCountDown_Ticks(object status)
        {
            // Disabled first; each path below re-arms it only if the countdown continues.
            _closingCountDown.Change(Timeout.Infinite, Timeout.Infinite);
            if (Globals.ThisAddIn != null && (_clients == null || _clients.Count == 0))
            {
                // An overlapping tick returns without re-arming; the tick already running does
                // that.
                if (_countDownTicksRunning)
                {
                    return;
                }
                _countDownTicksRunning = true;
                Globals.ThisAddIn.log("Countdown to Quit for no client connected.", Config.LogLevel.INFO);

                try
                {
                    if (Globals.ThisAddIn.Closing)
                    {
                        // Still within the wait, so the timer is re-armed for another check.
                        if ((DateTime.UtcNow - _closingBegin).TotalMilliseconds < _closingWaitTime)
                        {
                            _closingCountDown.Change(_closingCountDownInterval, _closingCountDownInterval);
                            Globals.ThisAddIn.log("Close later.", Config.LogLevel.INFO);
                            return;
                        }

                        Globals.ThisAddIn.log("End countdown.", Config.LogLevel.INFO);
                        // The listener stops before the lesson is ended and the process quits.
                        CloseServer();


                        try
                        {
                            // Only on the shared version, with a logged-in user and an active
                            // lesson with a positive ID.
                            if (Globals.ThisAddIn.SharedVersion && Globals.ThisAddIn.IsLogin && Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.ID > 0)
                            {
                                Globals.ThisAddIn.log("End Lesson for public computer.", Config.LogLevel.INFO);
                                Globals.ThisAddIn.SaveShareBoard(Globals.ThisAddIn.ActiveUser.UserID, Globals.ThisAddIn.ActiveUser.Auth, Globals.ThisAddIn.ActiveLesson.ID);


                                // Failures in these calls are ignored so shutdown goes on.
                                Utils.PostJSON(
                                       "/api/end_lesson",
                                       new
                                       {
                                           uid = Globals.ThisAddIn.ActiveUser.UserID,
                                           auth = Globals.ThisAddIn.ActiveUser.Auth,
                                           client_version = "1.3",
                                           lang = ResourcesManager.CurrentUsedCultureName,
                                           lessonid = Globals.ThisAddIn.ActiveLesson.ID
                                       });
                            }
                        }
                        catch { }

                        Globals.ThisAddIn.log("Shutdown", Config.LogLevel.INFO);
                        // Closing the main window and shutting down happen on the UI thread, each
                        // tried on its own.
                        Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                        {
                            try
                            {
                                System.Diagnostics.Process thisproc = System.Diagnostics.Process.GetCurrentProcess();
                                if (thisproc != null)
                                {
                                    thisproc.CloseMainWindow();
                                }
                            }
                            catch { }
                            try { Globals.ThisAddIn.Shutdown(0); }
                            catch { }
                        }));
                    }
                    else
                    {
                        // First tick without clients: the closing phase begins now.
                        _closingBegin = DateTime.UtcNow;
                        Globals.ThisAddIn.Closing = true;
                        if (Globals.ThisAddIn.IsLogin)
                        {
                            _closingWaitTime = CLOSINGWAITTIME_LONG;
                            Globals.ThisAddIn.log("Continue countdown for having user.", Config.LogLevel.INFO);
                        }
                        else
                        {
                            _closingWaitTime = CLOSINGWAITTIME_NORMAL;
                            Globals.ThisAddIn.log("Continue countdown for no user.", Config.LogLevel.INFO);
                        }

                        _closingCountDown.Change(_closingCountDownInterval, _closingCountDownInterval);
                    }
                }
                finally
                {
                    // Cleared on every path, including the early return above.
                    _countDownTicksRunning = false;
                }
            }
            else
            {
                // A client is connected, for example one that arrived as this tick fired; the
                // closing phase is cancelled and the timer stays off.
                Globals.ThisAddIn.Closing = false;
                Globals.ThisAddIn.log("Stop quit for new client connected.", Config.LogLevel.INFO);
            }
        }
        #endregion
    }
}
