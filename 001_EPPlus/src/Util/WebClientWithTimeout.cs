using System;
using System.Net;

namespace EPPlus.Util
{
    /// <summary>
    /// A WebClient whose requests give up after the given time instead of the default 100 seconds.
    /// </summary>
    public class WebClientWithTimeout : WebClient
    {
        public const int DEFAULT_TIMEOUT = 30000;

        /// <param name="timeout">Timeout in milliseconds</param>
        public WebClientWithTimeout(int timeout)
        {
            Timeout = timeout;
        }

        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = Timeout;
                var httpRequest = request as HttpWebRequest;
                if (httpRequest != null)
                {
                    httpRequest.ReadWriteTimeout = Timeout;
                }
            }
            return request;
        }
    }
}
