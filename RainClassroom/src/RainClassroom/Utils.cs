using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain;
using Rain.Conf;
using Rain.Data;
using RainUtils;

namespace RainClassroom
{
    /// <summary>
    /// The program's calls to the classroom server and the storage service. Server calls go
    /// through RainData's SignUtils; files go to the storage service with an upload token the
    /// classroom server gives the signed-in user.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Lets RainData's uploads (Rain.Utils.UploadImage) get their token from the signed-in
        /// user of this program.
        /// </summary>
        internal static void initQiniu()
        {
            Rain.Utils.GetUploadToken = GetQiniuToken;
        }

        /// <summary>
        /// Asks the classroom server for an upload token for the signed-in user. Null when nobody
        /// is signed in or the server gave none.
        /// </summary>
        internal static string GetQiniuToken()
        {
            RainUser user = Globals.ThisAddIn.ActiveUser;
            if (user == null || !user.IsLogined)
            {
                return null;
            }
            CallRet ret = PostJSON(Config.Get_QINIU_TOKEN, new { user_id = user.UserID, auth = user.Auth, version = "1.3", locale = ResourcesManager.CurrentUsedCultureName });
            if (!ret.OK)
            {
                Globals.ThisAddIn.log("Get upload token failed. " + ret.StatusCode, Config.LogLevel.WARN);
                return null;
            }
            try
            {
                JObject obj = JObject.Parse(ret.Response);
                return (string)(obj["data"] != null && obj["data"].Type == JTokenType.Object ? obj["data"]["token"] : obj["token"]);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Read upload token failed. " + ex.Message, Config.LogLevel.WARN);
                return null;
            }
        }

        internal static byte[] DownloadData(string url)
        {
            using (RainWebClient wc = new RainWebClient())
            {
                if (wc.Proxy != null && !wc.Proxy.IsBypassed(new Uri(url)) && !Config.USEIEPROXY)
                {
                    wc.Proxy = new WebProxy();
                }
                return wc.DownloadData(url);
            }
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 of the given time, which callers pass in UTC.
        /// </summary>
        internal static long GetTimeStemp(DateTime time)
        {
            return (long)(time - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        internal static CallRet PostJSON(string url_sub, object jsonObj, int timeout = 100000, int retryTimes = 0, int sleepBeforeRetry = 0)
        {
            return SignUtils.PostJSON(url_sub, jsonObj, timeout, retryTimes, sleepBeforeRetry);
        }

        /// <summary>
        /// A request of the user about a lesson: {uid, auth, version, lang, lessonid}, 15 s.
        /// </summary>
        internal static CallRet PostLesson(string url_sub, RainUser user, int lessonId)
        {
            return PostJSON(url_sub, new { uid = user.UserID, auth = user.Auth, version = "1.3", lang = ResourcesManager.CurrentUsedCultureName, lessonid = lessonId }, 15000);
        }

        /// <summary>
        /// The list of a reply whose data is {list: [...], show_profile}, or null on a failure;
        /// showProfile is the server's show_profile, else the user's own setting.
        /// </summary>
        internal static List<T> GetRetList<T>(CallRet ret, RainUser user, string what, out bool showProfile)
        {
            showProfile = user.PPT_Config_Data.show_user_profile;
            JObject data = GetRetData(ret) as JObject;
            if (data == null || !(data["list"] is JArray))
            {
                Globals.ThisAddIn.log("Get " + what + " failed. " + ret.StatusCode, Config.LogLevel.WARN);
                return null;
            }
            if (data["show_profile"] != null && data["show_profile"].Type == JTokenType.Boolean)
            {
                showProfile = (bool)data["show_profile"];
            }
            try
            {
                return data["list"].ToObject<List<T>>();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Read " + what + " failed. " + ex.Message, Config.LogLevel.WARN);
                return null;
            }
        }

        internal static CallRet GetJSON(string url_sub, int timeout)
        {
            return SignUtils.GetJSON(url_sub, timeout);
        }

        /// <summary>
        /// The "data" part of a server reply ({status, success, msg, data}) that went through and
        /// that the server marks OK; null otherwise.
        /// </summary>
        internal static JToken GetRetData(CallRet ret)
        {
            if (ret == null || !ret.OK || string.IsNullOrEmpty(ret.Response))
            {
                return null;
            }
            try
            {
                RainRet rainRet = JsonConvert.DeserializeObject<RainRet>(ret.Response);
                if (rainRet == null || !rainRet.OK)
                {
                    return null;
                }
                return JObject.Parse(ret.Response).GetValue("data", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Read server reply failed. " + ex.Message, Config.LogLevel.WARN);
                return null;
            }
        }

        /// <summary>
        /// Downloads an image into a frozen ImageSource that any thread may hand to the UI; null
        /// for an empty URL or a failed download.
        /// </summary>
        internal static System.Windows.Media.ImageSource LoadImage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                byte[] data = DownloadData(url);
                System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
                {
                    image.BeginInit();
                    image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();
                }
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Download image failed. " + url + " " + ex.Message, Config.LogLevel.INFO);
                return null;
            }
        }

        /// <summary>
        /// The add-in's "putqiniu": uploads the file named by filepath to the storage service and
        /// returns the storage's reply as a serialised CallRet, like the add-in's other proxied
        /// requests.
        /// </summary>
        internal static string PutFileWithoutKey(JObject jcmd)
        {
            string filePath = (string)jcmd["filepath"];
            string token = GetQiniuToken();
            if (string.IsNullOrEmpty(token))
            {
                return JsonConvert.SerializeObject(new CallRet(HttpStatusCode.Unauthorized, "No upload token."));
            }
            return JsonConvert.SerializeObject(Rain.Utils.PutFile(token, filePath));
        }
    }
}
