using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;

namespace NativeInterop
{
    /// <summary>
    /// A contraction hierarchies "server" made of files, for a client whose server is given as
    /// "::mock::&lt;version&gt;::&lt;folder&gt;": the answer to a request is the file named after the
    /// request's path (slashes turned into underscores) with the extension of the protocol's
    /// format (.xml, .json or .bin) in the folder, e.g. "_version.json" for the version request.
    /// </summary>
    internal class MockContractionHierarchiesProtocol : IContractionHierarchiesProtocol
    {
        /// <summary>Folder of the answer files.</summary>
        public string PathToMockResources { get; set; }

        /// <summary>Protocol version the answers are given in.</summary>
        public Version RequestVersion { get; set; }

        public Client Client { get; set; }

        public string Identifier
        {
            get { return "::mock::" + RequestVersion + "::" + PathToMockResources; }
        }

        public Dictionary<string, object> ClientProperties { get; set; }

        public ResponseStream SendMessage(TimeSpan timeout, Request request)
        {
            return SendMessage(request, null, null);
        }

        public ResponseStream SendMessage(TimeSpan timeout, Request request, ICancellationSignal cancellationToken)
        {
            return SendMessage(request, null, cancellationToken);
        }

        public ResponseStream SendMessage(Request request, ICancellationSignal timeoutToken, ICancellationSignal cancellationToken)
        {
            ProtocolFormat format = request.GetResponseFormat(RequestVersion);
            string extension = format == ProtocolFormat.Xml ? ".xml" : format == ProtocolFormat.Json ? ".json" : ".bin";
            string fileName = request.Path.Replace('/', '_') + extension;
            string path = Path.Combine(PathToMockResources, fileName);
            if (!File.Exists(path))
                throw new Zennetia.SyraLor.Exceptions.InternalRoutingException("No mock contraction hierarchies response " + path);
            Stream data = File.OpenRead(path);
            return new ResponseStream(data, Client, format, RequestVersion, data.Close);
        }
    }
}
