/*
 * Holds one JSON call ready for serialization: method name, parameters, request id, optional auth
 * token, dataset list, uncompressed-response flag and client version. The Serialize attributes
 * give the wire names, such as "a" for the token and "params" for the arguments. Both public
 * constructors stamp the client version, while the private parameterless one leaves every field at
 * its default.
 */
namespace Zennetia.SyraLor.GeoStream
{
    using System;
    using System.Reflection;
    using Zennetia.SyraLor.Internal;

    [Unobfuscated, JSONSerializable(DeserializeStage=JSONDeserializeStage.Quick)]
    public class JSONRequest
    {
        internal string RequestString = string.Empty;
        [Serialize]
        public readonly string method;
        [Serialize(SerializeAs="a"), OptionalMember]
        internal string authToken;
        [Serialize(SerializeAs="params")]
        public readonly object[] parameters;
        [Serialize, OptionalMember]
        public string[] datasets;
        [Serialize]
        public readonly int id;
        [OptionalMember, Serialize(SerializeAs="requestUncompressedJson")]
        internal bool m_requestUncompressedJson;
        [Serialize(SerializeAs="clientVersion"), OptionalMember]
        internal string m_ClientVersion;

        public JSONRequest(string method, string authToken, object[] parameters, int id)
        {
            this.method = method;
            this.authToken = authToken;
            this.parameters = parameters;
            this.id = id;
            this.m_ClientVersion = this.getClientVersion();
        }

        public JSONRequest(string method, object[] parameters, int id)
        {
            this.method = method;
            this.parameters = parameters;
            this.id = id;
            this.m_ClientVersion = this.getClientVersion();
        }

        private JSONRequest()
        {
        }

        private string getClientVersion()
        {
            // Uses the version of the assembly containing this class, formatted as four dotted
            // numbers.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
