/*
 * Response type whose data property carries a RainUserConfig, extending RainRet.
 */
using Newtonsoft.Json;

namespace Rain.Data.Conf
{
    public class UserConfigRet : RainRet
    {
        public RainUserConfig data { get; set; }
    }
}
