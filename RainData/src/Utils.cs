/*
 * Provides the program's server calls, its update check and its small cryptographic helpers.
 * PostJSON and GetJSON feed the private GetResponse pair: the outer one builds the request against
 * Config.SERVER_HOST, chooses direct or system-proxy routing and recovers from TLS and connect
 * failures, while the inner one sends the request and retries other failures. GetData asks the
 * server for the newest stable build and its signed hash, and Check then verifies a downloaded
 * file against that hash before it is kept. The proxy choice that produced a response is written
 * back to Config.USEIEPROXY, shared state that later calls and PutFile read. Encrypt and Decrypt
 * share one key derivation and a padding to 32-byte blocks.
 */
using System;
using System.IO;
using System.Text;
using RainUtils;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Rain.Data;
using Rain.Conf;
using Newtonsoft.Json;
using System.Threading;

namespace Rain
{
    /// <summary>
    /// Static helpers only; the class keeps its state in static fields and in Config.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Returns true only when the file exists, its Authenticode signer certificate chains under
        /// the required application policy, and md5 (base64) is a valid RSA-SHA1 signature by that
        /// certificate over the file's uppercase hex MD5. On failure any stream in fs is disposed
        /// and, with needDelete, the file is replaced by an empty one opened in fs for the caller
        /// to write into and dispose.
        /// </summary>
        public static bool Check(string filePath, string md5,ref FileStream fs, ref bool checkHasError,bool needDelete = true)
        {
            bool passed = false;
            // A missing file skips verification, so passed stays false and the failure branch
            // runs.
            if (File.Exists(filePath))
            {
                try
                {
                    // Reads the certificate from the file's embedded signature; this throws for an
                    // unsigned file, which ends in the catch below.
                    X509Certificate x509Certificate = X509Certificate.CreateFromSignedFile(filePath);
                    X509Certificate2 x509Certificate2 = new X509Certificate2();
                    x509Certificate2.Import(x509Certificate.GetRawCertData());
                    X509Chain chain = new X509Chain();
                    // Requires the chain to allow the certificate for this enhanced key usage, so
                    // a certificate issued for another purpose fails Build.
                    chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                    if (chain.Build(x509Certificate2))
                    {
                        fs = File.Open(filePath, FileMode.Open);
                        byte[] bytes = new byte[fs.Length];
                        fs.Seek(0, SeekOrigin.Current);
                        fs.Read(bytes, 0, bytes.Length);
                        // The signed payload is the UTF-8 text of the hex digest, not the raw 16
                        // digest bytes, so the server must sign the same 32-character string.
                        passed = Utils.Verify(x509Certificate2.PublicKey.Key.ToXmlString(false), Encoding.UTF8.GetBytes(Utils.ComputeHash(bytes)), Convert.FromBase64String(md5));
                    }
                }

                catch (Exception)
                {
                    // Any failure while reading the signature, building the chain or verifying is
                    // reported to the caller through this flag instead of an exception.
                    checkHasError = true;
                }
            }

            if (passed)
            {
                // The stream is only needed for hashing; the verified file stays on disk.
                fs.Dispose();
            }
            else
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                if (needDelete)
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    // FileMode.Create gives an empty file, and the caller takes ownership of this
                    // open stream through fs.
                    fs = new FileStream(filePath, FileMode.Create);
                }
            }

            return passed;
        }

        /// <summary>
        /// Returns the MD5 of the bytes as 32 uppercase hex characters, two per byte, or null when
        /// the input is null.
        /// </summary>
        public static string ComputeHash(byte[] objectAsBytes)
        {
            MD5 md5 = new MD5CryptoServiceProvider();

            try
            {
                byte[] hash = md5.ComputeHash(objectAsBytes);
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // X2 writes each byte as two uppercase digits, e.g. 10 becomes 0A.
                    stringBuilder.Append(hash[i].ToString("X2"));
                }

                return stringBuilder.ToString();
            }

            catch (ArgumentNullException)
            {
                return null;
            }
        }

        /// <summary>
        /// Fills downloadUrl and md5 from the server's stable build entry; downloadUrl becomes ""
        /// when the call fails or there is no stable entry, and md5 then keeps whatever the caller
        /// passed in.
        /// </summary>
        public static void GetData(ref string downloadUrl, ref string md5,int userID, string officeVersion)
        {
            string url = string.Empty;
            object json = null;
            // The request body carries user_id only for a positive userID and officeVersion only
            // when it is non-empty; e.g. userID 0 with officeVersion "16.0" sends just os,
            // officeVersion and current_version.
            if (userID > 0)
            {
                if (!string.IsNullOrEmpty(officeVersion))
                {
                    if (FuncStatus.IsPersonal)
                    {
                        json = new
                        {
                            user_id = userID,
                            os = MachineInfo.GetOSVersion(),
                            officeVersion = officeVersion,
                            current_version = "4.1.0.887"
                        };
                    }

                    else
                    {
                        json = new
                        {
                            user_id = userID,
                            os = MachineInfo.GetOSVersion(),
                            officeVersion = officeVersion,
                            current_version = "4.1.0.887"
                        };
                    }
                }

                else if (FuncStatus.IsPersonal)
                {
                    json = new
                    {
                        user_id = userID,
                        os = MachineInfo.GetOSVersion(),
                        current_version = "4.1.0.887"
                    };
                }

                else
                {
                    json = new
                    {
                        user_id = userID,
                        os = MachineInfo.GetOSVersion(),
                        current_version = "4.1.0.887"
                    };
                }
            }

            else if (!string.IsNullOrEmpty(officeVersion))
            {
                if (FuncStatus.IsPersonal)
                {
                    json = new
                    {
                        os = MachineInfo.GetOSVersion(),
                        officeVersion = officeVersion,
                        current_version = "4.1.0.887"
                    };
                }

                else
                {
                    json = new
                    {
                        os = MachineInfo.GetOSVersion(),
                        officeVersion = officeVersion,
                        current_version = "4.1.0.887"
                    };
                }
            }

            else if (FuncStatus.IsPersonal)
            {
                json = new
                {
                    os = MachineInfo.GetOSVersion(),
                    current_version = "4.1.0.887"
                };
            }
            else
            {
                json = new
                {
                    os = MachineInfo.GetOSVersion(),
                    current_version = "4.1.0.887"
                };
            }

            // Uses an 8-second timeout and no retries.
            CallRet callRet = PostJSON(Config.GET_VERSION_INFO, json, 8000);
            if (callRet.OK)
            {
                try
                {
                    Data.VersionRet versionRet = new Data.VersionRet();
                    // PopulateObject fills the fresh object from the reply; malformed JSON throws
                    // and is ignored, leaving url empty.
                    JsonConvert.PopulateObject(callRet.Response, versionRet);
                    if (versionRet.Stable != null)
                    {
                        url = versionRet.Stable.AutoUpdateURL;
                        md5 = versionRet.Stable.File_md5;
                    } 
                    
                }

                catch
                {
                }
            }

            // Null from the server becomes "", so callers can test the result with a plain length
            // check.
            downloadUrl = (url ?? string.Empty);
       
        }
        /// <summary>
        /// Plaintext padding unit for Encrypt and Decode2; as a multiple of the 16-byte cipher
        /// block, padded data always fills whole cipher blocks, which PaddingMode.None requires.
        /// </summary>
        private static int BLOCK_SIZE = 32;
        /// <summary>
        /// 43 base64 characters plus one "=" decode to exactly 32 bytes, the 256-bit key size set
        /// on the cipher.
        /// </summary>
        private static int KEY_LENGTH = 43;
        private static string KEY = "PLACEHOLDERKEY";
        private static string AES_TOKEN = "PLACEHOLDERTOKEN";
        /// <summary>
        /// Encrypts the UTF-8 text with AES-256-CBC under the derived key, using the key's first 16
        /// bytes as IV, and returns the ciphertext as base64.
        /// </summary>
        public static string Encrypt(string Input)
        {
            string key;
            // A key longer than 43 characters is cut to 43; a shorter one is filled up to 43 with
            // one character of AES_TOKEN repeated, e.g. a 40-character key gains three copies of
            // AES_TOKEN[3 % AES_TOKEN.Length].
            if (Utils.KEY.Length >= Utils.KEY_LENGTH)
            {
                key = Utils.KEY.Substring(0, Utils.KEY_LENGTH);
            }

            else
            {
                int paddingLength = Utils.KEY_LENGTH - Utils.KEY.Length;
                key = Utils.KEY + new string(Utils.AES_TOKEN[paddingLength % Utils.AES_TOKEN.Length], paddingLength);
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Input);
            // Always adds 1 to 32 bytes, each equal to the count, so Decode2 can strip them: 5
            // bytes of text get 27 bytes of value 27, and 32 bytes get a full extra block of 32s.
            int paddingChars = Utils.BLOCK_SIZE - bytes.Length % Utils.BLOCK_SIZE;
            byte paddingValue = (byte)(paddingChars & 255);
            // Every padding value is at most 32, so each char encodes to a single UTF-8 byte and
            // paddingBytes is exactly paddingChars long.
            byte[] paddingBytes = System.Text.Encoding.UTF8.GetBytes(new string((char)paddingValue, paddingChars));
            byte[] plainBytes = new byte[bytes.Length + paddingChars];
            Array.Copy(bytes, plainBytes, bytes.Length);
            Array.Copy(paddingBytes, 0, plainBytes, bytes.Length, paddingChars);
            byte[] keyBytes = Convert.FromBase64String(key + "=");
            byte[] Iv = new byte[16];

            System.Array.Copy(keyBytes, Iv, 16);
            // Returns null when the key or IV is rejected, in which case the CryptoStream
            // constructor below throws to the caller.
            ICryptoTransform cryptor = Utils.CreateEncryptor(keyBytes, Iv);
            byte[] ret = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }

                ret = memoryStream.ToArray();
            }

            return Convert.ToBase64String(ret);
        }

        /// <summary>
        /// The transform is created before the RijndaelManaged object is disposed and remains
        /// usable by the caller.
        /// </summary>
        private static ICryptoTransform CreateEncryptor(byte[] bKey, byte[] Iv)
        {
            ICryptoTransform cryptoTransform = null;
            try
            {
                using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
                {
                    rijndaelManaged.KeySize = 256;
                    rijndaelManaged.BlockSize = 128;
                    rijndaelManaged.Padding = PaddingMode.None;
                    rijndaelManaged.Mode = CipherMode.CBC;
                    rijndaelManaged.Key = bKey;
                    rijndaelManaged.IV = Iv;
                    cryptoTransform = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV);
                }
            }

            catch
            {
            }

            return cryptoTransform;
        }

        /// <summary>
        /// Reverses Encrypt with the same key derivation, IV and padding; any error, such as
        /// invalid base64 or a length that is not a whole number of blocks, yields "".
        /// </summary>
        public static string Decrypt(string Input)
        {
            string output = string.Empty;
            try
            {
                string aesKey;
                if (Utils.KEY.Length >= Utils.KEY_LENGTH)
                {
                    aesKey = Utils.KEY.Substring(0, Utils.KEY_LENGTH);
                }

                else
                {
                    int paddingLength = Utils.KEY_LENGTH - Utils.KEY.Length;
                    aesKey = Utils.KEY + new string(Utils.AES_TOKEN[paddingLength % Utils.AES_TOKEN.Length], paddingLength);
                }

                RijndaelManaged rijndaelManaged = new RijndaelManaged();
                rijndaelManaged.KeySize = 256;
                rijndaelManaged.BlockSize = 128;
                rijndaelManaged.Mode = CipherMode.CBC;
                rijndaelManaged.Padding = PaddingMode.None;
                rijndaelManaged.Key = Convert.FromBase64String(aesKey + "=");
                byte[] iv = new byte[16];
                // IV is the first 16 of the 32 key bytes, matching Encrypt.
                Array.Copy(rijndaelManaged.Key, iv, 16);
                rijndaelManaged.IV = iv;
                ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV);
                byte[] plainBytes = null;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        byte[] cipherBytes = Convert.FromBase64String(Input);
                        cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                    }

                    // The CryptoStream is closed before this line, so all blocks are decrypted
                    // before the padding is stripped.
                    plainBytes = Utils.Decode2(memoryStream.ToArray());
                }

                output = System.Text.Encoding.UTF8.GetString(plainBytes);
            }

            catch
            {
            }

            return output;
        }

        /// <summary>
        /// Strips Encrypt's padding: the last byte gives the count, e.g. 64 bytes ending in 27
        /// leave 37; a last byte outside 1..32 is treated as no padding and the data is returned
        /// whole.
        /// </summary>
        private static byte[] Decode2(byte[] decrypted)
        {
            int pad = decrypted[decrypted.Length - 1];
            if (pad < 1 || pad > Utils.BLOCK_SIZE)
            {
                pad = 0;
            }

            byte[] unpadded = new byte[decrypted.Length - pad];
            Array.Copy(decrypted, 0, unpadded, 0, decrypted.Length - pad);
            return unpadded;
        }

        /// <summary>
        /// Posts the object as JSON to the path on the configured server; retryTimes and
        /// sleepBeforeRetry apply only to failures the inner GetResponse retries.
        /// </summary>
        public static CallRet PostJSON(string url_sub, object jsonObj, int timeout = 100000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            return GetResponse(url_sub, "POST", Config.USEIEPROXY, true, jsonObj, timeout, retryTimes, sleepBeforeRetry);
        }

        /// <summary>
        /// Same as PostJSON without a body, with a 15-second default timeout.
        /// </summary>
        public static CallRet GetJSON(string url_sub, int timeout = 15000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            return GetResponse(url_sub, "GET", Config.USEIEPROXY, true, null, timeout, retryTimes, sleepBeforeRetry);
        }

        /// <summary>
        /// A post whose result is only success or failure. This form is chosen for a call with
        /// just a path and a body.
        /// </summary>
        public static UploadResult PostJSON(string url_sub, object jsonObj)
        {
            // A call with only a path and a body binds to this overload, so it runs with a
            // 100-second timeout and no retries.
            return new UploadResult { OK = PostJSON(url_sub, jsonObj, 100000, 0, 0).OK };
        }

        /// <summary>
        /// A post that, with show_prompt, tells the user in a message box when the server could
        /// not be reached or refused the request.
        /// </summary>
        public static CallRet PostJSON(string url_sub, object jsonObj, int time_out, bool show_prompt)
        {
            CallRet ret = PostJSON(url_sub, jsonObj, time_out, 0, 0);
            if (!ret.OK && show_prompt)
            {
                System.Windows.MessageBox.Show(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return ret;
        }

        /// <summary>
        /// The folder for files made only to be uploaded (screenshots, board pages); created when
        /// missing.
        /// </summary>
        public static string GetTemporaryDirectory()
        {
            // Under the system temporary folder, so the files can be removed by temp-file cleanup.
            string dir = Path.Combine(Path.GetTempPath(), "RainClassroom");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Gives the storage service's upload token for the signed-in user, or null. The program
        /// sets it at start, since only it knows the user.
        /// </summary>
        public static Func<string> GetUploadToken { get; set; }

        /// <summary>
        /// The storage service's form-upload address, a setting; this default is the storage
        /// vendor's public one.
        /// </summary>
        public static string UP_HOST = "https://upload.qiniup.com";

        /// <summary>
        /// Uploads the image file to the storage service and returns its public URL (the bucket URL
        /// plus the key the storage gave it), or null when there is no token or the upload failed.
        /// </summary>
        public static string UploadImage(string filePath)
        {
            // The delegate is null until the program assigns it, which is treated like a missing
            // token.
            string token = GetUploadToken == null ? null : GetUploadToken();
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            CallRet ret = PutFile(token, filePath);
            if (!ret.OK)
            {
                return null;
            }
            try
            {
                // The storage reply names the stored object in "key"; a reply without it gives
                // null rather than a bare bucket URL.
                string key = (string)Newtonsoft.Json.Linq.JObject.Parse(ret.Response)["key"];
                return string.IsNullOrEmpty(key) ? null : Config.QINIU_BUCKET_URL + key;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Posts one file to the storage service as a multipart form (token and file, no key, so
        /// the storage names it by its hash). The reply body, {"hash":..,"key":..} on success,
        /// comes back in Response with the HTTP status.
        /// </summary>
        public static CallRet PutFile(string upToken, string filePath)
        {
            // Failures never throw: an HTTP error reply keeps its status and body, and anything
            // else becomes BadRequest with the exception.
            try
            {
                // The tick count makes a boundary that is unlikely to appear in the file bytes.
                string boundary = "----RainUpload" + DateTime.UtcNow.Ticks.ToString("x");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(UP_HOST);
                request.Method = "POST";
                request.Timeout = 100000;
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // Follows the proxy choice last recorded by GetResponse, but unlike it never
                // switches on a connect failure.
                if (request.Proxy != null && !request.Proxy.IsBypassed(request.RequestUri) && !Config.USEIEPROXY)
                {
                    request.Proxy = new WebProxy();
                }
                byte[] file = File.ReadAllBytes(filePath);
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"token\"\r\n\r\n" + upToken + "\r\n"
                    + "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(filePath) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                // The length is set before the stream is opened so the body is sent with a fixed
                // Content-Length; it must equal the three parts written below.
                request.ContentLength = head.Length + file.Length + tail.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(head, 0, head.Length);
                    body.Write(file, 0, file.Length);
                    body.Write(tail, 0, tail.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    return new CallRet(response.StatusCode, sr.ReadToEnd());
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                HttpWebResponse response = (HttpWebResponse)e.Response;
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    return new CallRet(response.StatusCode, sr.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                return new CallRet(HttpStatusCode.BadRequest, e);
            }
        }

        /// <summary>
        /// Builds and sends one request; useIEProxy selects the system proxy or a direct
        /// connection, and usingConfigProxy allows a single retry with the other choice.
        /// </summary>
        private static CallRet GetResponse(string url_sub, string method, bool useIEProxy, bool usingConfigProxy, object jsonObj = null, int timeout = 100000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            bool usingProxy = false;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Config.SERVER_HOST + url_sub);
                httpWebRequest.Method = method;
                httpWebRequest.Timeout = timeout;
                httpWebRequest.ContentType = "application/json";
                // A request that would go through the system proxy is sent directly when
                // useIEProxy is false, by giving it an empty WebProxy.
                if (httpWebRequest.Proxy != null && !httpWebRequest.Proxy.IsBypassed(httpWebRequest.RequestUri))
                {
                    usingProxy = true;
                    if (!useIEProxy)
                    {
                        httpWebRequest.Proxy = new WebProxy();
                    }
                }

                // GET calls pass null, so no body is written.
                if (jsonObj != null)
                {
                    using (var writer = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        writer.Write(JsonConvert.SerializeObject(jsonObj));
                        writer.Flush();
                        writer.Close();
                    }
                }

                CallRet result = GetResponse(httpWebRequest, retryTimes, sleepBeforeRetry);
                // Records the proxy choice that produced a reply, even an error status, so later
                // calls start with it.
                if (Config.USEIEPROXY != useIEProxy)
                {
                    Config.USEIEPROXY = useIEProxy;
                }
                return result;
            }

            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    if ((ex as WebException).Status == WebExceptionStatus.TrustFailure || (ex as WebException).Status == WebExceptionStatus.SendFailure)
                    {
                        // A TLS or send failure switches once to server index 1 when plain HTTP is
                        // supported; because the index is then 1, the repeated call cannot switch
                        // again.
                        if (Config.SERVER_INDEX != 1 && Config.HTTPSupported)
                        {
                            Config.SERVER_INDEX = 1;
                            return GetResponse(url_sub, method, useIEProxy, usingConfigProxy, jsonObj, timeout, retryTimes, sleepBeforeRetry);
                        }
                    }
                }

                // A connect failure through the proxy retries with the opposite proxy choice and
                // usingConfigProxy false, so at most one flip happens per call.
                if (ex is WebException && (ex as WebException).Status == WebExceptionStatus.ConnectFailure && usingProxy && usingConfigProxy)
                {
                    return GetResponse(url_sub, method, !useIEProxy, false, jsonObj, timeout, retryTimes, sleepBeforeRetry);
                }

                return new CallRet(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Sends the prepared request, retrying up to retryTimes more times; e.g. retryTimes 2 with
        /// sleepBeforeRetry 1000 allows three attempts one second apart.
        /// </summary>
        private static CallRet GetResponse(HttpWebRequest httpWebRequest, int retryTimes, int sleepBeforeRetry)
        {
            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = (httpWebRequest.GetResponse() as HttpWebResponse);
            }

            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    // These failures go back to the outer GetResponse, which alone can change
                    // server or proxy and build a new request.
                    if ((ex as WebException).Status == WebExceptionStatus.TrustFailure || (ex as WebException).Status == WebExceptionStatus.SendFailure || (ex as WebException).Status == WebExceptionStatus.ConnectFailure)
                    {
                        throw ex;
                    }
                }

                // Other errors, such as timeouts, are retried until the count runs out.
                if (retryTimes <= 0)
                {
                    return new CallRet(HttpStatusCode.BadRequest, ex);
                }

                if (sleepBeforeRetry > 0)
                {
                    Thread.Sleep(sleepBeforeRetry);
                }

                return GetResponse(httpWebRequest, (retryTimes - 1), sleepBeforeRetry);
            }

            if (httpWebResponse == null)
            {
                return new CallRet(HttpStatusCode.BadRequest, "No response is got.");
            }

            HttpStatusCode statusCode = httpWebResponse.StatusCode;
            // With retries left, these statuses are sent again after the pause; other statuses,
            // and any status on the last attempt, are returned with their body.
            if (retryTimes > 0)
            {
                switch (statusCode)
                {
                    case HttpStatusCode.Forbidden:
                    case HttpStatusCode.GatewayTimeout:
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.NotFound:
                    case HttpStatusCode.RequestTimeout:
                    case HttpStatusCode.ServiceUnavailable:
                        if (sleepBeforeRetry > 0)
                        {
                            Thread.Sleep(sleepBeforeRetry);
                        }

                        return GetResponse(httpWebRequest, (retryTimes - 1), sleepBeforeRetry);
                }
            }

            using (var reader = new StreamReader(httpWebResponse.GetResponseStream()))
            {
                string respCont = reader.ReadToEnd();
                return new CallRet(statusCode, respCont);
            }
        }
        /// <summary>
        /// Downloads the page at url and returns the first quoted link to a RainClassroom_
        /// installer in it without the quotes, e.g. "x/RainClassroom_1.2.3.4.exe" gives
        /// x/RainClassroom_1.2.3.4.exe; returns "" when nothing matches or the download fails.
        /// </summary>
        public static string CrawlDownloadUrl(string url)
        {
            string result = string.Empty;

            try
            {
                // The dots between the version numbers are unescaped, so they match any character,
                // not just a period.
                Regex reg = new Regex("\"[\\S]*RainClassroom_[1-9]+.\\d+.\\d+.\\d+.exe[\\S]*\"");
                string value;
                using (WebResponse webResponse = WebRequest.Create(url).GetResponse())
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    value = streamReader.ReadToEnd();
                }
                // Match.Value is "" when there is no match, so the trims then return "".
                result = reg.Match(value).Value.TrimStart(new char[] {
                '"'
            }).TrimEnd(new char[] {
                '"'
            });
            }

            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Encrypts with the public or private parameters given, with OAEP or PKCS#1 v1.5 padding;
        /// returns null on a CryptographicException such as data too long for the key.
        /// </summary>
        public static byte[] RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                byte[] encryptedData;
                using (RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider())
                {
                    rSACryptoServiceProvider.ImportParameters(RSAKeyInfo);
                    encryptedData = rSACryptoServiceProvider.Encrypt(DataToEncrypt, DoOAEPPadding);
                }

                return encryptedData;
            }

            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Decrypts with the given key parameters; returns null when the key or padding does not
        /// match.
        /// </summary>
        public static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                byte[] result;
                using (RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider())
                {
                    rSACryptoServiceProvider.ImportParameters(RSAKeyInfo);
                    result = rSACryptoServiceProvider.Decrypt(DataToDecrypt, DoOAEPPadding);
                }

                return result;
            }

            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Signs the data with an RSA private key in XML form, using SHA1, and returns the
        /// signature as base64, or null on a CryptographicException.
        /// </summary>
        public static string Sign(string xmlPrivateKey, byte[] signData)
        {
            try
            {
                RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
                rSACryptoServiceProvider.FromXmlString(xmlPrivateKey);
                byte[] signature = rSACryptoServiceProvider.SignData(signData, "SHA1");
                return Convert.ToBase64String(signature);
            }

            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks an RSA-SHA1 signature against a public key in XML form; Check uses it for the
        /// signed file hash, and a malformed key gives false.
        /// </summary>
        public static bool Verify(string xmlPublicKey, byte[] verifyData, byte[] signature)
        {
            try
            {
                RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
                rSACryptoServiceProvider.FromXmlString(xmlPublicKey);
                return rSACryptoServiceProvider.VerifyData(verifyData, "SHA1", signature);
            }

            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
