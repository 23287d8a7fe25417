using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Rain.Conf;
using Xunit;

// The tests share static state (Config, the proxy, the registry, the resource culture).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RainData.Tests
{
    /// <summary>One request as the local server saw it.</summary>
    public class SeenRequest
    {
        public string Method, Host, Path, Body, ContentType;
        public NameValueCollection Headers;
    }

    /// <summary>
    /// An HttpListener on a free loopback port. reply(n, path) gives the status and body of the
    /// n-th request (1-based).
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<SeenRequest> Requests = new List<SeenRequest>();
        public readonly int Port = FreePort();

        public LocalServer(Func<int, string, Tuple<int, string>> reply)
        {
            _listener.Prefixes.Add("http://*:" + Port + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = _listener.GetContext(); } catch { return; }
                    int n;
                    var seen = new SeenRequest
                    {
                        Method = c.Request.HttpMethod, Host = c.Request.Headers["Host"], Path = c.Request.Url.AbsolutePath,
                        Body = new StreamReader(c.Request.InputStream).ReadToEnd(), ContentType = c.Request.ContentType, Headers = c.Request.Headers,
                    };
                    lock (Requests) { Requests.Add(seen); n = Requests.Count; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            var r = reply(n, seen.Path);
                            c.Response.StatusCode = r.Item1;
                            byte[] b = Encoding.UTF8.GetBytes(r.Item2);
                            c.Response.OutputStream.Write(b, 0, b.Length);
                            c.Response.Close();
                        }
                        catch { }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() { _listener.Close(); }
    }

    /// <summary>
    /// Sends the program's `.example` hosts to a local port and every other host to a closed local
    /// port, so outside hosts fail at once; loopback goes direct.
    /// </summary>
    public sealed class RoutingProxy : IWebProxy
    {
        private readonly Uri _server, _closed = new Uri("http://127.0.0.1:" + LocalServer.FreePort());
        public RoutingProxy(int serverPort) { _server = new Uri("http://127.0.0.1:" + serverPort); }
        public ICredentials Credentials { get; set; }
        public Uri GetProxy(Uri destination) { return destination.Host.EndsWith(".example") ? _server : _closed; }
        public bool IsBypassed(Uri host) { return host.IsLoopback; }
    }

    /// <summary>
    /// Points the library at a local port (proxy kept, plain-HTTP host table) and puts the proxy,
    /// Config's switches and the variant list back afterwards.
    /// </summary>
    public sealed class NetScope : IDisposable
    {
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        private readonly bool _useIeProxy = Config.USEIEPROXY;
        private readonly int _serverIndex = Config.SERVER_INDEX, _configIndex = Config.CONFIG_INDEX;
        private readonly int[] _indexes = Config.CONFIG_INDEXES;

        public NetScope(int serverPort)
        {
            WebRequest.DefaultWebProxy = new RoutingProxy(serverPort);
            Config.USEIEPROXY = true;
            Config.SERVER_INDEX = Config.HTTP;
            Config.CONFIG_INDEX = Config.RAIN;
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
            Config.USEIEPROXY = _useIeProxy;
            Config.SERVER_INDEX = _serverIndex;
            Config.CONFIG_INDEX = _configIndex;
            Config.CONFIG_INDEXES = _indexes;
        }
    }

    /// <summary>
    /// Sets values under HKCU\Software\RainClassroom (Mono keeps HKCU in ~/.mono/registry) and
    /// restores the earlier values, or removes the key (and an emptied Software) if it was not there.
    /// </summary>
    public sealed class HkcuValues : IDisposable
    {
        private const string Key = "Software\\RainClassroom";
        private readonly bool _existed;
        private readonly Dictionary<string, object> _old = new Dictionary<string, object>();

        public HkcuValues(params string[] nameValuePairs)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Key))
            {
                _existed = k != null;
                for (int i = 0; i < nameValuePairs.Length; i += 2)
                    _old[nameValuePairs[i]] = k == null ? null : k.GetValue(nameValuePairs[i]);
            }
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key))
            {
                for (int i = 0; i < nameValuePairs.Length; i += 2)
                {
                    if (nameValuePairs[i + 1] == null) k.DeleteValue(nameValuePairs[i], false);
                    else k.SetValue(nameValuePairs[i], nameValuePairs[i + 1]);
                }
            }
        }

        public void Dispose()
        {
            if (!_existed)
            {
                Registry.CurrentUser.DeleteSubKeyTree(Key, false);
                using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software"))
                {
                    // Mono's registry has no Software key until the tests make one.
                    if (software != null && software.SubKeyCount == 0 && software.ValueCount == 0) Registry.CurrentUser.DeleteSubKey("Software", false);
                }
                return;
            }
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key))
            {
                foreach (var kv in _old)
                {
                    if (kv.Value == null) k.DeleteValue(kv.Key, false);
                    else k.SetValue(kv.Key, kv.Value);
                }
            }
        }
    }

    /// <summary>A connected loopback socket pair: Client writes, Server is what the receiver reads.</summary>
    public sealed class SocketPair : IDisposable
    {
        public readonly TcpClient Client = new TcpClient();
        public readonly Socket Server;

        public SocketPair()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Client.Connect(IPAddress.Loopback, ((IPEndPoint)l.LocalEndpoint).Port);
            Server = l.AcceptSocket();
            l.Stop();
        }

        public void Send(string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            Client.GetStream().Write(b, 0, b.Length);
            Thread.Sleep(100);
        }

        public void Dispose()
        {
            Client.Close();
            Server.Close();
        }
    }
}
