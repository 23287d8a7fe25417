/*
 * Result types that pair the RainRet base with a JSON object or JSON array payload.
 */
using Newtonsoft.Json.Linq;
using Rain.Data;

namespace Rain
{
    public class RainDataRet : RainRet
    {
        public JObject Data { get; set; }
    }
    public class RainDataArrayRet : RainRet
    {
        public JArray Data { get; set; }
    }
}
