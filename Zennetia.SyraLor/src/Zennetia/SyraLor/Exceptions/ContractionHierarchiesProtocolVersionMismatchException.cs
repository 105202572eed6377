/*
 * Reports that a remote contraction hierarchies protocol version is not understood, and names that
 * version in the message.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
    [Serializable]
    internal class ContractionHierarchiesProtocolVersionMismatchException : Exception
    {
        /// <summary>
        /// Only code in this assembly can call this; the version text is inserted unchanged into
        /// the fixed message.
        /// </summary>
        internal ContractionHierarchiesProtocolVersionMismatchException(string version)
            : base(string.Format("Remote Contraction Hierarchies protocol version {0} is not understood by the client library.", version))
        {
        }

        protected ContractionHierarchiesProtocolVersionMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
