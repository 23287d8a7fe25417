namespace Rain.Data.Conf
{
    /// <summary>
    /// Adds the user config under the key "data" to what RainRet carries.
    /// </summary>
    public class RainUserConfigRet : RainRet
    {
        public RainUserConfig data { get; set; }
    }
}
