/*
 * Wraps the outcome of one HTTP call: a status code plus either the response body or the exception
 * that ended it, with OK treating any 2xx status as success.
 */
using System.Net;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using Newtonsoft.Json;

namespace Rain.Data
{
    public class CallRet
    {
        public HttpStatusCode StatusCode { set; get; }

        public System.Exception Exception { set; get; }

        public string Response { set; get; }

        /// <summary>
        /// Integer division keeps the hundreds digit, so 204 / 100 = 2 gives true while 302 / 100 =
        /// 3 gives false.
        /// </summary>
        public bool OK { get { return (int)StatusCode / 100 == 2; } }

        public CallRet(HttpStatusCode statusCode, string response)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public CallRet(HttpStatusCode statusCode, System.Exception e)
        {
            StatusCode = statusCode;
            Exception = e;
        }

        public CallRet(CallRet ret)
        {
            this.StatusCode = ret.StatusCode;
            this.Exception = ret.Exception;
            this.Response = ret.Response;
        }

        public CallRet() { }
    }
}
