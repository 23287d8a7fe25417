using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Rain.PPTalk
{
    /// <summary>
    /// The slide's own copy of its problem's rich remark, serialized with the slide's local info.
    /// </summary>
    public class RemarkLocal
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data = new Dictionary<string, JToken>();

        public void SetRemarkLocal(RemarkRichBoardBase remark)
        {
            Data = new Dictionary<string, JToken>();
            foreach (var item in remark.Data)
            {
                Data[item.Key] = item.Value.DeepClone();
            }
        }
    }
}
