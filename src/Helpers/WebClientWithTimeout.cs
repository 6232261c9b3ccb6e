/*
 * WebClient subclass that applies a fixed timeout, in milliseconds as WebRequest.Timeout expects,
 * to each request it creates.
 */
using System;
using System.Net;

namespace Draberia.Helpers
{
    public class WebClientWithTimeout : WebClient
    {
        public WebClientWithTimeout(int timmeout)
        {
            Timeout = timmeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);
            wr.Timeout = Timeout;
            return wr;
        }

        public int Timeout { get; }
    }
}
