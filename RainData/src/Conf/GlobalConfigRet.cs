/*
 * Generic response shape that adds a keyed payload with its creation and modification times to
 * RainRet.
 */
using System;

namespace Rain.Conf
{
    public class GlobalConfigRet<T> : Data.RainRet
    {
        public string key { get; set; }
        public T data { get; set; }
        public DateTime create_time { get; set; }
        public DateTime modify_time { get; set; }
    }
}
