/*
 * A WebClient whose requests get its Timeout, 8000 ms by default, and a Referer of the configured
 * server host plus "/".
 */
using Rain.Conf;
using System;
using System.Net;

namespace RainUtils {
	public class RainWebClient : WebClient {
		protected override WebRequest GetWebRequest(Uri address) {
			var tmp = base.GetWebRequest(address);
			// Zero and negatives other than -1 leave the request's own timeout unchanged.
			if ( Timeout > 0 || Timeout==-1 ) {
				tmp.Timeout = Timeout;
			}
            if(tmp is HttpWebRequest) {
                (tmp as HttpWebRequest).Referer = Config.SERVER_HOST + "/";
            }
			return tmp;
		}
		public int Timeout {
			get {
				return _timeout;
			}
			set {
				_timeout = value;
			}
		}

		private int _timeout = 8000;
	}
}
