using System;
using System.Net;

namespace RainUtils
{
	/// <summary>
	/// WebClient subclass that applies Timeout to every request it creates.
	/// </summary>
	public class RainWebClient : WebClient
	{
		private int _timeout = 8000;

		public int Timeout
		{
			get
			{
				return _timeout;
			}
			set
			{
				_timeout = value;
			}
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest webRequest = base.GetWebRequest(address);
			// -1 equals Timeout.Infinite; zero and other negatives keep the request's default
			// timeout.
			if (Timeout > 0 || Timeout == -1)
			{
				webRequest.Timeout = Timeout;
			}
			return webRequest;
		}
	}
}
