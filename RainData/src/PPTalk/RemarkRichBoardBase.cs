using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Rain.PPTalk
{
    /// <summary>
    /// A problem's rich remark board as the server sends it ("remarkRich"); its fields are kept as
    /// they came so that they go back unchanged.
    /// </summary>
    public class RemarkRichBoardBase
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data = new Dictionary<string, JToken>();
    }
}
