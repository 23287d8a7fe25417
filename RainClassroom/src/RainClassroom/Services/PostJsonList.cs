using System;
using System.Collections.Generic;
using System.Threading;
using RainClassroom;
using Rain.Conf;
using Rain.Data;

namespace Rain
{
    /// <summary>
    /// Posts JSON to the classroom server one after another in the order added, on its own
    /// thread, so that drawing never waits for the network (the whiteboard's strokes). A post the
    /// server cannot take is logged and dropped.
    /// </summary>
    public class PostJsonList : IDisposable
    {
        private readonly Queue<KeyValuePair<string, object>> _queue = new Queue<KeyValuePair<string, object>>();
        private readonly Thread _thread;
        private bool _disposed;

        public PostJsonList()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "PostJsonList" };
            _thread.Start();
        }

        public void SendAdd(string url, object json)
        {
            lock (_queue)
            {
                if (_disposed)
                {
                    return;
                }
                _queue.Enqueue(new KeyValuePair<string, object>(url, json));
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// Stops after the post under way; the ones still waiting are dropped.
        /// </summary>
        public void Dispose()
        {
            lock (_queue)
            {
                _disposed = true;
                _queue.Clear();
                Monitor.Pulse(_queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                KeyValuePair<string, object> item;
                lock (_queue)
                {
                    while (_queue.Count == 0 && !_disposed)
                    {
                        Monitor.Wait(_queue);
                    }
                    if (_disposed)
                    {
                        return;
                    }
                    item = _queue.Dequeue();
                }
                try
                {
                    CallRet ret = RainClassroom.Utils.PostJSON(item.Key, item.Value);
                    if (!ret.OK)
                    {
                        Globals.ThisAddIn.log("Post to " + item.Key + " failed. " + ret.StatusCode, Config.LogLevel.WARN);
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Post to " + item.Key + " failed. " + ex.Message, Config.LogLevel.WARN);
                }
            }
        }
    }
}
