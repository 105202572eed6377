/*
 * Chooses the transport from the server string. "::mock::<version>::<path>" selects a mock
 * protocol that reads local resources, and any other string builds an HTTP protocol from the
 * server and port. Each request is sent through the chosen protocol, and the returned response
 * stream is handed to the request for parsing, then disposed.
 */
using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    [Unobfuscated]
    internal class Client
    {
        private IContractionHierarchiesProtocol _protocol;

        public Client(string server, int port, TimeSpan timeout)
            : this(server, port, timeout, null)
        {
        }

        public Client(string server, int port, TimeSpan timeout, Dictionary<string, object> clientProperties)
        {
            Timeout = timeout;
            if (server.StartsWith("::mock::"))
            {
                // The search starts after the 8-character "::mock::" prefix. For
                // "::mock::1.2::data/x" the terminator is at 11, the version is "1.2" and the mock
                // path is "data/x".
                var locationOfRequestVersionTerminator = server.IndexOf("::", 8);
                if (locationOfRequestVersionTerminator == -1)
                    throw new InternalRoutingException(
                        "Error in contraction hierarchies \"::mock::\" URI format: request version is missing.");
                var requestVersionAsString = server.Substring(8, locationOfRequestVersionTerminator - 8);
                try
                {
                    var requestVersion = new Version(requestVersionAsString);
                    // Both an unparsable version and an unsupported one fall into the catch below
                    // and are rethrown as InternalRoutingException carrying the version text.
                    if (!ProtocolSupport.VersionIsSupported(requestVersion))
                        throw new Exception();
                    _protocol = new MockContractionHierarchiesProtocol
                        {
                            PathToMockResources =
                            server.Substring(locationOfRequestVersionTerminator + 2),
                            Client = this,
                            RequestVersion = requestVersion
                        };
                }
                catch
                {
                    throw new InternalRoutingException(string.Format(
                        "Error in contraction hierarchies \"::mock::\" URI format. Invalid request version: {0}",
                        requestVersionAsString));
                }
            }
            else
            {
                try
                {
                    // The port argument replaces any port written in the server string.
                    var builder = new UriBuilder(server) { Port = port };
                    _protocol = new HttpContractionHierarchiesProtocol { Uri = builder.Uri, Client = this, ClientProperties = clientProperties };
                }
                catch (UriFormatException e)
                {
                    throw new InternalRoutingException(string.Format("Error in contraction hierarchies URI format: {0}", e.Message));
                }
            }
        }

        public Client(Uri uri)
        {
            // The prefix check lets "https" through as well. This constructor sets neither Client
            // nor ClientProperties on the protocol, and Timeout keeps its default of zero.
            if (!uri.Scheme.ToLower().StartsWith("http"))
                throw new InternalRoutingException("Only http URIs are supported for contraction hierarchies clients");
            _protocol = new HttpContractionHierarchiesProtocol { Uri = uri };
        }

        public Client(IContractionHierarchiesProtocol protocol)
        {
            _protocol = protocol;
        }

        public IContractionHierarchiesProtocol Protocol
        {
            get { return _protocol; }
        }

        public virtual string Identifier
        {
            get { return _protocol.Identifier; }
        }

        public virtual TimeSpan Timeout { get; private set; }

        public virtual void PerformRequest(Request req)
        {
            var reqTimeout = Timeout;
            // A per-request timeout is used only when the client timeout is TimeSpan.MaxValue and
            // the request's value is non-negative. For example, a req.Timeout of 5000 becomes 5
            // seconds.
            if (reqTimeout == TimeSpan.MaxValue && req.Timeout >= 0)
                reqTimeout = TimeSpan.FromMilliseconds(req.Timeout);

            PerformRequest(req, reqTimeout, null);
        }

        public virtual void PerformRequest(Request req, ICancellationSignal cancellationToken)
        {
            // This overload always uses the client Timeout and ignores req.Timeout.
            PerformRequest(req, Timeout, cancellationToken);
        }

        private void PerformRequest(Request req, TimeSpan timeout, ICancellationSignal cancellationToken)
        {
            // The response is disposed whether ProcessResponseStream returns or throws.
            using (var resp = _protocol.SendMessage(timeout, req, cancellationToken))
            {
                req.ProcessResponseStream(resp);
            }
        }

        protected enum ProtocolMode : int
        {
            Http = 0,
            Mock = 1,
        }
    }
}
