/*
 * WebClient subclass that sets its fixed timeout, in milliseconds, on each request it creates.
 */
using System.Net;

namespace System.AutoUpdate.Tools
{
    internal class CustomWebClient : WebClient
    {
        private readonly int _timeout;

        public CustomWebClient(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            request.Timeout = _timeout;
            return request;
        }
    }
}
