/*
 * Sends an install, upgrade or removal event for the add-in to the server's /reporter/addin
 * endpoint as JSON. Report gathers the active adapter's MAC, a public IP, product flags and either
 * locally detected PowerPoint and WPS installs or the caller's office string, then posts them
 * through GetResponse. That method builds the request and hands it to an overload that reads the
 * reply and can retry on selected failures. Report catches every exception, so a failed report
 * does not reach the caller.
 */
using Newtonsoft.Json;
using Rain.Conf;
using Rain.Data;
using Rain.Data.Conf;
using RainData.Properties;
using RainUtils;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rain.InstallationReport
{
    public class InstallationReporter
    {
        /// <summary>
        /// 上报 插件安装（addin）/ 升级（upgrade）/ 卸载（remove） 操作
        /// </summary>
        /// <param name="user"> 用户ID</param>
        /// <param name="action">操作：addin/upgrade/remove</param>
        /// <param name="office">office版本</param>
        /// 
        public static void Report(string user, string action, string office)
        {
            try
            {
                // The MAC comes from the first adapter that is up with nonzero speed; when none
                // qualifies ActiveAdapter is null and the resulting exception ends the report in
                // the catch below. The hex string is split into pairs, e.g. AABBCCDDEEFF becomes
                // AA-BB-CC-DD-EE-FF.
                string mac = NetworkInformationClass.ConvertMacAddress(NetworkInformationClass.ActiveAdapter.GetPhysicalAddress().ToString(), '-');
                // GetIP returns an empty string on failure, so the report still goes out without
                // an address.
                string ip = GetIP();
                Object reportObject = null;
                // V5版本日志改动： office版本
                //  1. 启动计时之前：没有用户上报，且 office版本在一开始判断
                if (string.IsNullOrEmpty(user))
                {
                    DateTime? localInstallTime = FuncStatus.LastInstallDateTime; 
                    // product_type is 0 for the personal edition and 1 otherwise. product_mode
                    // joins two labels with a Chinese enumeration comma, and whiteboard and pot
                    // support must both be on for the first label, e.g. both supported plus a
                    // custom build gives "有板书、定制版".
                    reportObject = new
                    {
                        action = action,
                        mac = mac,
                        ip = ip,
                        product_type = FuncStatus.IsPersonal ? 0 : 1,
                        product_mode = (FuncStatus.IsWhiteBoardSupported && FuncStatus.IsPotSupported ? "有板书" : "无板书")+ "、" + (FuncStatus.IsCustom ? "定制版" : "非定制版"),
                        addin_version = Config.PRODUCT_VERSION,
                        os_version = MachineInfo.GetOSVersion(),
                        office_version = GetOfficeVersionString(),
                        install_time = !localInstallTime.HasValue ? -1 :
                        ConvertIntDatetime(localInstallTime.Value.ToLocalTime())
                    };
                }
                else
                {
                    // 2.启动计时之后：有用户上报 
                    // 修改： office版本上报为在启动计时提供给接口的office
                    reportObject = new
                    {
                        action = action,
                        mac = mac,
                        ip = ip,
                        product_type = FuncStatus.IsPersonal ? 0 : 1,
                        product_mode = (FuncStatus.IsWhiteBoardSupported && FuncStatus.IsPotSupported ? "有板书" : "无板书") + "、" + (FuncStatus.IsCustom ? "定制版" : "非定制版"),
                        addin_version = Config.PRODUCT_VERSION,
                        os_version = MachineInfo.GetOSVersion(),
                        office_version = office,
                        time = ConvertIntDatetime(DateTime.Now.ToLocalTime()),
                        user
                    };
                }

                // The with-user payload sends the caller's office string, the current time under
                // time instead of install_time, and the user id under user. The post waits up to
                // 100000 ms with no retries, since retryTimes defaults to 0, and its CallRet is
                // discarded.
                GetResponse(Config.SERVER_HOST + "/reporter/addin", "POST", reportObject, 100000);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a '|'-separated list of detected presentation programs, e.g.
        /// "PPT2013|PPT2016|WPP". For each Office version it checks the InstallRoot Path in the
        /// default registry view first and the WOW6432Node view only when the first found nothing,
        /// so each label is appended at most once.
        /// </summary>
        private static string GetOfficeVersionString()
        {
            StringBuilder sb = new StringBuilder();
            //PPT2007/PPT2010/PPT2013/PPT2016/PPT2019/WPP
            RegistryKey hkml = Registry.LocalMachine;
            // Missing keys come back null and are skipped by the checks below; every opened key is
            // closed before returning.
            var ppt2007X86 = hkml.OpenSubKey(@"SOFTWARE\Microsoft\Office\12.0\PowerPoint\InstallRoot\");
            var ppt2010X86 = hkml.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\PowerPoint\InstallRoot\");
            var ppt2013X86 = hkml.OpenSubKey(@"SOFTWARE\Microsoft\Office\15.0\PowerPoint\InstallRoot\");
            var ppt2016X86 = hkml.OpenSubKey(@"SOFTWARE\Microsoft\Office\16.0\PowerPoint\InstallRoot\");
            var ppt2018X86 = hkml.OpenSubKey(@"SOFTWARE\Microsoft\Office\17.0\PowerPoint\InstallRoot\");
            var ppt2019X86 = hkml.OpenSubKey(@"SOFTWARE\Microsoft\Office\18.0\PowerPoint\InstallRoot\");
            var ppt2007X64 = hkml.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office\12.0\PowerPoint\InstallRoot\");
            var ppt2010X64 = hkml.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office\14.0\PowerPoint\InstallRoot\");
            var ppt2013X64 = hkml.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office\15.0\PowerPoint\InstallRoot\");
            var ppt2016X64 = hkml.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office\16.0\PowerPoint\InstallRoot\");
            var ppt2018X64 = hkml.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office\17.0\PowerPoint\InstallRoot\");
            var ppt2019X64 = hkml.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office\18.0\PowerPoint\InstallRoot\");
            var wps = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Kingsoft\Office\6.0\common\");

            bool found = false;
            // Path and the file name are joined with no separator added, so the check only
            // succeeds when the stored Path ends in a backslash.
            if (ppt2007X86 != null && System.IO.File.Exists(ppt2007X86.GetValue("Path").ToString() + "POWERPNT.exe"))
            {
                found = true;
                sb.Append("PPT2007|");
            }
            if (!found)
            {
                //找64位
                if (ppt2007X64 != null && System.IO.File.Exists(ppt2007X64.GetValue("Path").ToString() + "POWERPNT.exe"))
                {
                    sb.Append("PPT2007|");
                }
            }

            // found is reset for each version so every version gets its own
            // default-view-then-WOW6432Node check.
            found = false;
            if (ppt2010X86 != null && System.IO.File.Exists(ppt2010X86.GetValue("Path").ToString() + "POWERPNT.exe"))
            {
                found = true;
                sb.Append("PPT2010|");
            }
            if (!found)
            {
                //找64位
                if (ppt2010X64 != null && System.IO.File.Exists(ppt2010X64.GetValue("Path").ToString() + "POWERPNT.exe"))
                {
                    sb.Append("PPT2010|");
                }
            }


            found = false;
            if (ppt2013X86 != null && System.IO.File.Exists(ppt2013X86.GetValue("Path").ToString() + "POWERPNT.exe"))
            {
                found = true;
                sb.Append("PPT2013|");
            }
            if (!found)
            {
                //找64位
                if (ppt2013X64 != null && System.IO.File.Exists(ppt2013X64.GetValue("Path").ToString() + "POWERPNT.exe"))
                {
                    sb.Append("PPT2013|");
                }
            }

            found = false;
            if (ppt2016X86 != null && System.IO.File.Exists(ppt2016X86.GetValue("Path").ToString() + "POWERPNT.exe"))
            {
                found = true;
                sb.Append("PPT2016|");
            }
            if (!found)
            {
                //找64位
                if (ppt2016X64 != null && System.IO.File.Exists(ppt2016X64.GetValue("Path").ToString() + "POWERPNT.exe"))
                {
                    sb.Append("PPT2016|");
                }
            }

            found = false;
            if (ppt2018X86 != null && System.IO.File.Exists(ppt2018X86.GetValue("Path").ToString() + "POWERPNT.exe"))
            {
                found = true;
                sb.Append("PPT2018|");
            }
            if (!found)
            {
                //找64位
                if (ppt2018X64 != null && System.IO.File.Exists(ppt2018X64.GetValue("Path").ToString() + "POWERPNT.exe"))
                {
                    sb.Append("PPT2018|");
                }
            }

            found = false;
            if (ppt2019X86 != null && System.IO.File.Exists(ppt2019X86.GetValue("Path").ToString() + "POWERPNT.exe"))
            {
                found = true;
                sb.Append("PPT2019|");
            }
            if (!found)
            {
                //找64位
                if (ppt2019X64 != null && System.IO.File.Exists(ppt2019X64.GetValue("Path").ToString() + "POWERPNT.exe"))
                {
                    sb.Append("PPT2019|");
                }
            }
            //wps版本
            if (wps != null && System.IO.File.Exists(wps.GetValue("InstallRoot").ToString() + @"\office6\wpp.exe"))
            {
                sb.Append("WPP|");
            }

            // Keys from both views and the WPS key are closed together, and null entries for
            // versions that are not installed are skipped.
            foreach (RegistryKey key in new[] { ppt2007X86, ppt2010X86, ppt2013X86, ppt2016X86, ppt2018X86, ppt2019X86,
                ppt2007X64, ppt2010X64, ppt2013X64, ppt2016X64, ppt2018X64, ppt2019X64, wps })
            {
                if (key != null) key.Close();
            }

            // TrimEnd drops the trailing separator, and with nothing detected the result is an
            // empty string.
            return sb.ToString().TrimEnd('|');
        }

        //获得对应url返回的数据

        private static CallRet GetResponse(String url, String method, object jsonObj = null, int timeout = 100000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            // Any exception while creating the request, writing the body or getting the reply,
            // including the connection failures the overload rethrows, becomes a BadRequest
            // CallRet carrying the exception, so this method returns rather than throws.
            HttpWebRequest request = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = timeout;
                request.ContentType = "application/json";
                // A null jsonObj sends the request with no body at all.
                if (jsonObj != null)
                {
                    using (StreamWriter sw = new StreamWriter(request.GetRequestStream()))
                    {
                        sw.Write(JsonConvert.SerializeObject(jsonObj));
                        sw.Flush();
                        // The body must be fully written and its stream closed before the response
                        // is requested below.
                        sw.Close();
                    }
                }
                return GetResponse(request, retryTimes, sleepBeforeRetry);
            }
            catch (Exception e)
            {
                return new CallRet(HttpStatusCode.BadRequest, e);
            }
        }

        /// <summary>
        /// Returns the milliseconds between dt and the Unix epoch after that epoch is passed
        /// through the current time zone's ToLocalTime; both callers pass local time, and a dt one
        /// second after the converted epoch gives 1000.
        /// </summary>
        private static Int64 ConvertIntDatetime(DateTime dt)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
            Int64 timeMillSeconds = (long)(dt - startTime).TotalMilliseconds;
            return timeMillSeconds;

        }

        /// <summary>
        /// Sends the prepared request and maps the reply or error to a CallRet. Trust, send and
        /// connect failures are rethrown at once with no retry; other exceptions, and replies with
        /// statuses 403, 404, 408, 500, 503 or 504, recurse with one fewer retry while retryTimes
        /// is above zero, sleeping sleepBeforeRetry ms first.
        /// </summary>
        private static CallRet GetResponse(HttpWebRequest httpWebRequest, int retryTimes, int sleepBeforeRetry)
        {
            HttpWebResponse httpWResp = null;

            try
            {
                httpWResp = httpWebRequest.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    if ((ex as WebException).Status == WebExceptionStatus.TrustFailure
                        || (ex as WebException).Status == WebExceptionStatus.SendFailure
                        || (ex as WebException).Status == WebExceptionStatus.ConnectFailure)
                    {
                        // These three failures skip the retry count and reach the caller's catch,
                        // which turns them into a BadRequest result.
                        throw ex;
                    }
                }

                // With retries used up, the server's own status is kept when the WebException
                // carries an HTTP response, e.g. a 404 reply gives a NotFound CallRet; otherwise
                // BadRequest stands. That response is closed here because nothing else reads it.
                if (retryTimes <= 0)
                {
                    HttpStatusCode code = HttpStatusCode.BadRequest;
                    try
                    {
                        if (ex is WebException && (ex as WebException).Response is HttpWebResponse)
                        {
                            code = ((ex as WebException).Response as HttpWebResponse).StatusCode;
                            (ex as WebException).Response.Close();
                        }
                    }
                    catch { }
                    return new CallRet(code, ex);
                }
                else
                {
                    if (sleepBeforeRetry > 0) System.Threading.Thread.Sleep(sleepBeforeRetry);
                    return GetResponse(httpWebRequest, retryTimes - 1, sleepBeforeRetry);
                }
            }
            if (httpWResp != null)
            {
                HttpStatusCode statusCode = httpWResp.StatusCode;
                // Retryable statuses only trigger a retry while attempts remain; on the last
                // attempt the body is read and returned with that status like any other reply.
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
                            {
                                if (sleepBeforeRetry > 0) System.Threading.Thread.Sleep(sleepBeforeRetry);
                                return GetResponse(httpWebRequest, retryTimes - 1, sleepBeforeRetry);
                            }
                    }
                }
                // The whole body is read as text and returned with its status, leaving Exception
                // null.
                using (StreamReader sr = new StreamReader(httpWResp.GetResponseStream()))
                {
                    String responseJson = sr.ReadToEnd();
                    return new CallRet(statusCode, responseJson);
                }
            }
            else
            {
                // Reached when the response is not an HttpWebResponse; the message goes into
                // Response, not Exception.
                return new CallRet(HttpStatusCode.BadRequest, "No response is got.");
            }
        }
        /// <summary>
        /// Returns the first dotted four-part address found in the page, or an empty string on any
        /// failure.
        /// </summary>
        private static string GetIP()
        {

            string add = "";
            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Credentials = CredentialCache.DefaultCredentials;
                    Byte[] pageData = wc.DownloadData("http://pv.sohu.com/cityjson?ie=utf-8");
                    string js = Encoding.UTF8.GetString(pageData);//utf8编码
                    wc.Dispose();
                    // Match.Value is empty when nothing in the page matches, so that case also
                    // returns an empty string.
                    add = Regex.Match(js, @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}").Value;
                    return add;

                }
                catch (Exception ex)
                {
                    return "";

                }
            }

        }

        /// <summary>
        /// Appends the label with " report ok!" and then the JSON text to a fixed log file, with no
        /// separator or newline between the two or between calls.
        /// </summary>
        internal static void log(string txt,string json)
        {
            File.AppendAllText(@"D://test.log", txt + " report ok!");
            File.AppendAllText(@"D://test.log", json);
        }
    }
}
