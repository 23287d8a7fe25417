/*
 * Two result shapes returned by the backend, each with an OK flag that is left out of JSON output.
 */
using Newtonsoft.Json;

namespace Rain.Data
{
    /// <summary>
    /// 前后端交流的基本数据结构
    /// 
    /// </summary>
    public class RainRet
    {
        /// <summary>
        /// 返回值 200表示正常
        /// </summary>
        public int Status { set; get; }

        public string Msg { set; get; } = "";

        public bool Success { set; get; }

        /// <summary>
        /// Either signal alone counts: Status 200 with Success false is still OK.
        /// </summary>
        [JsonIgnore]
        public bool OK { get { return (Status == 200 || Success); } }
    }

    public class RainRet_V3
    {
        /// <summary>
        /// 返回值 0表示正常
        /// </summary>
        public int code { set; get; }

        public string msg { set; get; }

        public bool success { set; get; }

        [JsonIgnore]
        public bool OK { get { return (code == 0 || success); } }

        /// <summary>
        /// Starting code at -1 keeps OK false until a payload sets code to 0 or success to true.
        /// </summary>
        public RainRet_V3()
        {
            code = -1;
            msg = "";
            success = false;
        }
    }
}
