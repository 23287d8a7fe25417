/*
 * Login reply: the base reply plus the user in data and status_code; the constructor starts Status
 * and status_code at 0 and data as an empty user.
 */
namespace Rain.Data.Login
{
    public class LoginRet:RainRet
    {
        public RainUserBase data { get; set; }
        public int status_code { get; set; }

        public LoginRet() : base() { Status = 0; status_code = 0; data = new RainUserBase(); }
    }
}
