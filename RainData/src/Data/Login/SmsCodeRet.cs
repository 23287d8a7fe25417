/*
 * SMS code reply: the base reply plus status_code, with Status and status_code both starting at 0.
 */
namespace Rain.Data.Login
{
    public class SmsCodeRet : RainRet
    {
        public int status_code { get; set; }
        public SmsCodeRet() : base() { Status = 0; status_code = 0; }
    }
}
