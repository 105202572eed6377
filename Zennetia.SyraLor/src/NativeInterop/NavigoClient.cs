using System;
using System.IO;
using System.Net;

namespace NativeInterop
{
    /// <summary>
    /// Client of the route service: the request is posted to the service as a form body and the
    /// service's answer is handed back to the request to read. The request's TimeoutMilliseconds is the
    /// time allowed for the answer, in milliseconds.
    /// </summary>
    internal class NavigoClient
    {
        private readonly Uri uri;

        internal NavigoClient(Uri uri)
        {
            this.uri = uri;
        }

        internal void GetDirections(IStreamSerializable request)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Timeout = request.TimeoutMilliseconds;
            webRequest.ReadWriteTimeout = request.TimeoutMilliseconds;

            using (Stream body = webRequest.GetRequestStream())
                request.Save(body);

            using (WebResponse response = webRequest.GetResponse())
            using (Stream answer = response.GetResponseStream())
                request.Load(answer);
        }
    }
}
