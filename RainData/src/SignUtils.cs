/*
 * Groups static helpers for installer update checks and server calls: signature checks on
 * downloaded files, a version lookup that yields a download URL and md5 value, fixed-key AES text
 * encryption and decryption, JSON requests over HttpWebRequest with retry and fallbacks, page
 * scraping for an installer name, and RSA encrypt, decrypt, sign and verify. Check ties several
 * together: it hashes the file with ComputeHash and hands the hex digest to Verify along with the
 * base64 signature passed as md5. Requests go through PostJSON or GetJSON into a pair of
 * GetResponse overloads; the outer one handles proxy and server fallbacks and the inner one
 * handles retries. Encrypt and Decrypt derive the same key and IV from the static key fields, so
 * text from one decodes with the other.
 */
using Newtonsoft.Json;
using Rain.Data;
using Rain.Conf;
using RainUtils;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Rain
{
    public class SignUtils
    {
        #region 签名验证功能
        /// <summary>
        /// Padding unit in bytes for Encrypt and Decode2; the cipher block is BLOCK_SIZE * 4 = 128
        /// bits, i.e. 16 bytes, so 32-byte padding keeps whole blocks.
        /// </summary>
        private static int BLOCK_SIZE = 32;
        /// <summary>
        /// Number of base64 characters taken as the key; 43 characters plus the appended "=" decode
        /// to exactly 32 bytes, the 256-bit key size set on the cipher.
        /// </summary>
        private static int KEY_LENGTH = 43;
        private static string KEY = "KeyPlaceholder";
        /// <summary>
        /// Only one character chosen from AES_TOKEN is used, to pad a short KEY up to KEY_LENGTH.
        /// </summary>
        private static string AES_TOKEN = "TokenPlaceholder";


        // If needDelete is true, if checkHasError is true, means the file cannot be checked, we will delete this file and prepare for re-download
        // if checkHasError is false, means the check has passed and the file is fine
        public static bool Check(string filePath, string md5, ref FileStream fs, ref bool checkHasError, bool needDelete = true)
        {
            // Stays false when the file is missing or any step throws, so both cases take the
            // failure branch below.
            bool passed = false;

            if (File.Exists(filePath))
            {
                try
                {
                    // Reads the certificate embedded in the signed file; an unsigned file throws
                    // here and sets checkHasError.
                    var certificate = X509Certificate.CreateFromSignedFile(filePath);
                    var x509Certificate2 = new X509Certificate2(certificate.GetRawCertData());
                    var chain = new X509Chain();
                    // Adds this application-policy OID to the chain policy, so chain.Build
                    // succeeds only if the certificate chain allows that policy.
                    chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));

                    // Opened here and returned through the ref parameter; the branches below
                    // dispose it, so a caller only gets a usable stream when a failed check
                    // recreates the file.
                    fs = File.Open(filePath, FileMode.Open);

                    byte[] bytes = new byte[fs.Length];
                    fs.Seek(0, SeekOrigin.Current);
                    fs.Read(bytes, 0, bytes.Length);

                    // Passes only if the chain builds and the certificate's public key verifies
                    // the signature decoded from md5 (base64) against a SHA1 hash of the UTF-8
                    // bytes of the file's uppercase hex MD5, as produced by ComputeHash.
                    passed = chain.Build(x509Certificate2) && Verify(
                    x509Certificate2.PublicKey.Key.ToXmlString(false),
                    Encoding.UTF8.GetBytes(ComputeHash(bytes)),
                    Convert.FromBase64String(md5));
                }
                catch (Exception)
                {
                    // Nothing here clears checkHasError, so a value the caller passes in is kept
                    // when no exception occurs.
                    checkHasError = true;
                }
            }

            if (passed)
            {
                fs.Dispose();
            }
            else
            {
                if (fs != null)
                    fs.Dispose();

                // needDelete decides whether a failed or missing file is deleted and a fresh empty
                // file created at the same path, with its stream returned in fs for a new
                // download.
                if (needDelete)
                {
                    // The file of installer is not right, we will download it again.
                    // Delete the file

                    if (File.Exists(filePath))
                        File.Delete(filePath);

                    fs = new FileStream(filePath, FileMode.Create);
                }
            }

            return passed;
        }

        public static string ComputeHash(byte[] objectAsBytes)
        {
            var md5 = new MD5CryptoServiceProvider();
            try
            {
                byte[] result = md5.ComputeHash(objectAsBytes);

                // Build the final string by converting each byte
                // into hex and appending it to a StringBuilder

                StringBuilder sb = new StringBuilder();
                // Each of the 16 digest bytes becomes two uppercase hex digits (0x0A gives "0A"),
                // so the result is 32 characters long.
                for (var i = 0; i < result.Length; i++)
                    sb.Append(result[i].ToString("X2"));

                // And return it
                return sb.ToString();
            }
            catch (ArgumentNullException)
            {
                //If something occurred during serialization, this method is called with a null argument. 
                // Returning nothing...
                return null;
            }
        }

        public static void GetData(ref string downloadUrl, ref string md5, int userID, string officeVersion)
        {
            // Stays empty unless the server returns a stable release, so downloadUrl ends up empty
            // on failure, while md5 keeps whatever value the caller passed in.
            var downloadUrl_ = string.Empty;
            object jsonObj = null;
            // The request body varies on three things: userId is sent only for a positive userID,
            // officeVersion only when non-empty, and it is named deviceType when
            // FuncStatus.IsPersonal is true and office_version otherwise; platform and clientType
            // are sent in every case.
            if (userID > 0)
            {
                if (!string.IsNullOrEmpty(officeVersion))
                {
                    if (FuncStatus.IsPersonal)
                    {
                        jsonObj = new
                        {
                            userId = userID,
                            platform = MachineInfo.GetOSVersion(),
                            deviceType = officeVersion,
                            clientType = Config.PRODUCT_VERSION
                        };
                    } else
                    {
                        jsonObj = new
                        {
                            userId = userID,
                            platform = MachineInfo.GetOSVersion(),
                            office_version = officeVersion,
                            clientType = Config.PRODUCT_VERSION
                        };
                    }

                }
                else
                {
                    if (FuncStatus.IsPersonal)
                    {
                        jsonObj = new
                        {
                            userId = userID,
                            platform = MachineInfo.GetOSVersion(),
                            clientType = Config.PRODUCT_VERSION
                        };
                    }
                    else
                    {
                        jsonObj = new
                        {
                            userId = userID,
                            platform = MachineInfo.GetOSVersion(),
                            clientType = Config.PRODUCT_VERSION
                        };
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(officeVersion))
                {
                    if (FuncStatus.IsPersonal)
                    {
                        jsonObj = new
                        {
                            platform = MachineInfo.GetOSVersion(),
                            deviceType = officeVersion,
                            clientType = Config.PRODUCT_VERSION
                        };
                    }
                    else
                    {
                        jsonObj = new
                        {
                            platform = MachineInfo.GetOSVersion(),
                            office_version = officeVersion,
                            clientType = Config.PRODUCT_VERSION
                        };
                    }
                }
                else
                {
                    if (FuncStatus.IsPersonal)
                    {
                        jsonObj = new
                        {
                            platform = MachineInfo.GetOSVersion(),
                            clientType = Config.PRODUCT_VERSION
                        };
                    }
                    else
                    {
                        jsonObj = new
                        {
                            platform = MachineInfo.GetOSVersion(),
                            clientType = Config.PRODUCT_VERSION
                        };
                    }
                }
            }
            
            // 8000 ms timeout and no retries; network failures come back inside the CallRet rather
            // than as exceptions, and the response is only parsed when ret.OK is true.
            var ret = PostJSON(Config.GET_VERSION_INFO, jsonObj, 8000);

            if (ret.OK)
            {
                try
                {
                    var data = new VersionRet();
                    // Malformed JSON throws here and is swallowed by the empty catch, leaving md5
                    // untouched and downloadUrl empty.
                    JsonConvert.PopulateObject(ret.Response, data);
                    if (data.Stable != null)
                    {
                        downloadUrl_ = data.Stable.AutoUpdateURL;
                        md5 = data.Stable.File_md5;
                    }
                }
                catch
                {
                }
            }

            // A stable entry with no AutoUpdateURL still yields an empty string rather than null.
            downloadUrl = downloadUrl_ == null ? string.Empty : downloadUrl_;
        }

        public static string Encrypt(string Input)
        {
            string AESKey;
            // The key text is exactly KEY_LENGTH characters: a longer KEY is cut, and a shorter
            // one is padded by repeating one AES_TOKEN character at index paddingLength modulo the
            // token length. For example, a 40-character KEY gets 3 copies of AES_TOKEN[3 %
            // AES_TOKEN.Length].
            if (KEY.Length >= KEY_LENGTH)
                AESKey = KEY.Substring(0, KEY_LENGTH);
            else
            {
                int paddingLength = KEY_LENGTH - KEY.Length;
                AESKey = KEY + new string(AES_TOKEN[paddingLength % AES_TOKEN.Length], paddingLength);
            }


            var srcBytes = UTF8Encoding.UTF8.GetBytes(Input);

            // Padding adds 1 to 32 bytes, each holding the pad count: a 10-byte input gets 22
            // bytes of value 22 (total 32), and a 32-byte input gets a whole extra block of 32
            // bytes of value 32.
            var paddingChars = BLOCK_SIZE - (srcBytes.Length % BLOCK_SIZE); // 计算需要填充的字节数
            var charactar = (byte)(paddingChars & 0xFF);

            // Pad values run from 1 to 32 and are single-byte in UTF-8, so this yields exactly
            // paddingChars bytes.
            var paddingBytes = UTF8Encoding.UTF8.GetBytes(new string((char)charactar, paddingChars));
            var plainBytes = new byte[srcBytes.Length + paddingChars];

            Array.Copy(srcBytes, plainBytes, srcBytes.Length);
            Array.Copy(paddingBytes, 0, plainBytes, srcBytes.Length, paddingChars);


            // 因为是Base64Url所以需要加上"="
            var tmpBytes = Convert.FromBase64String(AESKey + "=");

            // The IV is the first 16 bytes of the 32-byte decoded key; Decrypt builds its IV the
            // same way, and the two must match.
            var keyBytes = new byte[16];
            Array.Copy(tmpBytes, keyBytes, 16);

            // Argument order is key, then IV.
            var encryptor = CreateEncryptor(tmpBytes, keyBytes);

            byte[] encryptedBytes = null;
            using (var ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    cs.Write(plainBytes, 0, plainBytes.Length);
                // ToArray is read after the CryptoStream is disposed, so the final block has been
                // flushed into ms.
                encryptedBytes = ms.ToArray();
            }

            // The output is standard base64 of the ciphertext, whose length is a multiple of 32
            // bytes.
            return Convert.ToBase64String(encryptedBytes);
        }

        private static ICryptoTransform CreateEncryptor(byte[] bKey, byte[] Iv)
        {
            // Returns null if the provider rejects the key, IV or settings, since every exception
            // is swallowed.
            ICryptoTransform result = null;
            try
            {
                using (var managed = new RijndaelManaged())
                {
                    managed.KeySize = 256;
                    managed.BlockSize = BLOCK_SIZE * 4;
                    // No cipher padding: Encrypt pads the input itself to a multiple of 32 bytes,
                    // which is also a multiple of the 16-byte block.
                    managed.Padding = PaddingMode.None;
                    managed.Mode = CipherMode.CBC;
                    managed.Key = bKey;
                    managed.IV = Iv;
                    result = managed.CreateEncryptor(managed.Key, managed.IV);
                }
            }
            catch
            {
            }

            return result;
        }



        public static string Decrypt(string Input)
        {
            // Returned as is when anything fails, including bad base64 or a ciphertext length that
            // is not a multiple of 16 bytes, because the catch below swallows every exception.
            string output = string.Empty;
            try
            {
                string AESKey;
                if (KEY.Length >= KEY_LENGTH)
                    AESKey = KEY.Substring(0, KEY_LENGTH);
                else
                {
                    int paddingLength = KEY_LENGTH - KEY.Length;
                    AESKey = KEY + new string(AES_TOKEN[paddingLength % AES_TOKEN.Length], paddingLength);
                }

                var provider = new RijndaelManaged();
                provider.KeySize = 256;
                provider.BlockSize = BLOCK_SIZE * 4;
                provider.Mode = CipherMode.CBC;
                // These settings match CreateEncryptor, so ciphertext from Encrypt decodes here.
                provider.Padding = PaddingMode.None;

                // 因为是Base64Url所以需要加上"="
                provider.Key = Convert.FromBase64String(AESKey + "=");

                var iv = new byte[16];
                // The IV is taken from the first 16 bytes of the key, mirroring Encrypt.
                Array.Copy(provider.Key, iv, 16);


                provider.IV = iv;
                var decryptor = provider.CreateDecryptor(provider.Key, provider.IV);

                byte[] srcByets = null;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                    {
                        var dst = Convert.FromBase64String(Input);

                        cs.Write(dst, 0, dst.Length);
                    }
                    // Decode2 runs after the inner CryptoStream is disposed, once all decrypted
                    // bytes are in ms.
                    srcByets = Decode2(ms.ToArray());
                }

                output = UTF8Encoding.UTF8.GetString(srcByets);
            }
            catch
            {
            }

            return output;
        }

        private static byte[] Decode2(byte[] decrypted)
        {
            // The last byte gives the pad length; a value outside 1 to 32 is treated as no padding
            // and all bytes are kept. For example, 32 decrypted bytes ending in 22 give back the
            // original 10. An empty array throws here, which Decrypt turns into an empty result.
            var pad = (int)decrypted[decrypted.Length - 1];
            if (pad < 1 || pad > BLOCK_SIZE)
            {
                pad = 0;
            }
            var realPlainTxt = new byte[decrypted.Length - pad];
            Array.Copy(decrypted, 0, realPlainTxt, 0, decrypted.Length - pad);

            return realPlainTxt;
        }

        #region URL Request and Response

        /**
         * @param url_sub  
         * @param jsonObj object for jsonfy 
         * @param timeout timeout in minisecond
         * @return response for post
         */
        public static CallRet PostJSON(string url_sub, object jsonObj, int timeout = 100000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            // Uses the stored proxy mode from Config.USEIEPROXY with proxy fallback enabled; the
            // timeout is in milliseconds, 100000 by default.
            return GetResponse(url_sub, "POST", Config.USEIEPROXY, true, jsonObj, timeout, retryTimes, sleepBeforeRetry);
        }

        public static CallRet GetJSON(string url_sub, int timeout = 15000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            // Takes the same path as PostJSON without a body, with a 15000 ms default timeout.
            return GetResponse(url_sub, "GET", Config.USEIEPROXY, true, null, timeout, retryTimes, sleepBeforeRetry);
        }

        private static CallRet GetResponse(string url_sub, string method, bool useIEProxy, bool usingConfigProxy, object jsonObj = null, int timeout = 100000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            // Set when the request has a proxy that does not bypass this URI; together with
            // usingConfigProxy it allows one retry with the proxy mode flipped after a connection
            // failure.
            bool isBypassed = false;
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(Config.SERVER_HOST + url_sub);
                httpWebRequest.Method = method;
                httpWebRequest.Timeout = timeout;
                httpWebRequest.ContentType = "application/json";
                if (httpWebRequest.Proxy != null && !httpWebRequest.Proxy.IsBypassed(httpWebRequest.RequestUri))
                {
                    isBypassed = true;
                    // When useIEProxy is false, the default proxy is replaced by an empty
                    // WebProxy, so the request connects directly.
                    if (!useIEProxy)
                    {
                        httpWebRequest.Proxy = new WebProxy();
                    }

                }

                // The body is only written when jsonObj is given, so GetJSON sends no content.
                if (jsonObj != null)
                {
                    using (var sw = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        sw.Write(JsonConvert.SerializeObject(jsonObj));
                        sw.Flush();
                        sw.Close();
                    }
                }

                // The inner overload handles retries; TrustFailure, SendFailure and ConnectFailure
                // escape from it to the catch below.
                var ret = GetResponse(httpWebRequest, retryTimes, sleepBeforeRetry);
                // After a call that did not throw, the proxy mode that was used is stored in
                // Config.USEIEPROXY, so a mode found by the fallback below becomes the default for
                // later requests.
                if (Config.USEIEPROXY != useIEProxy)
                {
                    Config.USEIEPROXY = useIEProxy;
                }

                return ret;
            }
            catch (Exception e)
            {
                if (e is WebException)
                {
                    // On TLS trust or send failures, switches Config.SERVER_INDEX to 1 once, when
                    // HTTPSupported allows it, and repeats the whole request; once the index is 1
                    // this branch no longer retries, which ends the recursion.
                    if ((e as WebException).Status == WebExceptionStatus.TrustFailure || (e as WebException).Status == WebExceptionStatus.SendFailure)
                    {
                        if (Config.SERVER_INDEX != 1 && Config.HTTPSupported)
                        {
                            Config.SERVER_INDEX = 1;
                            return GetResponse(url_sub, method, useIEProxy, usingConfigProxy, jsonObj, timeout, retryTimes, sleepBeforeRetry);
                        }
                    }
                }

                // A connection failure through a proxy retries once with the opposite proxy mode;
                // passing usingConfigProxy as false keeps that retry from flipping again.
                if (e is WebException && (e as WebException).Status == WebExceptionStatus.ConnectFailure && isBypassed && usingConfigProxy)
                {
                    return GetResponse(url_sub, method, !useIEProxy, false, jsonObj, timeout, retryTimes, sleepBeforeRetry);
                }

                // Any other failure becomes a BadRequest CallRet carrying the exception instead of
                // being thrown.
                return new CallRet(System.Net.HttpStatusCode.BadRequest, e);
            }
        }

        /// <summary>
        /// Get response synchronously(Blocked until response if got.)
        /// retryTime和sleepTime用于轮询重试功能
        /// </summary>
        private static CallRet GetResponse(HttpWebRequest httpWebRequest, int retryTimes, int sleepBeforeRetry)
        {
            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            }
            catch (Exception e)
            {
                // These transport errors are rethrown so the caller can switch server or proxy
                // mode rather than retry here.
                if (e is WebException && ((e as WebException).Status == WebExceptionStatus.TrustFailure || (e as WebException).Status == WebExceptionStatus.SendFailure || (e as WebException).Status == WebExceptionStatus.ConnectFailure))
                {
                    throw e;
                }
                else
                {
                    // With no retries left, reports the server's status code when the exception
                    // carries an HTTP response, otherwise BadRequest.
                    if (retryTimes <= 0)
                    {

                        System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.BadRequest;

                        try
                        {
                            if (e is WebException && (e as WebException).Response is HttpWebResponse)
                            {
                                httpStatusCode = ((e as WebException).Response as HttpWebResponse).StatusCode;
                            }

                        }
                        catch { }



                        return new CallRet(httpStatusCode, e);
                    }
                    else
                    {
                        if (sleepBeforeRetry > 0)
                        {
                            Thread.Sleep(sleepBeforeRetry);
                        }

                        // Each retry reuses the same request object with one fewer retry:
                        // retryTimes 2 allows up to 3 attempts, with sleepBeforeRetry ms between
                        // them.
                        return GetResponse(httpWebRequest, retryTimes - 1, sleepBeforeRetry);
                    }
                }
            }


            if (httpWebResponse != null)
            {
                var httpStatus = httpWebResponse.StatusCode;
                // These statuses are retried while retries remain; once retries run out, the
                // response body is still read and returned with that status.
                if (httpStatus == System.Net.HttpStatusCode.RequestTimeout ||
                    httpStatus == System.Net.HttpStatusCode.GatewayTimeout ||
                    httpStatus == System.Net.HttpStatusCode.ServiceUnavailable ||
                    httpStatus == System.Net.HttpStatusCode.InternalServerError ||
                    httpStatus == System.Net.HttpStatusCode.NotFound ||
                    httpStatus == System.Net.HttpStatusCode.Forbidden)
                {
                    if (retryTimes > 0)
                    {
                        if (sleepBeforeRetry > 0)
                        {
                            Thread.Sleep(sleepBeforeRetry);
                        }

                        return GetResponse(httpWebRequest, retryTimes - 1, sleepBeforeRetry);
                    }
                }

                // Reads the whole body as text into the CallRet together with the status code.
                using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();
                    return new CallRet(httpStatus, result);
                }
            }
            else
            {
                // Only reached when GetResponse returns something that is not an HttpWebResponse.
                return new CallRet(System.Net.HttpStatusCode.BadRequest, "No response is got.");
            }
        }


        public static string CrawlDownloadUrl(string url)
        {
            var exeName = string.Empty;
            try
            {
                // Matches a double-quoted token with no whitespace that contains a fixed name
                // prefix, an underscore, four number groups and "exe"; each unescaped dot matches
                // any character.
                Regex reg = new Regex("\"[\\S]*RainClassroom_[1-9]+.\\d+.\\d+.\\d+.exe[\\S]*\"");
                HttpWebRequest webrequest = WebRequest.Create(url) as HttpWebRequest;
                using (HttpWebResponse httpWebResponse = webrequest.GetResponse() as HttpWebResponse)
                using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    string source = sr.ReadToEnd();
                    var match = reg.Match(source);
                    // Only the first match is used, with its surrounding quotes stripped; no match
                    // gives an empty Value, so the method returns an empty string, as it also does
                    // on any request error.
                    exeName = match.Value.TrimStart('"').TrimEnd('"');
                }
            }
            catch { }

            return exeName;
        }

        #endregion
        #region RSA Encryption
        /// <summary>
        /// Returns null on a CryptographicException, such as an invalid key or data too long for
        /// the key; other exceptions propagate.
        /// </summary>
        public static byte[] RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                byte[] encryptedData;
                //Create a new instance of RSACryptoServiceProvider.
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
                {

                    //Import the RSA Key information. This only needs
                    //toinclude the public key information.
                    RSA.ImportParameters(RSAKeyInfo);

                    //Encrypt the passed byte array and specify OAEP padding.  
                    //OAEP padding is only available on Microsoft Windows XP or
                    //later.  
                    encryptedData = RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
                }
                return encryptedData;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        #endregion

        #region RSA Decryption
        /// <summary>
        /// Returns null on a CryptographicException, for example when DoOAEPPadding differs from
        /// the mode used to encrypt.
        /// </summary>
        public static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                byte[] decryptedData;
                //Create a new instance of RSACryptoServiceProvider.
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
                {
                    //Import the RSA Key information. This needs
                    //to include the private key information.
                    RSA.ImportParameters(RSAKeyInfo);

                    //Decrypt the passed byte array and specify OAEP padding.  
                    //OAEP padding is only available on Microsoft Windows XP or
                    //later.  
                    decryptedData = RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
                }
                return decryptedData;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        #endregion

        #region RSA Sign and Verify Data

        /// <summary>
        /// Signs a SHA1 hash of signData with the private key in xmlPrivateKey and returns base64,
        /// or null on a CryptographicException.
        /// </summary>
        public static string Sign(string xmlPrivateKey, byte[] signData)
        {
            try
            {
                var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(xmlPrivateKey);
                var signDataBytes = rsa.SignData(signData, "SHA1");
                return Convert.ToBase64String(signDataBytes);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Works like the XML overload but with a caller-owned provider, which is not disposed
        /// here.
        /// </summary>
        public static string Sign(RSACryptoServiceProvider rsa, byte[] signData)
        {
            try
            {
                var signDataBytes = rsa.SignData(signData, "SHA1");
                return Convert.ToBase64String(signDataBytes);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks a SHA1 signature from Sign against verifyData; a key or format problem that
        /// raises CryptographicException gives false instead of throwing.
        /// </summary>
        public static bool Verify(string xmlPublicKey, byte[] verifyData, byte[] signature)
        {
            try
            {
                var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(xmlPublicKey);
                return rsa.VerifyData(verifyData, "SHA1", signature);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
        #endregion
        #endregion
    }
}
