/*
 * Carries text messages over a local named pipe, each framed as a 4-byte big-endian length
 * followed by that many UTF-8 bytes. RainClientPipe owns the client end: construct it, call
 * Connect, then use Send and Receive. Those two hand the work to a RainPipeStream built on the
 * connected stream; until Connect succeeds they do nothing or return an empty string.
 * RainPipeStream writes each frame in 1024-byte slices and reads it back by looping until the
 * announced length has arrived or the pipe disconnects. RainServerPipePool keeps up to ten
 * RainServerPipe instances keyed by their ID, creating and removing them under a lock, optionally
 * on background threads.
 */
#define DEBUG
using Rain.Conf;
using Rain.Definations;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace RainData.IPC
{
    public class RainClientPipe: IDisposable
    {
        /// <summary>
        /// Created in the constructor and connected by Connect. Dispose sets it to null, after
        /// which the instance cannot be reused.
        /// </summary>
        private NamedPipeClientStream Client;
        /// <summary>
        /// Wraps the same stream as Client and stays null until Connect succeeds, which is what
        /// Connected, Send and Receive check.
        /// </summary>
        private RainPipeStream PStream;
        private LogHandler _logHandler;
        /// <summary>
        /// Milliseconds Connect waits for a server before Client.Connect throws a TimeoutException.
        /// </summary>
        public const int ClientConnectTimeout = 3000;

        public const int MaxTimeout = 3;

        /// <summary>
        /// True only while Connect is running. Dispose reads it to tell whether a Connect call is
        /// still waiting.
        /// </summary>
        private bool connecting = false;

        #region 获取连接状态 
        public Guid ID { get; }
        public bool Connected
        {
            get
            {
                return Client != null && Client.IsConnected && PStream != null;
            }
        }
        #endregion

        public RainClientPipe()
        {
            ID = Guid.NewGuid();
            // Connects to the local machine (".") under the server's pipe name, in both
            // directions, without letting the server impersonate the caller.
            Client = new NamedPipeClientStream(".", RainServerPipe.PIPENAME, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous, TokenImpersonationLevel.None);
        }

        public void SetLogHandler(LogHandler logHandler)
        {
            this._logHandler = logHandler;
        }

        public void Dispose()
        {
            if (Client != null)
            {
                try
                {
                    // If a Connect call is still blocked, briefly host a server on the same pipe
                    // name so the waiting client can connect and return before the stream is
                    // disposed.
                    if (!Client.IsConnected && connecting)
                    {
                        connectSelf();
                    }

                    if(Client.IsConnected)
                        Client.Close();
                    Client.Dispose();
                    
                }
                catch { }
                Client = null;
            }
            // PStream wraps the stream already disposed above, so its own disposal runs inside a
            // try that ignores any exception.
            if (PStream != null)
            {
                try
                {
                    PStream.Dispose();
                }
                catch { }
                PStream = null;
            }
        }

        private void connectSelf()
        {
            // Blocks until one client connects, then disposes the server end at once.
            using (NamedPipeServerStream nps = new NamedPipeServerStream(RainServerPipe.PIPENAME))
            {
                nps.WaitForConnection();
            }
        }

        public void Connect()
        {
            connecting = true;
            // The finally clears the flag whether Connect succeeds or throws. If it throws,
            // PStream stays null and Connected stays false.
            try
            {
                Client.Connect(ClientConnectTimeout);
                PStream = new RainPipeStream(Client);
            }
            finally
            {
                connecting = false;
            }
        }
        public void Send(string data)
        {
            if (PStream != null)
                PStream.Send(data, _logHandler);
        }

        public string Receive()
        {
            if (PStream != null)
                return PStream.Receive(logHandler : _logHandler);
            return "";
        }
    }

    public class RainPipeStream : IDisposable
    {
        private readonly PipeStream _stream;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        public bool Connected { get { return _stream != null && _stream.IsConnected; } }
        public bool DataAvailable { get{ return false; } }

        internal static Encoding ENCODING = Encoding.UTF8;

        /// <summary>
        /// The reader and writer share the pipe, and AutoFlush pushes each WriteLine through
        /// immediately. Send and Receive bypass them and use the stream directly.
        /// </summary>
        public RainPipeStream(PipeStream stream)
        {
            _stream = stream;
            _reader = new StreamReader(_stream);
            _writer = new StreamWriter(_stream);
            _writer.AutoFlush = true;
        }

        public string ReadLine()
        {
            return _reader.ReadLine();
        }
        public void WriteLine(string data)
        {
            _writer.WriteLine(data);
        }
        public int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }


        /// <summary>
        /// Reused by every Receive call and cleared at its start, so the returned string holds only
        /// the latest message.
        /// </summary>
        private StringBuilder _sbBuffer = new StringBuilder();

        private object _sendLocker = new object();

        //接收文本
        public string Receive(bool ignoreInvalidData = false, LogHandler logHandler = null)
        {
            _sbBuffer.Clear();
            GetData2(this, _sbBuffer, ignoreInvalidData, 1, logHandler);

            return _sbBuffer.ToString();
        }

        private static void GetData2(RainPipeStream clientSocket, StringBuilder sbBuffer, bool ignoreInvalidData = false, int retryTimes = 1, LogHandler logHandler = null)
        {
            List<byte> byteList = new List<byte>();
            // Read the 4-byte length header. If the pipe disconnects first, fewer bytes arrive and
            // nothing is appended, so Receive returns an empty string.
            ReadData2(clientSocket, ref byteList, 4);
            if (byteList.Count == 4) {
                // Big-endian decode: header bytes 00 00 01 2C give 256 + 44 = 300 payload bytes.
                uint lenOfBytes = Convert.ToUInt32(byteList[0] << 24 | byteList[1] << 16 | byteList[2] << 8 | byteList[3]);
                if(logHandler != null && Config.LOG_LEVEL <= Rain.Definations.LogLevel.DEBUG)
                    logHandler("received length: " + lenOfBytes.ToString(), LogLevel.DEBUG, null);
                // A zero length also leaves the buffer empty, and the upper bound keeps the cast
                // to int non-negative.
                if (lenOfBytes > 0 && lenOfBytes <= int.MaxValue)
                {
                    byteList = new List<byte>();
                    ReadData2(clientSocket, ref byteList, (int)lenOfBytes);
                    if (byteList.Count > 0)
                    {
                        // The payload is decoded as UTF-8 in one piece after all bytes are
                        // collected, so multi-byte characters split across reads stay intact.
                        sbBuffer.Append(Encoding.UTF8.GetString(byteList.ToArray()));
                        if (logHandler != null && Config.LOG_LEVEL <= Rain.Definations.LogLevel.DEBUG)
                            logHandler("received data: " + sbBuffer.ToString(), LogLevel.DEBUG, null);
                    }   
                }
            }
        }

        private static void ReadData2(RainPipeStream clientSocket, ref List<byte> byteList, int len)
        {
            int readLen = -1;
            byte[] buffer = new byte[1024];
            if (byteList == null)
                byteList = new List<byte>();
            while (true)
            {
                // Reads at most 1024 bytes per call. For len 2500 on a full stream the reads are
                // 1024, 1024 and 452; partial reads simply shrink len further.
                int lenNow = len > 1024 ? 1024 : len;
                readLen = clientSocket.Read(buffer, 0, lenNow);
                if (readLen > 0)
                {
                    byteList.AddRange(buffer.Take(readLen));
                    len -= readLen;
                    if (len <= 0)
                        break;
                    else
                        buffer = new byte[1024];
                }
                else
                {
                    // A zero read on a disconnected pipe ends the loop with fewer bytes than
                    // requested. While the pipe is still connected, the loop sleeps 100 ms and
                    // tries again.
                    if (len <= 0 || !clientSocket.Connected)
                        break;
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        public void Send(string data, LogHandler logHandler = null)
        {
            var listOfChar = new List<char>(data);

            byte[] bytesData = ENCODING.GetBytes(new string(listOfChar.ToArray()));
            int lenOfData = bytesData.Length;
            // Big-endian 4-byte length prefix: a 300-byte payload gives 00 00 01 2C, matching the
            // decode in GetData2.
            byte[] lenOfBytes = { (byte)(lenOfData >> 24 & 0xFF),
                                            (byte)(lenOfData >> 16 & 0xFF),
                                            (byte)(lenOfData >> 8 & 0xFF),
                                            (byte)(lenOfData & 0xFF) };
            if (logHandler != null && Config.LOG_LEVEL <= Rain.Definations.LogLevel.DEBUG)
                logHandler("sending length: " + lenOfData.ToString(), LogLevel.DEBUG, null);
            // The prefix counts UTF-8 bytes, not characters, so "é" sends a length of 2.
            _stream.Write(lenOfBytes, 0, 4);
            _stream.Flush();
            int offset = 0;
            // The payload goes out in slices of at most 1024 bytes, flushed each time. An empty
            // string sends only the prefix, which the receiver turns back into an empty string.
            while (offset < lenOfData)
            {
                int lenNow = lenOfData - offset >= 1024 ? 1024 : lenOfData - offset;
                _stream.Write(bytesData, offset, lenNow);
                _stream.Flush();
                offset += lenNow;
            }
        }

        public void Dispose()
        {
            // Disposing the reader and writer also closes the pipe stream they were built on,
            // which the owning RainClientPipe holds as well.
            _reader.Dispose();
            _writer.Dispose();
            _stream.Dispose();
        }

        private class Reader : StreamReader
        {
            public Reader(System.IO.Stream stream)
                : base(stream)
            {

            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(false);
            }
        }
        private class Writer : StreamWriter
        {
            public Writer(System.IO.Stream stream)
                : base(stream)
            {

            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(false);
            }
        }
    }


    public class RainServerPipePool : IDisposable
    {
        /// <summary>
        /// Keyed by each RainServerPipe's ID, and also used as the lock object for every pool
        /// change.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<Guid, RainServerPipe> ServerPool = new System.Collections.Concurrent.ConcurrentDictionary<Guid, RainServerPipe>();

        private void CreatePipeLine()
        {
            lock(ServerPool)
            {
                // Caps the pool at ten pipes; further requests return without creating one.
                if(ServerPool.Count < 10)
                {
                    RainServerPipe pipe = new RainServerPipe(this);
                    // The pipe is started before it is added, so it is already running when it
                    // appears in the pool.
                    pipe.Start();
                    ServerPool.TryAdd(pipe.ID, pipe);
                }
            }
        }

        private void DisposablePipeLine(Guid Id)
        {
            lock (ServerPool)
            {
                RainServerPipe pipe;
                // Only removes the entry, and TryRemove ignores an unknown ID. Nothing else is
                // done with the removed pipe here.
                ServerPool.TryRemove(Id, out pipe);
            }
        }

        public void Dispose()
        {
            lock(ServerPool)
            {
                if(ServerPool.Count > 0)
                {
                    // The keys are copied to an array so entries can be removed during the loop.
                    foreach (Guid id in ServerPool.Keys.ToArray())
                    {
                        if(ServerPool.ContainsKey(id))
                        {
                            // Called while this lock is held. Monitor locks are re-entrant, so the
                            // inner lock on ServerPool does not block.
                            DisposablePipeLine(id);
                        }
                    }
                }
            }
        }

        public void CreatePipeLineAsync()
        {
            // Runs on a background thread so it cannot keep the process alive. Any exception is
            // swallowed, so a failed start goes unnoticed.
            Thread thread = new Thread(() => { try { CreatePipeLine(); } catch { } });
            thread.IsBackground = true;
            thread.Start();
        }

        public void DisposablePipeLineAsync(Guid id)
        {
            Thread thread = new Thread(() => { try { DisposablePipeLine(id); } catch { } });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
