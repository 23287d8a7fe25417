/*
 * A log record sent as JSON through Json.NET, whose fields are filled when it is created. OS
 * caption and version, the 64-bit flag and the product version come from field initializers; the
 * constructor adds the MAC address of the first qualifying network adapter and a public IP read
 * from a web page. The nested NetworkInformationClass holds static network helpers: adapter
 * scanning, MAC formatting, host name lookup, a second public IP lookup, and writing host name,
 * MAC and IP to an XML file. Its static fields are overwritten on every property read and act as
 * no cache, and creating a LogItem makes a blocking HTTP request.
 */
using Newtonsoft.Json;
using RainUtils;
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.Linq;

namespace RainData
{
    public class LogItem
    {
        /// <summary>
        /// 网卡地址
        /// </summary>
        public string Mac;
        /// <summary>
        /// IP地址
        /// </summary>
        public string IP;
        /// <summary>
        /// 类型
        /// 0 连接
        /// 1 登录
        /// 2 关于
        /// 3 程序退出
        /// 4 异常退出
        /// 5 下载失败
        /// 6 办公软件检查更新
        /// 7 机器人检查更新
        /// 8 书签地址
        /// 9 书签预览
        /// 10 单独webkit https 登录
        /// </summary>
        public int Type;
        /// <summary>
        /// 操作系统版本信息
        /// </summary>
        public string OSCaption = MachineInfo.GetOSCaption();
        /// <summary>
        ///  系统版本
        /// </summary>
        public string OSVersion = MachineInfo.GetOSVersion();
        /// <summary>
        /// 操作系统是否是64位的
        /// </summary>
        public bool OSx64 = Environment.Is64BitOperatingSystem;
        /// <summary>
        /// 是否建立长连接
        /// 1 成功
        /// 0 失败
        /// </summary>
        public int ConnWS;

        /// <summary>
        /// With DefaultValue null and Ignore handling, a null Office is left out of the JSON
        /// entirely; User and Log behave the same way.
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Office;

        [DefaultValue(null)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string User;

        /// <summary>
        /// UUID, Duration and the other fields without attributes are always written, even when
        /// null or zero.
        /// </summary>
        public string UUID;

        public string ProductVersion = Rain.Conf.Config.PRODUCT_VERSION;

        public string ProtocolVersion = "5.1";

        public long Duration;

        /// <summary>
        /// 具体log信息
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Log = string.Empty;

        /// <summary>
        /// Field initializers run before this body, so OS details and versions are set first. A
        /// null log replaces the empty default and is then dropped from the output.
        /// </summary>
        public LogItem(string log, int type, string uuid, int connWS = 0, string user = null, string office = null, long duration=0)
        {
            var adapter = NetworkInformationClass.ActiveAdapter;
            // With no qualifying adapter the text is empty, ConvertMacAddress runs no loop pass,
            // and Mac ends up empty.
            var mac = adapter != null ? adapter.GetPhysicalAddress().ToString() : string.Empty;
            // For example "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E".
            Mac = NetworkInformationClass.ConvertMacAddress(mac, '-');
            // This blocks on a web request; on failure IP is an empty string rather than an
            // exception.
            IP = GetIP();
            Log = log;
            User = user;
            Office = office;
            Type = type;
            UUID = uuid;
            ConnWS = connWS;
            Duration = duration;
        }

        private static string GetIP()
        {
            using (var client = new WebClient())
            {
                try
                {
                    client.Credentials = CredentialCache.DefaultCredentials;
                    // The page is decoded as UTF-8 and searched only for an IPv4-shaped pattern,
                    // so its surrounding layout does not matter.
                    Byte[] pageData = client.DownloadData("http://pv.sohu.com/cityjson?ie=utf-8");
                    string pageHtml = UTF8Encoding.UTF8.GetString(pageData);
                    client.Dispose();
                    // The first dotted four-part address in the page is taken. With no match,
                    // Value is an empty string.
                    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(pageHtml, @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}");
                    return match.Value;
                }
                catch
                {
                    // Any failure, network or decoding, yields "", so the constructor does not
                    // throw from the IP lookup.
                    return "";
                }
            }
        }

        public class NetworkInformationClass
        {
            /// <summary>
            /// These statics are rewritten on each read of the matching property; they are never
            /// read back as a cached value.
            /// </summary>
            private static System.Net.NetworkInformation.NetworkInterface[] adapters;

            private static string systemName;

            private static System.Net.NetworkInformation.NetworkInterface activeAdapter;

            public static string SystemName
            {
                get
                {
                    // The host name is fetched afresh on every read.
                    systemName = System.Net.Dns.GetHostName();
                    return systemName;
                }
            }

            /// <summary>
            /// Each read rescans all adapters, so null is returned when none qualifies now.
            /// </summary>
            public static System.Net.NetworkInformation.NetworkInterface ActiveAdapter
            {
                get
                {
                    // The scan resets activeAdapter first, so a read never returns a stale
                    // adapter.
                    JudgeActiveAdapter();
                    return activeAdapter;
                }
            }

            public static System.Net.NetworkInformation.NetworkInterface[] Adapters
            {
                get
                {
                    adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                    return adapters;
                }
            }

            /// <summary>
            /// 获取本机公网IP
            /// </summary>
            /// <returns></returns>
            public static string GetPublicIP()
            {
                    using (System.Net.WebResponse response = System.Net.WebRequest.Create(new System.Uri("http://iframe.ip138.com/ic.asp")).GetResponse())
                    {
                        System.IO.Stream s = response.GetResponseStream();
                        System.IO.StreamReader sr = new System.IO.StreamReader(s, System.Text.Encoding.Default);
                        string all = sr.ReadToEnd(); //读取网站的数据

                        int start = all.IndexOf("[") + 1;
                        int end = all.IndexOf("]");
                        string ip = all.Substring(start, end- start).Replace(" ", "");
                        sr.Close();
                        s.Close();
                        return ip;
                    }
            }

            /// <summary>
            /// The existing file is deleted first and written back when the creation step fails;
            /// false is returned then.
            /// </summary>
            public static bool CreateSystemInfoXmlFile(string _FileNamePath)
            {
                // The old content is held in memory so it can be restored when the new file cannot
                // be built.
                if (System.IO.File.Exists(_FileNamePath))
                {
                    byte[] oldFile = System.IO.File.ReadAllBytes(_FileNamePath);
                    System.IO.File.Delete(_FileNamePath);
                    if (CreateSystemInfoXmlFileWithoutConsiderFileExist(_FileNamePath))
                    {
                        return true;
                    }
                    System.IO.File.WriteAllBytes(_FileNamePath, oldFile);
                    return false;
                }
                else
                {
                    return CreateSystemInfoXmlFileWithoutConsiderFileExist(_FileNamePath);
                }
            }

            /// <summary>
            /// Joins the input in two-character pairs with the separator between them and none at
            /// the end: "AABBCCDDEEFF" with '-' gives "AA-BB-CC-DD-EE-FF". The separator is added
            /// only while more than two characters remain after i, that is, while another pair
            /// follows.
            /// </summary>
            public static string ConvertMacAddress(string _macAddress, char _spliter)
            {
                string result = string.Empty;
                for (int i = 0; i < _macAddress.Length; i = i + 2)
                {
                    result = result + _macAddress.Substring(i, 2);
                    if (_macAddress.Length - i > 2)
                        result = result + _spliter.ToString();
                }
                return result;
            }

            /// <summary>
            /// 在指定路径创建包含系统信息的XML文件
            /// </summary>
            /// <param name="_FileNamePath">文件路径，如果文件不存在会创建</param>
            /// <returns></returns>
            private static bool CreateSystemInfoXmlFileWithoutConsiderFileExist(string _FileNamePath)
            {
                // Any exception, including a null ActiveAdapter or a failed public IP request,
                // makes the method return false.
                try
                {
                    XElement networkInformation = new XElement("NetworkInformation");
                    XElement systemName = new XElement("SystemName", SystemName);
                    // PhysicalAddress text is written as bare hex digits, not in the separated
                    // form ConvertMacAddress produces.
                    XElement macAddress = new XElement("ActiveAdapterMac", ActiveAdapter.GetPhysicalAddress());
                    XElement publicIp = new XElement("PublicIp", GetPublicIP());
                    networkInformation.Add(systemName);
                    networkInformation.Add(macAddress);
                    networkInformation.Add(publicIp);
                    // Save overwrites an existing file at the path.
                    networkInformation.Save(_FileNamePath);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            private static void JudgeActiveAdapter()
            {

                adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                // The reset makes ActiveAdapter null when no adapter qualifies in this scan.
                activeAdapter = null;
                foreach (var _adpter in adapters)
                {
                    // 这个if语句来判定当前适配器是不是一个联连接到internet的有用的网络适配器。
                    if (_adpter.OperationalStatus == OperationalStatus.Up && _adpter.Speed > 0)
                    {
                        // 获取这个适配器的Mac地址
                        string _strTempMacAddress = _adpter.GetPhysicalAddress().ToString();
                        // 如果Mac地址为空或者为00000000000000E0的话，认为这不是一个有用的适配器Mac地址。
                        if ((_strTempMacAddress != null) && (_strTempMacAddress != "") && (_strTempMacAddress != "00000000000000E0"))
                        {
                            // The first qualifying adapter in the order GetAllNetworkInterfaces
                            // returns wins; later ones are not considered.
                            activeAdapter = _adpter;
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// 获取网页源码
            /// </summary>
            /// <param name="Url">网页地址</param>
            /// <returns>源码</returns>
            private static string GetUrltoHtml(string Url)
            {
                // Any request or read failure gives an empty string instead of an exception.
                try
                {
                    System.Net.WebResponse result = System.Net.WebRequest.Create(Url).GetResponse();
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(result.GetResponseStream(), System.Text.Encoding.Default))
                    {
                        return sr.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    return "";
                }
            }

            /// <summary> 
            /// (搜索当前字符中的Html,Xml代码并进行清除)
            /// </summary> 
            /// <param name="stringToStrip">被搜索的字符</param> 
            /// <returns>返回被搜索后的字符</returns> 
            private static string StripHTML(string stringToStrip)
            {
                // The replacements run before tag stripping because the paragraph and break tags
                // must become "\n\n" and "\n" first; otherwise StripHtmlXmlTags would delete them
                // with no line breaks left behind. Double quotes become two single quotes.
                stringToStrip = System.Text.RegularExpressions.Regex.Replace(stringToStrip, @"</p(?:\s*)>(?:\s*)<p(?:\s*)>", "\n\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                stringToStrip = System.Text.RegularExpressions.Regex.Replace(stringToStrip, @"<br(?:\s*)/>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                stringToStrip = System.Text.RegularExpressions.Regex.Replace(stringToStrip, "\"", "''", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                stringToStrip = StripHtmlXmlTags(stringToStrip);
                return stringToStrip;
            }

            /// <summary> 
            /// (搜索当前字符中的Html,Xml代码并进行清除)
            /// </summary> 
            /// <param name="content">被搜索的字符</param> 
            /// <returns>返回被搜索后的字符</returns> 
            private static string StripHtmlXmlTags(string content)
            {
                // Removes every "<...>" run that contains no ">", so "<b>hi</b>" becomes "hi".
                return System.Text.RegularExpressions.Regex.Replace(content, "<[^>]+>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
            }
        }
    }
}
