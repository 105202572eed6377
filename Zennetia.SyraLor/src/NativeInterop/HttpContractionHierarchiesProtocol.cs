/*
 * Sends a routing Request over HTTP and turns the reply into a ResponseStream. The timeout
 * overload of SendMessage arms a one-shot timer that cancels a private token. The three-argument
 * SendMessage then picks a protocol version, builds the URI and HttpWebRequest, and hands a body
 * writer to ExecuteWebRequest. ExecuteWebRequest runs the asynchronous request-stream and response
 * phases, polling both tokens while it waits and aborting the request on cancellation. Error
 * replies with an XML or JSON body come back as ResponseStreams, and the reply version is read
 * from the X-API-Version header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Concurrency;
using CancellationToken = Zennetia.SyraLor.Concurrency.CancellationToken;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Repositories;
using Timer = System.Timers.Timer;
namespace NativeInterop
{
internal class HttpContractionHierarchiesProtocol : Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.IContractionHierarchiesProtocol
	{
		private const string ClientNameHeader = "X-Client-Name";
		/// <summary>
		/// Key looked up in ClientProperties; when present, its value's ToString() is sent under
		/// the ClientNameHeader request header.
		/// </summary>
		private const string ClientNameKey = "ClientName";
		private Uri _uri;
		private Client _client;
		private Dictionary<string, object> _clientProperties;

		/// <summary>
		///   Used to reference the target connection.
		/// </summary>
		public Uri Uri
		{
			get { return _uri; }
			set { _uri = value; }
		}

		public Client Client
		{
			get { return _client; }
			set { _client = value; }
		}

		public string Identifier
		{
			// Joins host and port with a colon, so a host h on port 8080 gives "h:8080"; Uri must
			// be set before this is read.
			get { return Uri.Host + ":" + Uri.Port; }
		}

		public Dictionary<string, object> ClientProperties
		{
			get { return _clientProperties; }
			set { _clientProperties = value; }
		}

		public ResponseStream SendMessage(TimeSpan timeout, Request request)
		{
			return SendMessage(timeout, request, null);
		}

		/// <summary>
		/// Converts a TimeSpan timeout into a cancellation token that the polling loops in
		/// ExecuteWebRequest observe alongside the caller's token.
		/// </summary>
		public ResponseStream SendMessage(TimeSpan timeout, Request request, ICancellationSignal cancellationToken = null)
		{
			using (var timeoutToken = new CancellationToken())
			{
				using (var timer = new Timer())
				{
					// One-shot: the timer fires at most once, cancelling the token a single time.
					timer.AutoReset = false;
					// System.Timers.Timer rejects intervals above int.MaxValue milliseconds, so
					// very long timeouts are clamped rather than throwing.
					timer.Interval = Math.Min(timeout.TotalMilliseconds, int.MaxValue);
					// Elapsed runs on a pool thread and only flips the token; the waiting thread
					// notices it on its next poll and aborts the request.
					timer.Elapsed += (sender, e) => timeoutToken.Cancel();
					timer.Start();
					try
					{
						return SendMessage(request, timeoutToken, cancellationToken);
					}
					catch (TimeoutException)
					{
                        // ExecuteWebRequest throws a bare TimeoutException; it is replaced here
                        // with one naming the request path and the configured timeout.
                        throw new TimeoutException(string.Format("Request: {0} timed out after {1}", request.Path, timeout));
					}
					finally
					{
						// Stopping in finally keeps the timer from firing after the call returns
						// and the token is disposed.
						timer.Stop();
					}
				}
			}
		}

		public ResponseStream SendMessage(Request request, ICancellationSignal timeoutToken, ICancellationSignal cancellationToken)
		{
			// A VersionRequest is always sent at Version4_0; every other request asks for the
			// version negotiated for this Client.
			var version = ProtocolSupport.Version4_0;
			if (!(request is VersionRequest))
				version = request.FetchApiVersionForClient(Client);

			Uri uri = request.GetRestUri(Uri, version);

			HttpWebRequest webRequest = CreateWebRequest(request, uri, version);
			if (ClientProperties != null && ClientProperties.ContainsKey(ClientNameKey))
				webRequest.Headers.Add(ClientNameHeader, ClientProperties[ClientNameKey].ToString());

			// The body format follows the version: below 4.0 the request is written as XML,
			// otherwise as JSON, matching the ContentType chosen in CreateWebRequest.
			Action<Stream> writeStreamAction = stream =>
			{
				if (version < ProtocolSupport.Version4_0)
					request.WriteXmlToStream(stream);
				else
					request.WriteJsonToStream(stream);
			};
			return ExecuteWebRequest(version, webRequest, writeStreamAction, timeoutToken, cancellationToken);
		}

		/// <summary>
		/// Runs the request in two waited phases, writing the body unless the method is GET and
		/// then reading the response. Each phase starts a Begin* call whose callback stores its
		/// result or error in an AsyncRequestState and sets an event. The calling thread polls that
		/// event, checking the caller's token before the timeout token, so RouteCanceledException
		/// wins when both are set.
		/// </summary>
		internal ResponseStream ExecuteWebRequest(Version protocolVersion, HttpWebRequest webRequest, Action<Stream> writeBody, ICancellationSignal timeoutToken, ICancellationSignal cancellationToken)
		{
            // If this is a GET request, there's no business writing to the body.
            if (webRequest.Method != "GET")
            {
                // The callback sets this event in its finally block, so every outcome releases the
                // waiting thread.
                using (var requestStreamEvent = new ManualResetEvent(false))
                {
                    // The calling thread's Repository is captured here and restored inside the
                    // callback, which runs on another thread.
                    var requestState = new AsyncRequestState {Request = webRequest, Repository = Repository.CurrentThreadRepository};
                    webRequest.BeginGetRequestStream(asyncResult =>
                    {
                        var state = (AsyncRequestState)asyncResult.AsyncState;
                        Repository.CurrentThreadRepository = state.Repository;
                        var request = state.Request;
                        try
                        {
                            using (var requestStream = request.EndGetRequestStream(asyncResult))
                            {
                                writeBody(requestStream);
                                requestStream.Flush();
                            }
                        }
                        catch (WebException ex)
                        {
                            // RequestCanceled results from the Abort in the polling loop, which
                            // throws its own exception, so it is not recorded as an error.
                            if (ex.Status != WebExceptionStatus.RequestCanceled)
                                requestState.Error = ex;
                        }
                        catch (Exception ex)
                        {
                            requestState.Error = ex;
                        }
                        finally
                        {
                            requestStreamEvent.Set();
                        }
                    }, requestState);
                    // Polls every 100 ms; a false result only means the body write has not
                    // finished yet.
                    while (!requestStreamEvent.WaitOne(TimeSpan.FromMilliseconds(100)))
                    {
                        if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                        {
                            webRequest.Abort();
                            // After Abort, waits without limit for the callback to finish so that
                            // it does not set an event the using block has already disposed.
                            requestStreamEvent.WaitOne();
                            throw new RouteCanceledException();
                        }

                        if (timeoutToken != null && timeoutToken.IsCancellationRequested)
                        {
                            webRequest.Abort();
                            requestStreamEvent.WaitOne();
                            throw new TimeoutException();
                        }
                    }

                    // A failure while writing the body is wrapped in AsyncException before any
                    // response is requested.
                    if (requestState.Error != null)
                        throw new AsyncException(requestState.Error);
                }
            }

		    var responseState = new AsyncRequestState {Request = webRequest, Repository = Repository.CurrentThreadRepository};
		    using (var responseEvent = new ManualResetEvent(false))
		    {
		        // Same callback pattern as the body phase, but the callback stores the
		        // HttpWebResponse in responseState.Response.
		        webRequest.BeginGetResponse(asyncResult =>
		        {
		            var state = (AsyncRequestState)asyncResult.AsyncState;
		            Repository.CurrentThreadRepository = state.Repository;
		            var request = state.Request;
		            try
		            {
		                responseState.Response = (HttpWebResponse)request.EndGetResponse(asyncResult);
		            }
		            catch (WebException ex)
		            {
		                if (ex.Status != WebExceptionStatus.RequestCanceled)
		                    responseState.Error = ex;
		            }
		            catch (Exception ex)
		            {
		                responseState.Error = ex;
		            }
		            finally
		            {
		                responseEvent.Set();
		            }
		        }, responseState);

		        // The response phase polls every 500 ms, with the same cancel-then-timeout order
		        // as the body phase.
		        while (!responseEvent.WaitOne(TimeSpan.FromMilliseconds(500)))
		        {
		            if (cancellationToken != null && cancellationToken.IsCancellationRequested)
		            {
		                webRequest.Abort();
		                responseEvent.WaitOne();
		                throw new RouteCanceledException();
		            }

		            if (timeoutToken != null && timeoutToken.IsCancellationRequested)
		            {
		                webRequest.Abort();
		                responseEvent.WaitOne();
		                throw new TimeoutException();
		            }
		        }
		    }

            // A WebException that carries a server response is first offered to
            // GetErrorResponseStream; only when that returns null, or there is no response, is
            // AsyncException thrown.
            if (responseState.Error != null)
            {
                var webException = responseState.Error as WebException;
                if (webException != null && webException.Response != null)
                {
                    var errorResponse = webException.Response as HttpWebResponse;
                    // The close action ties the error response's lifetime to the returned stream,
                    // so closing the stream closes the response.
                    var errorStream = GetErrorResponseStream(errorResponse,
                        protocolVersion, webRequest.RequestUri, () => errorResponse.Close());

                    if (errorStream != null)
                        return errorStream;
                }

                throw new AsyncException(webException);
            }

            var webResponse = responseState.Response;
            // The Content-Type must exactly match one of the MIME types mapped in ProtocolSupport,
            // because the lookup indexes a dictionary.
            var format = ProtocolSupport.GetProtocolFormat(webResponse.ContentType);
            var version = GetResponseVersion(webResponse);
            var responseData = webResponse.GetResponseStream();

            // Passing webResponse.Close means the caller releases the HTTP response by closing the
            // ResponseStream.
            var responseStream = new ResponseStream(responseData, Client, format, version, webResponse.Close);
            // X-Network-Id is parsed as a Guid; when the header is absent, NetworkId is set to
            // null.
            if (webResponse.Headers.Get("X-Network-Id") != null)
                responseStream.NetworkId = new Guid(webResponse.Headers.Get("X-Network-Id"));
            else
                responseStream.NetworkId = null;

            return responseStream;
        }

        /// <summary>
        /// Carries the request and the caller's Repository into a callback; Response and Error are
        /// written by the callback and read only after its event is set.
        /// </summary>
        private class AsyncRequestState
        {
            public HttpWebRequest Request;
            public HttpWebResponse Response;
            public Exception Error;
            public Repository Repository;
        }

        /// <summary>
        /// Builds a request with GZip decompression and with keep-alive and pipelining turned off.
        /// A ContentType is set only for POST and PUT, as XML below 4.0 and JSON otherwise, and
        /// Accept comes from the request's response format for the version.
        /// </summary>
        private HttpWebRequest CreateWebRequest(Request request, Uri uri, Version version)
		{
			var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.AutomaticDecompression = DecompressionMethods.GZip;
			webRequest.Method = request.Method;
		    webRequest.KeepAlive = false;

			if (webRequest.Method == "POST" || webRequest.Method == "PUT")
			{
				if (version < ProtocolSupport.Version4_0)
				{
					webRequest.ContentType = "application/xml";
				}
				else
				{
					webRequest.ContentType = "application/json";
				}
			}
			webRequest.Accept = ProtocolSupport.GetMimeType(request.GetResponseFormat(version));
			webRequest.Pipelined = false;

			return webRequest;
		}

		/// <summary>
		/// Returns null for a missing or 200 OK response, which tells ExecuteWebRequest to throw
		/// instead. An XML or JSON error body becomes a ResponseStream, and any other content type
		/// raises InternalRoutingException with the status and URI.
		/// </summary>
		private ResponseStream GetErrorResponseStream(HttpWebResponse response, Version version, Uri requestUri, params Action[] closeActions)
		{
			//Only talking to routing servers that support proper HTTP response codes now
            if (response == null || response.StatusCode == HttpStatusCode.OK)
				return null;

			// Exact string comparison, so a Content-Type carrying extra parameters does not take
			// this branch.
			if (response.ContentType.Equals("application/xml") || response.ContentType.Equals("application/json"))
			{
				var strmRspData = response.GetResponseStream();
				return new ResponseStream(strmRspData, Client, ProtocolSupport.GetProtocolFormat(response.ContentType), version,
				                          closeActions);
			}
			throw new InternalRoutingException(string.Format("Received {0} {1} from {2}", response.StatusCode, response.StatusDescription, requestUri));
		}

		/// <summary>
		/// A missing or empty X-API-Version header yields Version2. Otherwise the header is parsed,
		/// and "3.1.0" gives 3.1.0, while "5.0" parses but has major 5 and raises the mismatch
		/// exception.
		/// </summary>
		private Version GetResponseVersion(HttpWebResponse response)
		{
			Version protocolVersion;
			if (response.GetResponseHeader("X-API-Version") != null)
			{
				var fullVersionString = response.GetResponseHeader("X-API-Version");
				if (fullVersionString == string.Empty)
				{
					return ProtocolSupport.Version2;
				}
				try
				{
					var receivedVersion = new Version(fullVersionString);
					if (!ProtocolSupport.VersionIsSupported(receivedVersion))
						throw new ContractionHierarchiesProtocolVersionMismatchException(fullVersionString);

					protocolVersion = receivedVersion;
				}
				catch (FormatException)
				{
					// Text that Version cannot parse as numbers is reported as a version mismatch
					// rather than a format error.
					throw new ContractionHierarchiesProtocolVersionMismatchException(fullVersionString);
				}
			}
			else
			{
				return ProtocolSupport.Version2;
			}
			return protocolVersion;
		}
	}
}
