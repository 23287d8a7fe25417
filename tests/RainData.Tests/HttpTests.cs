/*
 * Drives the HTTP helpers of SignUtils and the older Rain.Utils against LocalServer, which records
 * each request as a SeenRequest and answers with the status and body its handler picks from the
 * request's sequence number and path. NetScope fixes where traffic goes for the length of its
 * using block: the test server's port, or a free port with nothing listening to make a lookup
 * fail. Theories run both implementations with the same expectations. The later tests cover the
 * web client's Referer and timeout, LogItem and InstallationReporter without a public address, the
 * system info file and the image upload.
 */
using System;
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain;
using Rain.Conf;
using CallRet = Rain.Data.CallRet;
using Rain.InstallationReport;
using RainUtils;
using Utils = Rain.Utils;
using Xunit;

namespace RainData.Tests
{
    /// <summary>
    /// The server calls, against a local server that the proxy setting puts in place of the
    /// `.example` hosts; every other host goes to a closed local port.
    /// </summary>
    public class HttpTests
    {
        /// <summary>
        /// Both helpers take a path relative to the configured server host and a 5000 ms timeout.
        /// </summary>
        private static CallRet Post(bool olderUtils, string path, object body)
        {
            return olderUtils ? Utils.PostJSON(path, body, 5000) : SignUtils.PostJSON(path, body, 5000);
        }

        private static CallRet Get(bool olderUtils, string path)
        {
            return olderUtils ? Utils.GetJSON(path, 5000) : SignUtils.GetJSON(path, 5000);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PostAndGetJsonReachTheServerHost(bool olderUtils)
        {
            // The handler's n numbers requests from 1, so the POST gets {"n":1} and the GET
            // {"n":2}, which pins both the order and that each call is a separate request.
            using (var server = new LocalServer((n, path) => Tuple.Create(200, "{\"n\":" + n + "}")))
            using (new NetScope(server.Port))
            {
                CallRet post = Post(olderUtils, "/api/end_lesson", new { lesson_id = 7 });
                CallRet get = Get(olderUtils, "/api/now");

                Assert.True(post.OK);
                Assert.Equal("{\"n\":1}", post.Response);
                Assert.Equal("{\"n\":2}", get.Response);
                SeenRequest p = server.Requests[0], g = server.Requests[1];
                // The Host header matches Config.SERVER_HOST, so the request was addressed to the
                // configured host and only routed to the local server.
                Assert.Equal(new Uri(Config.SERVER_HOST).Host, p.Host);
                // The anonymous object is serialized compactly and sent with the exact content
                // type application/json; the GET that follows carries no body.
                Assert.Equal(new[] { "POST", "/api/end_lesson", "{\"lesson_id\":7}", "application/json" }, new[] { p.Method, p.Path, p.Body, p.ContentType });
                Assert.Equal(new[] { "GET", "/api/now", "" }, new[] { g.Method, g.Path, g.Body });
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ErrorStatusComesBackAsNotOk(bool olderUtils)
        {
            // Any non-2xx status must be reported through CallRet rather than thrown, with the
            // server's response reachable from the exception.
            using (var server = new LocalServer((n, path) => Tuple.Create(404, "{}")))
            using (new NetScope(server.Port))
            {
                CallRet ret = Post(olderUtils, "/api/x", new { a = 1 });
                Assert.False(ret.OK);
                var ex = Assert.IsType<WebException>(ret.Exception);
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
                if (!olderUtils) Assert.Equal(HttpStatusCode.NotFound, ret.StatusCode); // SignUtils hands on the server's status
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetDataReadsTheStableUpdate(bool olderUtils)
        {
            // GetData must take url and md5 from the Stable entry's AutoUpdateURL and File_md5 and
            // hand them back through the ref parameters.
            string reply = "{\"Stable\":{\"Version\":\"5.2.0\",\"AutoUpdateURL\":\"http://updates.example/u.exe\",\"File_md5\":\"c2ln\"}}";
            using (var server = new LocalServer((n, path) => Tuple.Create(200, reply)))
            using (new NetScope(server.Port))
            {
                string url = null, md5 = null;
                // 12 is sent as the user id; "PPT2016" is passed as it stands.
                if (olderUtils) Utils.GetData(ref url, ref md5, 12, "PPT2016");
                else SignUtils.GetData(ref url, ref md5, 12, "PPT2016");

                Assert.Equal("http://updates.example/u.exe", url);
                Assert.Equal("c2ln", md5);
                Assert.Equal(Config.GET_VERSION_INFO, server.Requests[0].Path);
                // The two implementations name the user id key differently in the request body.
                Assert.Equal(12, (int)JObject.Parse(server.Requests[0].Body)[olderUtils ? "user_id" : "userId"]);
            }
        }

        [Fact]
        public void RainWebClientSendsRefererAndGivesUpAtItsTimeout()
        {
            // /slow sleeps for 3000 ms, ten times the client's 300 ms timeout.
            using (var server = new LocalServer((n, path) =>
            {
                if (path == "/slow") System.Threading.Thread.Sleep(3000);
                return Tuple.Create(200, "ok");
            }))
            using (new NetScope(server.Port))
            using (var client = new RainWebClient { Timeout = 300 })
            {
                Assert.Equal("ok", client.DownloadString("http://127.0.0.1:" + server.Port + "/fast"));
                // The Referer is SERVER_HOST with a trailing slash even though the request went to
                // 127.0.0.1.
                Assert.Equal(Config.SERVER_HOST + "/", server.Requests[0].Headers["Referer"]);

                var watch = Stopwatch.StartNew();
                var ex = Assert.Throws<WebException>(() => client.DownloadString("http://127.0.0.1:" + server.Port + "/slow"));
                Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
                // 2500 ms is well under the 3000 ms sleep, so the client must give up on its own
                // timeout rather than wait for the answer.
                Assert.True(watch.ElapsedMilliseconds < 2500, "timed out after " + watch.ElapsedMilliseconds + " ms");
            }
        }

        [Fact]
        public void LogItemWithoutNetworkHasNoIpButIsComplete()
        {
            using (var server = new LocalServer((n, path) => Tuple.Create(200, "{}")))
            using (new NetScope(server.Port))
            {
                var watch = Stopwatch.StartNew();
                // With no route for the public address lookup, the constructor must still finish
                // within five seconds.
                var item = new LogItem("started", 3, "uuid-1");
                Assert.True(watch.ElapsedMilliseconds < 5000);

                Assert.Equal("", item.IP);
                // The MAC is upper-case hex pairs joined by hyphens, or empty when none is found.
                Assert.Matches("^([0-9A-F]{2}(-[0-9A-F]{2})*)?$", item.Mac);
                JObject json = JObject.Parse(JsonConvert.SerializeObject(item));
                Assert.Equal(new[] { "started", "uuid-1", "5.1", Config.PRODUCT_VERSION },
                    new[] { (string)json["Log"], (string)json["UUID"], (string)json["ProtocolVersion"], (string)json["ProductVersion"] });
                // Indexing a JObject gives null only for an absent key, so User and Office must be
                // left out of the JSON rather than written as null.
                Assert.Null(json["User"]);
                Assert.Null(json["Office"]);
                Assert.Empty(server.Requests); // the IP lookup never reaches the program's server
            }
        }

        [Fact]
        public void InstallationReportPostsWithoutPublicIpAndNeverThrows()
        {
            // Nothing listens on a free port, so every call fails to connect and Report must
            // swallow that failure.
            int closedPort = LocalServer.FreePort();
            using (new NetScope(closedPort))
                InstallationReporter.Report("", "addin", null); // server unreachable: swallowed

            using (var server = new LocalServer((n, path) => Tuple.Create(200, "{}")))
            using (new NetScope(server.Port))
            {
                InstallationReporter.Report("", "addin", null);
                // Which branch runs depends on the test machine's network adapters.
                if (NetworkInformationClass.ActiveAdapter == null)
                {
                    Assert.Empty(server.Requests); // no usable adapter: the report is dropped
                    return;
                }

                SeenRequest r = Assert.Single(server.Requests);
                Assert.Equal("/reporter/addin", r.Path);
                JObject body = JObject.Parse(r.Body);
                // The ip field is empty because the address lookup fails, while the other fields
                // are still filled.
                Assert.Equal(new[] { "addin", "", "", Config.PRODUCT_VERSION },
                    new[] { (string)body["action"], (string)body["ip"], (string)body["office_version"], (string)body["addin_version"] });
                Assert.Equal(-1, (long)body["install_time"]);
                // Unlike LogItem's, this MAC must hold at least two pairs, so an empty one is not
                // accepted.
                Assert.Matches("^[0-9A-F]{2}(-[0-9A-F]{2})+$", (string)body["mac"]);
            }
        }

        /// <summary>Without the public address the info file cannot be built: the earlier one stays and false comes back.</summary>
        [Fact]
        public void SystemInfoFileIsKeptWhenItCannotBeRebuilt()
        {
            // The temp file is pre-filled so the test can tell whether a failed rebuild touched
            // it.
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "<NetworkInformation />");
            try
            {
                // All lookups go to a port with nothing listening, so the public address cannot be
                // found.
                using (new NetScope(LocalServer.FreePort()))
                {
                    Assert.False(NetworkInformationClass.CreateSystemInfoXmlFile(file));
                    Assert.Equal("<NetworkInformation />", System.IO.File.ReadAllText(file));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        /// <summary>A screenshot or board page goes to the storage service with the user's token; its URL comes back.</summary>
        [Fact]
        public void UploadImagePostsTheFileWithTheTokenAndGivesItsUrl()
        {
            // UP_HOST and GetUploadToken are settable statics; both are saved here and restored in
            // the finally block.
            string file = System.IO.Path.GetTempFileName(), host = Utils.UP_HOST;
            Func<string> token = Utils.GetUploadToken;
            System.IO.File.WriteAllText(file, "PNGDATA");
            // The using statement wraps the whole try, so the server outlives the finally block's
            // cleanup.
            using (var server = new LocalServer((n, path) => Tuple.Create(200, "{\"hash\":\"h\",\"key\":\"k1\"}")))
            try
            {
                Utils.UP_HOST = "http://127.0.0.1:" + server.Port + "/";
                Utils.GetUploadToken = () => null;
                // A null token must stop the upload before any request is made.
                Assert.Null(Utils.UploadImage(file)); // nobody signed in: nothing is sent
                Assert.Empty(server.Requests);

                Utils.GetUploadToken = () => "tok";
                // The returned URL is QINIU_BUCKET_URL followed by the key from the storage reply;
                // the hash is not used.
                Assert.Equal(Config.QINIU_BUCKET_URL + "k1", Utils.UploadImage(file));
                SeenRequest r = server.Requests[0];
                Assert.StartsWith("multipart/form-data", r.ContentType);
                // The token travels as a multipart form field, and the file's bytes as another
                // part's content.
                Assert.Contains("name=\"token\"\r\n\r\ntok\r\n", r.Body);
                Assert.Contains("\r\n\r\nPNGDATA\r\n", r.Body);
            }
            finally
            {
                Utils.UP_HOST = host;
                Utils.GetUploadToken = token;
                System.IO.File.Delete(file);
            }
        }
    }
}
