/*
 * Sends JSON-encoded RPC calls and plain GET requests to a list of service base URLs, failing over
 * from one URL to the next and attaching an authentication token to the query string, a cookie or
 * both. SendJsonRequest walks the server list starting at the current index and hands each try to
 * SendJsonRequestToServer, which builds a POST through CreateJsonRequest and CreateWebRequest,
 * waits on an asynchronous response with a timeout, and lets HandleWebException decide whether to
 * retry once. Which constructor runs fixes the authentication state: none, user credentials, or a
 * supplied token. Credentials are exchanged for a token lazily in Authenticate under authLock, and
 * a 401 goes through HandleUnauthorized to log in again or to notify the caller. syncRoot guards
 * the activeRequest and aborted values that callers pass by reference, so the in-flight request is
 * published, cleared and checked for abort under one lock.
 */
namespace NativeInterop
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Authentication;
    using Zennetia.SyraLor.GeoStream;
    using Zennetia.SyraLor.GeoStream.Authentication;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Repositories;

    #region GeoStreamClient

    /// <summary>
    /// Sends JSON requests to the GeoStream web services.
    /// </summary>
    internal class GeoStreamClient
    {
        /// <summary>
        /// Attempts per server in SendJsonRequestToServer and OpenResponse: the first try, plus one
        /// retry when HandleWebException returns instead of throwing (after a 417, or after a 401
        /// was handled).
        /// </summary>
        private const int MaxAttempts = 2;

        /// <summary>
        /// Base URLs tried in order; serverIndex persists between calls, so after a failover the
        /// next request starts at the server that last answered. With an empty array
        /// SendJsonRequest sends nothing, while CurrentServerUrl and OpenResponse index out of
        /// range.
        /// </summary>
        private string[] serverUrls;

        /// <summary>Current web service offset</summary>
        private int serverIndex = 0;

        /// <summary>Authentication type</summary>
        private AuthState authState;

        /// <summary>
        /// Authentication required callback
        /// </summary>
        private Action authenticationRequired;

        /// <summary>Authentication token expiration in minutes</summary>
        private int tokenExpiration;

        /// <summary>The GeoStream Object</summary>
        private GeoStreamRepository repository;

        /// <summary>
        /// Applied to a request only when non-null; null leaves each request with its default
        /// proxy.
        /// </summary>
        private WebProxy proxy = null;

        /// <summary>Enable keep alive</summary>
        private bool keepAlive;

        /// <summary>Has an authentication token already been obtained?</summary>
        private bool isAuthenticated;

        /// <summary>
        /// Held while activeRequest is set or cleared and while aborted is read in
        /// SendJsonRequestToServer, so those values are only changed under this lock.
        /// </summary>
        internal object syncRoot = new Object();

        /// <summary>
        /// Set only by the constructors and never changed afterwards; it decides what
        /// HandleUnauthorized and Authenticate do.
        /// </summary>
        private enum AuthState
        {
            None,        // Unauthenticated
            Credentials, // User name and password
            Token        // Authentication token
        }

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoStreamClient"/> class and initializes it for use.
        /// </summary>
        /// <param name="repository">GeoStream repository.</param>
        /// <param name="serverUrls">Web Service URIs.</param>
        /// <param name="keepAlive">KeepAlive boolean.</param>
        public GeoStreamClient(GeoStreamRepository repository,
            String[] serverUrls, bool keepAlive)
        {
            // Starts unauthenticated; the credential and token constructors upgrade this only when
            // they receive non-empty values.
            authState = AuthState.None;
            this.serverUrls = serverUrls;
            this.repository = repository;
            this.keepAlive = keepAlive;

            foreach (string url in this.serverUrls)
            {
                // Per host, the connection limit is raised to at least 16 (a limit of 2 becomes
                // 16, a limit of 32 stays 32), and 100-continue is turned off. CreateJsonRequest
                // later overwrites Expect100Continue on the same service point from the
                // expect100Continue field, which starts true.
                ServicePoint servicePoint = ServicePointManager.FindServicePoint(new Uri(url));
                servicePoint.ConnectionLimit = Math.Max(16, servicePoint.ConnectionLimit);
                servicePoint.Expect100Continue = false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoStreamClient"/> class and initializes it for use.
        /// </summary>
        /// <param name="repository">GeoStream repository.</param>
        /// <param name="serverUrls">Web Service URIs.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="keepAlive">KeepAlive boolean.</param>
        public GeoStreamClient(GeoStreamRepository repository,
            String[] serverUrls, string userName,
            string password, bool keepAlive)
            : this(repository, serverUrls, keepAlive)
        {
            this.userName = userName;
            this.password = password;

            // Both values must be non-empty. If either is empty the state stays None, and a 401
            // then throws AuthenticationRequiredException instead of logging in.
            if (!String.IsNullOrEmpty(this.userName) && !String.IsNullOrEmpty(this.password)) {
                authState = AuthState.Credentials;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoStreamClient"/> class and initializes it for use.
        /// </summary>
        /// <param name="repository">GeoStream repository.</param>
        /// <param name="serverUrls">Web Service URIs.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="tokenExpiration">The expiration of the authentication token in minutes</param>
        /// <param name="keepAlive">KeepAlive boolean.</param>
        public GeoStreamClient(GeoStreamRepository repository,
            String[] serverUrls, string userName,
            string password, int tokenExpiration, bool keepAlive)
            : this(repository, serverUrls, userName,
            password, keepAlive)
        {
            // Minutes passed to the token request in Authenticate; constructors without this
            // argument leave it 0.
            this.tokenExpiration = tokenExpiration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoStreamClient"/> class and initializes it for use.
        /// </summary>
        /// <param name="repository">GeoStream repository.</param>
        /// <param name="serverUrls">Web Service URIs.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="tokenExpiration">The expiration of the authentication token in minutes</param>
        /// <param name="authenticationMode">Authentication mode to use</param>
        /// <param name="keepAlive">KeepAlive boolean.</param>
        public GeoStreamClient(GeoStreamRepository repository,
            String[] serverUrls, string userName,
            string password, int tokenExpiration,
            GeoStreamRepository.AuthenticationMode authenticationMode, bool keepAlive)
            : this(repository, serverUrls, userName,
            password, tokenExpiration, keepAlive)
        {
            // Replaces the default Cookie mode; the flags are read in CreateWebRequest to decide
            // where the token goes.
            this.authenticationMode = authenticationMode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoStreamClient"/> class and initializes it for use.
        /// </summary>
        /// <param name="repository">GeoStream repository.</param>
        /// <param name="serverUrls">Web Service URIs.</param>
        /// <param name="authToken">authentication token.</param>
        /// <param name="authenticationRequired">callback when authentication required.</param>
        /// <param name="keepAlive">KeepAlive boolean.</param>
        internal GeoStreamClient(GeoStreamRepository repository,
            String[] serverUrls, string authToken, Action authenticationRequired, bool keepAlive)
            : this(repository, serverUrls, keepAlive)
        {
            this.authToken = authToken;
            this.authenticationRequired = authenticationRequired;

            // A null or empty token keeps the state at None, which also makes the AuthToken setter
            // throw.
            if (!String.IsNullOrEmpty(authToken)) {
                authState = AuthState.Token;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoStreamClient"/> class and initializes it for use.
        /// </summary>
        /// <param name="repository">GeoStream repository.</param>
        /// <param name="serverUrls">Web Service URIs.</param>
        /// <param name="authToken">authentication token.</param>
        /// <param name="authenticationMode">Authentication mode to use</param>
        /// <param name="authenticationRequired">callback when authentication required.</param>
        /// <param name="keepAlive">KeepAlive boolean.</param>
        internal GeoStreamClient(GeoStreamRepository repository,
            String[] serverUrls, string authToken, GeoStreamRepository.AuthenticationMode authenticationMode, Action authenticationRequired, bool keepAlive)
            : this(repository, serverUrls, 
            authToken, authenticationRequired, keepAlive)
        {
            this.authenticationMode = authenticationMode;
        }
        #endregion Construction

        #region Properties

        /// <summary>Proxy object for HttpWebRequests</summary>
        public WebProxy Proxy
        {
            get
            {
                return proxy;
            }
            set
            {
                proxy = value;
            }
        }
        /// <summary>Authentication mode that is available</summary>
        public GeoStreamRepository.AuthenticationMode AuthenticationMode
        {
            get
            {
                return authenticationMode;
            }
        }

        /// <summary>The timeout period for http requests, in milliseconds</summary>
        public int RequestTimeout
        {
            get
            {
                return requestTimeout;
            }
            set
            {
                requestTimeout = value;
            }
        }
        /// <summary>
        /// 100000 ms, i.e. 100 s. It is used for every non-tile request as both Timeout and
        /// ReadWriteTimeout, and it is also how long SendJsonRequestToServer waits for the
        /// asynchronous response.
        /// </summary>
        private int requestTimeout = 100000;

        /// <summary>The timeout period for tile requests, in milliseconds</summary>
        public int ReadWriteTimeout
        {
            get
            {
                return readWriteTimeout;
            }
            set
            {
                readWriteTimeout = value;
            }
        }
        /// <summary>
        /// 30000 ms for tile requests, applied by CreateWebRequest to both timeouts when
        /// isTileRequest is true.
        /// </summary>
        private int readWriteTimeout = 30000;

        /// <summary>Send the Expect: 100-continue header</summary>
        public bool Expect100Continue
        {
            get
            {
                return expect100Continue;
            }
            set
            {
                expect100Continue = value;
            }
        }
        /// <summary>
        /// Starts true. HandleWebException sets it to false for good after a 417 response, and
        /// CreateJsonRequest copies it onto the service point before each JSON request.
        /// </summary>
        private bool expect100Continue = true;

        /// <summary>KeepAlive Property</summary>
        public bool KeepAlive
        {
            get
            {
				return keepAlive;
            }
            set
            {
				keepAlive = value;
			}
		}

        /// <summary>Gets or Sets the Authentication Token</summary>
        public string AuthToken
        {
            get
            {
                return authToken;
            }
            set
            {
                // Only token-mode clients may replace the token; in credential mode Authenticate
                // writes the field directly, bypassing this check.
                if (authState != AuthState.Token) {
                    throw new ImmutableTokenException();
                }

                authToken = value;
            }
        }

        public string[] ServerUrls
        {
            get
            {
                return serverUrls;
            }
            set
            {
                serverUrls = value;
                // Restarting at 0 keeps serverIndex valid when the new array is shorter than the
                // old one.
                serverIndex = 0;
            }
        }

        public string CurrentServerUrl
        {
            get
            {
                return serverUrls[serverIndex];
            }
        }

        #endregion Properties

        #region Functions

        private string authToken = String.Empty;
        private string userName = String.Empty;
        private string password = String.Empty;
        private GeoStreamRepository.AuthenticationMode authenticationMode = GeoStreamRepository.AuthenticationMode.Cookie;

        public void AdvanceServerUrl() {
			// Wraps around: with three URLs the index goes 0, 1, 2, 0.
			serverIndex = (serverIndex + 1) % serverUrls.Length;
		}

        /// <summary>Test the connection to the service</summary>
        public void TestConnection()
        {
            var call = new JSONCall("Settings.ashx", this);
            call.Invoke(repository, "Test", GeoStreamMode.NotSpecified, new object[0]);
        }

        private void VerifyAuthentication()
        {
            var call = new JSONCall("Settings.ashx", this);
		    // VerifyAuthentication runs inside Authenticate while authLock is held, and
		    // Reauthenticate itself calls Authenticate, so this call is marked as unable to
		    // reauthenticate.
		    call.CanReauthenticate = false;
            call.Invoke(repository, "GetCopyrightString", GeoStreamMode.NotSpecified, new object[0]);
        }

        public string GetVersion()
        {
            try
            {
                JSONCall call = new JSONCall("Settings.ashx", this);
                object version = call.Invoke(repository, "Version", GeoStreamMode.NotSpecified, new object[0]);

                // A non-string result and a GeoStreamRPCException both fall back to the fixed text
                // below; any other exception propagates to the caller.
                if (version is string)
                {
                    return (string)version;
                }
            }
            catch (GeoStreamRPCException)
            {
            }

            return "Unknown Version";
        }

        private System.IO.Stream GetResponseStream(HttpWebResponse response)
        {
            System.IO.Stream stream = response.GetResponseStream();
            // The encoding is matched by case-insensitive substring with gzip checked first, so a
            // header naming both uses gzip. Any other encoding is returned undecoded.
            if (!String.IsNullOrEmpty(response.ContentEncoding))
            {
                if (response.ContentEncoding.ToLower().Contains("gzip"))
                {
                    stream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress);
                }
                else if (response.ContentEncoding.ToLower().Contains("deflate"))
                {
                    stream = new System.IO.Compression.DeflateStream(stream,
                                System.IO.Compression.CompressionMode.Decompress);
                }
            }

            return stream;
        }

        internal object SendJsonRequest(string path, 
            JSONRequest request, GeoStreamMode mode, 
            ref HttpWebRequest activeRequest, ref bool aborted, 
            bool allowReauthentication)
        {
            object result = null;
            // Each server is tried at most once per call, starting at the current one. With three
            // URLs and serverIndex 1, the order is 1, then 2, then 0, since the index advances
            // before every try after the first.
            for (int index = 0; index < serverUrls.Length; index++)
            {
                if (aborted)
                {
                    break;
                }
                if (index > 0)
                {
					AdvanceServerUrl();
                }
                string baseUrl = CurrentServerUrl;
                // Without a trailing slash, "base" + "Settings.ashx" would run together into one
                // path segment.
                if (!baseUrl.EndsWith("/"))
                {
                    baseUrl = baseUrl + "/";
                }
                try
                {
                    result = SendJsonRequestToServer(path,
                        baseUrl, request, mode, ref activeRequest,
                        ref aborted, allowReauthentication);
                }
                catch (GeoStreamRequestAbortedException)
                {
                    throw;
                }
                catch (GeoStreamRPCException)
                {
                    throw;
                }
                catch (AuthenticationException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Other exceptions move on to the next server. On the last server they are
                    // wrapped, with the whole inner-exception chain joined by newlines: outer "A"
                    // with inner "B" gives "...GeoStream:A", newline, "B", newline.
                    if (index >= serverUrls.Length - 1)
                    {
                        List<string> errorMessages = new List<string>();
                        errorMessages.Add(e.Message);
                        while (e.InnerException != null)
                        {
                            errorMessages.Add(e.InnerException.Message);
                            e = e.InnerException;
                        }
                        throw new GeoStreamRPCException(string.Format("An internal error occurred in GeoStream:{1}{0}",
                            Environment.NewLine, string.Join(Environment.NewLine, errorMessages.ToArray())));
                    }
                    continue;
                }
                // A null result counts as no answer, so the same request is sent to the next
                // server; a call that legitimately returns null is therefore sent to every server.
                if (result != null)
                {
                    break;
                }
            }
            // When nothing came back and the abort flag is set, the abort is reported; otherwise
            // null is returned after all servers answered null.
            if (result == null & aborted)
            {
                throw new GeoStreamRequestAbortedException();
            }

            return result;
        }

        private void EndGetResponse(IAsyncResult asyncResult)
        {
            (asyncResult.AsyncState as HttpWebRequest).EndGetResponse(asyncResult);
        }

        private object SendJsonRequestToServer(string path, 
            string baseUrl, JSONRequest jsonRequest, 
            GeoStreamMode mode, ref HttpWebRequest activeRequest,
            ref bool aborted, bool allowReauthentication)
        {
            object result = null;

            // One formatter, with the requested mode, serializes the request and deserializes the
            // response for both attempts.
            using (InternalJSONFormatter formatter = new InternalJSONFormatter()) {

                formatter.GeoStreamMode = mode;

                // Allow one retry
                for (int attempt = 0; attempt < MaxAttempts; attempt++) {
                    HttpWebResponse response = null;
                    // A new HttpWebRequest is built on every attempt, since one cannot be sent
                    // twice. The rebuild also picks up a refreshed token and the current
                    // expect100Continue value.
                    HttpWebRequest request = CreateJsonRequest(path, 
                    jsonRequest, formatter, baseUrl);

                    // The request is published and aborted is checked under one lock, so an abort
                    // flag set before publication is caught here before anything is sent.
                    lock (syncRoot) {
                        activeRequest = request;
                        if (aborted) {
                            throw new GeoStreamRequestAbortedException();
                        }
                    }

                    // The callback always sets this event in its finally, so every WaitOne below
                    // returns once the request completes, fails or is aborted.
                    ManualResetEvent responseReady = new ManualResetEvent(false);
                    try {
                        WebException error = null;
                        AsyncCallback callback = (asyncResult) => {
                            try {
                                response = (asyncResult.AsyncState as HttpWebRequest).EndGetResponse(asyncResult) as HttpWebResponse;
                            }
                            catch (WebException webError) {
                                error = webError;
                            }
                            finally {
                                responseReady.Set();
                            }
                        };

                        IAsyncResult pendingResult = request.BeginGetResponse(callback, request);
                        lock (syncRoot) {
                            // activeRequest was cleared by another holder of syncRoot after it was
                            // published. Waiting for the callback first keeps the finally block
                            // from closing the event while the callback may still call Set on it.
                            if (activeRequest == null) {
                                responseReady.WaitOne();
                                throw new GeoStreamRequestAbortedException();
                            }
                        }

                        // On timeout the request is aborted and the callback is awaited before a
                        // Timeout WebException is thrown. HandleWebException rethrows that
                        // exception, and SendJsonRequest then fails over to the next server.
                        if (!responseReady.WaitOne(request.Timeout)) {
                            request.Abort();
                            responseReady.WaitOne();
                            throw new WebException("The operation has timed out", WebExceptionStatus.Timeout);
                        }

                        // Moves the callback thread's error onto this thread so the catch below
                        // can classify it.
                        if (error != null) {
                            throw error;
                        }
                    }
                    catch (WebException webException) {
						// HandleWebException either throws or returns; a return means retry. If
						// the second attempt also returns here, the loop ends with a null result,
						// and SendJsonRequest moves to the next server.
						HandleWebException(webException, allowReauthentication);
                        continue;
					}
					finally {
					    responseReady.Close();
				    }
				    
				    lock (syncRoot) {
					    // The request has completed, so it is no longer published as the one to
					    // cancel.
					    activeRequest = null;
				    }

				    // The body is decompressed as needed and deserialized. An errorInfo from the
				    // server becomes a GeoStreamRPCException wrapping the remote exception;
				    // otherwise the result ends the retry loop.
				    using (System.IO.Stream stream = GetResponseStream(response)) {
                        JSONResponse jsonResponse = (JSONResponse)formatter.Deserialize(stream);
                        if (jsonResponse.errorInfo != null) {
					        throw new GeoStreamRPCException("An exception was thrown by the RPC method", jsonResponse.errorInfo.GetRPCException());
				        }
				        result = jsonResponse.result;
                        jsonResponse = null;
                        break;
				    }
                }
            }

            return result;
        }

        private HttpWebRequest CreateJsonRequest(string path,
            JSONRequest jsonRequest, InternalJSONFormatter formatter, 
            string baseUrl) {

            // The query already holds "?", so AppendTokenToUrl joins the token with "&", giving
            // ".../Settings.ashx?rspformat=json&a=" followed by the token.
            HttpWebRequest request = CreateWebRequest(
                baseUrl + path + "?rspformat=json", false);
            // This is set on the shared service point, so it affects every request to that host,
            // not just this one.
            request.ServicePoint.Expect100Continue = expect100Continue;
            if (repository.CompressJsonResponses) {
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
            }
            request.Method = "POST";
            request.KeepAlive = keepAlive;
            if (proxy != null) {
                request.Proxy = proxy;
            }

            // The body is serialized to memory first. Only buffer.Length bytes are written,
            // because GetBuffer can return a larger array. The write stream is disposed before the
            // request is returned, while the response is still unrequested.
            using (System.IO.MemoryStream buffer = new System.IO.MemoryStream()) {
                formatter.Serialize(buffer, jsonRequest, InternalJSONFormatter.JSONFormat.StandardJSON);
                request.AllowWriteStreamBuffering = true;
                using (System.IO.Stream requestStream = request.GetRequestStream()) {
                    requestStream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                    return request;
                }
            }
        }

        private HttpWebRequest CreateWebRequest(string url, 
            bool isTileRequest) {
            // Non-tile requests always carry the token; tile requests carry it unless
            // UnauthenticatedTileRequests is set. Url and Cookie are separate flags, so with both
            // set the token goes in both places.
            bool sendsToken = !isTileRequest || (authenticationMode & GeoStreamRepository.AuthenticationMode.UnauthenticatedTileRequests) == 0;
            if (sendsToken &&
                ((authenticationMode & GeoStreamRepository.AuthenticationMode.Url) > 0))
            {
                url = AppendTokenToUrl(url);
            }
            
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

            // Tile requests use ReadWriteTimeout and all others use RequestTimeout; the chosen
            // value sets both timeouts on the request.
            int timeout = isTileRequest ? this.ReadWriteTimeout : this.RequestTimeout;

            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;

            if (sendsToken && ((authenticationMode & GeoStreamRepository.AuthenticationMode.Cookie) > 0))
            {
                AddTokenCookie(request);
            }
            return request;
        }

        private string AppendTokenToUrl(string url)
        {
            // The lock keeps the token from being read while Authenticate is replacing it. An
            // empty token leaves the URL unchanged.
            lock (authLock)
            {
                if (AuthToken != String.Empty)
                {
                    bool hasQuery = url.IndexOf('?') >= 0;
                    url = String.Format("{0}{1}a={2}", url, (hasQuery ? '&' : '?'), this.AuthToken);
                }
            }

            return url;
        }

        private void AddTokenCookie(HttpWebRequest request)
        {
            lock (authLock)
            {
                // Same lock and empty-token rule as AppendTokenToUrl; the cookie is sent as a raw
                // header of the form "a=" plus the token.
                if (AuthToken != String.Empty)
                {
                    request.Headers.Add("Cookie", "a=" + AuthToken);
                }
            }
        }

        /// <summary>
        /// Issues a synchronous GET against the current server only, with no failover. The query
        /// token, cookie and timeouts come from CreateWebRequest.
        /// </summary>
        internal HttpWebResponse OpenResponse(string path, bool isTileRequest)
        {
            HttpWebResponse response = null;

            String relativeUri = serverUrls[serverIndex];
            if (!relativeUri.EndsWith("/"))
            {
                relativeUri += "/";
            }

            // Try login again
            for (int attempt = 0; attempt < MaxAttempts; attempt++)
            {
                // A new request is built on each pass, so a token refreshed by HandleWebException
                // is used on the retry.
                HttpWebRequest request = CreateWebRequest(
                    relativeUri + path, isTileRequest);

                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    // HandleWebException handles 401 and 417 here with reauthentication allowed;
                    // any other web error, or a cancellation, ends the method by throwing.
                    HandleWebException(e, true);
                    continue;
                }

                // Possibly need to retry if things fail
                if (response.ResponseUri.ToString().IndexOf("notloggedin.aspx") == -1) {
                    break;
                }

                // A response whose final URI contains "notloggedin.aspx" is treated as a failed
                // login, so the loop waits half a second and tries again. After the second such
                // response, that response is still returned.
                Thread.Sleep(500);
            }

            return response;
        }

        /// <summary>Sends an authentication request to the server if required</summary>
        public void Authenticate() {
            // Only the credential mode fetches a token. Token mode only verifies the supplied
            // token, and None does nothing.
            if (authState == AuthState.Credentials) {
                lock (authLock) {
                    // Checked again inside the lock so that concurrent callers fetch the token
                    // only once. The request goes to the current server with the name and password
                    // trimmed and a lifetime of tokenExpiration minutes.
                    if (!isAuthenticated) {
                        authToken = Authenticator.GetAuthToken(serverUrls[serverIndex],
                            userName.Trim(), password.Trim(), new IPAddress(0), 0,
                            TimeSpan.FromMinutes(tokenExpiration)).ToString();

                        // Sometimes cookies don't work and authentication just silently fails, should
                        // perform a settings lookup to catch on failure auth cookie failure.
                        VerifyAuthentication();

                        // Set only after verification succeeds; if VerifyAuthentication throws,
                        // the flag stays false and the next Authenticate fetches a new token.
                        isAuthenticated = true;
                    }
                }
            }
            else if (authState == AuthState.Token) {
                VerifyAuthentication();
            }
        }

        /// <summary>
        /// Guards authToken and isAuthenticated in Authenticate, AppendTokenToUrl and
        /// AddTokenCookie.
        /// </summary>
        private object authLock = new object();

        /// <summary>Determines whether we should continue, based on the current state and type of request. Handles authentication errors.</summary>
        /// <param name="exception">The web exception that was raised.</param>
        /// <param name="allowReauthentication">if set to <c>true</c> the request may be retried after authenticating again.</param>
        private void HandleWebException(WebException exception, bool allowReauthentication) {
            // An aborted request, including one cancelled by another thread through activeRequest,
            // becomes GeoStreamRequestAbortedException, which SendJsonRequest rethrows without
            // failover.
            if (exception.Status == WebExceptionStatus.RequestCanceled) {
                throw new GeoStreamRequestAbortedException();
            }

            // 417 Expectation Failed turns 100-continue off for later JSON requests, and the
            // caller retries at once.
            if (exception.Response != null && ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.ExpectationFailed) {
                expect100Continue = false;
                return;
            }
            else if (exception.Response != null && ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.Unauthorized) {
                // A 401 is resolved by the current authentication state. A normal return here
                // means the caller retries.
                HandleUnauthorized(allowReauthentication);
                return;
            }
            // Any other status, or an error with no response such as a timeout, is rethrown for
            // the caller's failover or error handling.
            throw exception;
        }

        /// <summary>Handles 401 unauthenticated errors, when GeoStream says no</summary>
        /// <param name="allowReauthentication">if set to <c>true</c> host is to retry on webexception.</param>
        private void HandleUnauthorized(bool allowReauthentication) {
            // No authentication in use, just give up
            if (authState == AuthState.None) {
                // There is nothing to log in with, so the 401 cannot be recovered here.
                throw new AuthenticationRequiredException();
            }
            // Supplied authentication token in use
            else if (authState == AuthState.Token) {
                // After the callback returns, the retry is built with AuthToken as it stands then,
                // since CreateWebRequest reads the token afresh.
                OnTokenRejected();
            }
            // Credentials in use
            else if (authState == AuthState.Credentials) {
                Reauthenticate(allowReauthentication);
            }
        }
        
        private void OnTokenRejected() {
            // Only the credential path reads this flag, so in token mode the reset has no effect
            // on Authenticate.
            isAuthenticated = false;

            // Hand off to the authentication required callback
            if (authenticationRequired != null) {
                authenticationRequired();
            }
        }

        private void Reauthenticate(bool allowReauthentication) {
            // Without permission to log in again, such as during VerifyAuthentication, a 401 under
            // credentials is final.
            if (!allowReauthentication) {
				throw new UnauthorizedException();
			}

			// Clearing the flag forces Authenticate past its already-authenticated check, so it
			// fetches and verifies a new token before the caller retries.
			isAuthenticated = false;
            Authenticate();

            // Wait for a bit since the token service is having issues
            Thread.Sleep(500);
		}

        #endregion Functions
    }
    #endregion GeoStreamClient
}
