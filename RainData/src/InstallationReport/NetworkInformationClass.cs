/*
 * Reads local network details: the host name, the adapter list, a chosen active adapter and a
 * public IP scraped from a web page, and can save the host name, active MAC and public IP to an
 * XML file. The static fields hold only the last lookup, since each property read queries the
 * system again and overwrites them. The private helpers at the end fetch a page as text and turn
 * HTML markup into plain text.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Rain.InstallationReport
{
    public class NetworkInformationClass
    {
         static private NetworkInterface[] adapters;//网络接口描述对象
         static private string systemName;//本地名称
         static private NetworkInterface activeAdapter;//有效网络接口信息
         
         #region 属性
         /// <summary>
         /// 系统名称
         /// </summary>
         static public string SystemName
         {
             // Each read asks DNS for the host name again instead of reusing the cached field.
             get { systemName = Dns.GetHostName();
                 return systemName; }  
         }

         /// <summary>
         /// 可用适配器信息属性
         /// </summary>
         static public NetworkInterface ActiveAdapter
         {
             get
             {
                 // The adapter is chosen again on every read, so it can change between calls and
                 // is null when no adapter qualifies.
                 JudgeActiveAdapter();
                 return activeAdapter;
             }
         }

         /// <summary>
         /// 适配器属性
         /// </summary>
         static public NetworkInterface[] Adapters
         {
            get
            {
                // Refreshed from the system on every read.
                adapters = NetworkInterface.GetAllNetworkInterfaces();
                return adapters;
            }
        }
         /// <summary>
         /// 获取外网IP
         /// </summary>
         /// <returns></returns>

         public static string GetPublicIP()
         {
             // Takes the text between the first '[' and the first ']' in the reply and removes
             // spaces, e.g. "x[ a b ]y" gives "ab". Network errors, or a reply lacking both
             // brackets in that order, throw to the caller.
             using (WebResponse response = System.Net.WebRequest.Create(new Uri("http://iframe.ip138.com/ic.asp")).GetResponse())
             {
                 System.IO.Stream stream = response.GetResponseStream();
                 // Decoded with the system's default code page, not UTF-8.
                 StreamReader sr = new StreamReader(stream, Encoding.Default);
                 string result = sr.ReadToEnd();
                 int left = result.IndexOf("[") + 1;
                 int right = result.IndexOf("]");
                 string IP = result.Substring(left, right - left).Replace(" ", "");
                 sr.Close();
                 stream.Close();

                 return IP;
             }
         }
         #endregion

         #region 方法

         /// <summary>
         /// 创建状态信息存储XML文件  如果已经存在就覆盖
         /// </summary>
         /// <param name="_FileNamePath">完整路径及指定名称， 例如"D:/SystemInfo.xml"</param>
         /// <returns>false when the new document could not be built or saved</returns>
         static public bool CreateSystemInfoXmlFile(string _FileNamePath)
         {
             
             // An existing file is deleted first so the new document replaces it entirely; when
             // the new one cannot be built or saved, the earlier file is written back.
             if (File.Exists(_FileNamePath))
             {
                 // The whole old file is kept in memory so it can be restored.
                 byte[] oldFile = File.ReadAllBytes(_FileNamePath);
                 File.Delete(_FileNamePath);
                 if (CreateSystemInfoXmlFileWithoutConsiderFileExist(_FileNamePath))
                 {
                     return true;
                 }
                 File.WriteAllBytes(_FileNamePath, oldFile);
                 return false;
             }
             else
             {
                 return CreateSystemInfoXmlFileWithoutConsiderFileExist(_FileNamePath);
             }
         }

         /// <summary>
         /// mac地址转换
         /// </summary>
         /// <param name="_macAddress">mac </param>
         /// <param name="_spliter">分隔符</param>
         /// <returns></returns>
         static public string ConvertMacAddress(string _macAddress, char _spliter)
         {
             // Copies two characters at a time and adds the separator while more than two
             // characters remain, so "AABBCC" with '-' gives "AA-BB-CC". An empty input gives an
             // empty string, and an odd length makes the last Substring run past the end and
             // throw.
             string result = string.Empty;
             for (int index = 0; index < _macAddress.Length; index = index + 2)
             {
                 result += _macAddress.Substring(index, 2);
                 if ((_macAddress.Length - index) > 2)
                 {
                     result += _spliter;
                 }
             }
             return result;
         }
         #region 内部方法
         /// <summary>
         /// 创建不考虑文件是否存在的XML状态信息模板
         /// </summary>
         /// <param name="_FileNamePath"></param>
         /// <returns></returns>
         static bool CreateSystemInfoXmlFileWithoutConsiderFileExist(string _FileNamePath)
         {
             try
             {
                 XElement oRoot = new XElement("NetworkInformation");
                 XElement oSystemName = new XElement("SystemName", SystemName);
                 XElement oActiveAdapterMac = new XElement("ActiveAdapterMac", ActiveAdapter.GetPhysicalAddress());
                 XElement oPublicIp = new XElement("PublicIp", GetPublicIP());

                 oRoot.Add(oSystemName);
                 oRoot.Add(oActiveAdapterMac);
                 oRoot.Add(oPublicIp);
                 oRoot.Save(_FileNamePath);

                 return true;
             }
             catch { return false; }
         }

         #endregion
         #endregion


         #region 私有内部方法
        /// <summary>
        /// 判断哪是有效适配器(不考虑连接数大于二的情况)
        /// </summary>
        private static void JudgeActiveAdapter()
        {
            // Picks the first adapter in the system's listing order that is up, reports a positive
            // speed and has a non-empty MAC other than the one excluded value; if none matches,
            // activeAdapter stays null.
            adapters = NetworkInterface.GetAllNetworkInterfaces();
            activeAdapter = null;
            foreach (NetworkInterface adapter in adapters)
            {
                if ((adapter.OperationalStatus == OperationalStatus.Up) && (adapter.Speed > 0))
                {
                    string strMac = adapter.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(strMac)
                        && strMac != "00000000000000E0")
                    {
                        activeAdapter = adapter;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 根据传入的Url获取整个Html
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        private static string GetUrltoHtml(string Url)
        {
            // Returns the page text read with the default code page, or an empty string on any
            // failure.
            try
            {
                Stream stream = WebRequest.Create(Url).GetResponse().GetResponseStream();
                using (StreamReader sr = new StreamReader(stream, Encoding.Default))
                {
                    string result = sr.ReadToEnd();
                    return result;
                }
            }
            catch (Exception)
            {

            }
            return "";
        }
        /// <summary>
        /// 清除html标记
        /// </summary>
        /// <param name="stringToStrip"></param>
        /// <returns></returns>
        private static string StripHTML(string stringToStrip)
        {
            // Strip out carriage returns
            stringToStrip = Regex.Replace(stringToStrip, @"</p(?:\s*)>(?:\s*)<p(?:\s*)>", "\n\n", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // replace <br> with a carriage return
            stringToStrip = Regex.Replace(stringToStrip, @"<br(?:\s*)/>", "\n", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // The earlier steps turn </p><p> pairs and self-closing <br/> into newlines, and that
            // must happen before tags are removed or the breaks would be lost. This step turns
            // each double quote into two single quotes, e.g. say "hi" becomes say ''hi''.
            stringToStrip = Regex.Replace(stringToStrip, "\"", "''", RegexOptions.IgnoreCase | RegexOptions.Compiled); // Strip the rest
            stringToStrip = StripHtmlXmlTags(stringToStrip);
            return stringToStrip;
        }

        // Strip all HTML tags and return result.
        /// <summary>
        /// 清除标签
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private static string StripHtmlXmlTags(string content)
        {
            // Removes everything from '<' to the next '>', so "a<b>c</b>" becomes "ac"; a lone '<'
            // with no closing '>' stays.
            return Regex.Replace(content, @"<[^>]+>", "", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }
        #endregion
    }
}
