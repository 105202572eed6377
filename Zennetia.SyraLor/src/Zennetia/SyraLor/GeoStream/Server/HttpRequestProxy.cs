using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Proxies a HttpWebRequest from one server to another.
    /// Supports sending POST data.
    /// </summary>
    public class HttpRequestProxy
    {
        private const int BufferSize = 1000;

        /// <summary>HTTP Header indicating that a request has already been redirected</summary>
        private const string RedirectionHeader = "GeoStream-Redirection";


        /// <summary>
        /// The deferred signalled once the redirected response has been written
        /// </summary>
        private Deferred deferred;

        /// <summary>Response to write the redirected response to</summary>
        private HttpResponse response;

        /// <summary>Request proxied to the other server</summary>
        private HttpWebRequest proxiedRequest;

        /// <summary>Logger to log any serious warnings to</summary>
        private ILogger logger;

        /// <summary>Failure of the proxied request, rethrown by EndRedirect</summary>
        private WebException failure;

        /// <summary>
        /// One buffer per proxy is shared by request and response copying, so an instance handles
        /// one redirect at a time.
        /// </summary>
        private byte[] buffer = new byte[BufferSize];

        public HttpRequestProxy()
        {
            
        }
        public IAsyncResult BeginRedirect(string url, Stream requestStream, HttpRequest request, HttpResponse response
            , ILogger logger, AsyncCallback callback)
        {
            deferred = new Deferred();
            failure = null;
            this.response = response;
            this.logger = logger;
            proxiedRequest = CreateProxiedRequest(url, requestStream, request);
            // The request body has already been written synchronously inside CreateProxiedRequest
            // before the response is awaited.
            proxiedRequest.BeginGetResponse(new AsyncCallback(OnResponseReceived), null);
            // The caller's callback fires only once the deferred is set, i.e. after the body has
            // been written out.
            return deferred.BeginWait(callback, response);
        }
        public void EndRedirect(IAsyncResult result)
        {
            deferred.EndWait(result);
            if (failure != null)
                throw failure;
        }

        private void OnResponseReceived(System.IAsyncResult result)
        {
            try
            {
                using (var webResponse =
                    (HttpWebResponse)proxiedRequest.EndGetResponse(result))
                {
                    // Status is set before headers and body are copied; once the body has been
                    // written out and the output closed, the status can no longer be changed.
                    response.StatusCode = (int)webResponse.StatusCode;
                    CopyResponseHeaders(response, webResponse);
                    CopyResponseBody(webResponse, response.OutputStream);
                }
                deferred.Set();
            }
            catch (WebException ex)
            {
                // Shadows the response field; this is the remote error response, which is null for
                // failures such as a refused connection.
                var response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    var remoteServerHost = response.ResponseUri.Host;
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            logger.Error(
                               "{0} could not authorize the request. Ensure that the AuthFile and ServerKey match on both servers."
                               , remoteServerHost);
                            break;
                        case HttpStatusCode.NotFound:
                            logger.Error(
                               "{0} could not be found. Ensure the RedirectConfig file is configured correctly"
                               , remoteServerHost);
                            break;
                        case HttpStatusCode.RequestTimeout:
                            logger.Error(
                               "Request to server {0} was timed out"
                               , remoteServerHost);
                            break;
                    }
                    response.Close();
                }
                // The deferred is set on this path as well, so the caller does not wait on it
                // forever; EndRedirect rethrows the failure.
                failure = ex;
                deferred.Set();
            }
        }

        private HttpWebRequest CreateProxiedRequest(string url, Stream requestStream, HttpRequest request)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            CopyRequestHeaders(request, webRequest);
            CopyRequestBody(webRequest, requestStream);
            return webRequest;
        }

        private void CopyRequestHeaders(System.Web.HttpRequest request, System.Net.HttpWebRequest webRequest)
        {
            // An incoming request already marked as redirected is only logged, and is still
            // forwarded.
            if (request.Headers[RedirectionHeader] != null)
                logger.Error(
                    "The HttpRequest header {0} indicated that this request has already been redirected."
                    , RedirectionHeader);

            // Copy required properties of the original web request
            webRequest.Method = request.HttpMethod;
            webRequest.ContentType = request.ContentType;
            // Must be set before GetRequestStream, which CreateProxiedRequest calls straight after
            // this.
            webRequest.ContentLength = request.ContentLength;
            webRequest.UserAgent = request.UserAgent;
            webRequest.Accept = request.Headers["Accept"];
            webRequest.Headers["Accept-Charset"] = request.Headers["Accept-Charset"];
            webRequest.Headers["Accept-Encoding"] = request.Headers["Accept-Encoding"];
            webRequest.Headers["Accept-Language"] = request.Headers["Accept-Language"];

            // Add header indicating that this request has already been redirected (to ensure we don't get stuck in a loop)
            webRequest.Headers[RedirectionHeader] = "true";
        }

        private void CopyRequestBody(System.Net.HttpWebRequest webRequest, System.IO.Stream requestStream)
        {
            if (webRequest.Method == "GET" || webRequest.Method == "HEAD")
                return;
            var stream = webRequest.GetRequestStream();
            // Rewinds the stream in case it was read before, so the whole body is sent from the
            // start.
            requestStream.Position = 0;
            while (requestStream.Position < requestStream.Length)
            {
                var bytesRead = requestStream.Read(buffer, 0, buffer.Length);
                stream.Write(buffer, 0, bytesRead);
            }
        }

        private void CopyResponseHeaders(System.Web.HttpResponse target, System.Net.HttpWebResponse webResponse)
        {
            target.ContentType = webResponse.ContentType;
            // ContentLength is -1 when the remote gives none; the header is then not added.
            AddHeaderIfPresent(target, "Content-Length",
                webResponse.ContentLength >= 0 ? webResponse.ContentLength.ToString() : null);
            AddHeaderIfPresent(target, "Content-Encoding", webResponse.Headers["Content-Encoding"]);
            AddHeaderIfPresent(target, "Vary", webResponse.Headers["Vary"]);
        }

        private void AddHeaderIfPresent(System.Web.HttpResponse target, string name, string value)
        {
            if (value != null)
                target.AddHeader(name, value);
        }

        private void CopyResponseBody(System.Net.HttpWebResponse webResponse, System.IO.Stream output)
        {
            var stream = webResponse.GetResponseStream();
            var totalRead = 0;
            // Copies until the remote stream reports its end.
            int bytesRead;
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                totalRead += bytesRead;
                output.Write(buffer, 0, bytesRead);
            }
            // Closing the output stream ends the response body sent to the client.
            output.Close();
        }
    }
}
