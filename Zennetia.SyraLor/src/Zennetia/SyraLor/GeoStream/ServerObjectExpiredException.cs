namespace Zennetia.SyraLor.GeoStream
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception that is thrown when the server has expired an object
    /// </summary>
    [Serializable]
    public class ServerObjectExpiredException : Exception
    {
        /// <summary>
        /// Create a ServerObjectExpiredException
        /// </summary>
        public ServerObjectExpiredException() : base("The server object has expired")
        { }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        public ServerObjectExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
