/*
 * Reports that the protocol version of a remote contraction hierarchy could not be understood,
 * using a fixed message with no version detail.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
    [Serializable]
    internal class ContractionHierarchiesUnknownFormatException : Exception
    {
        internal ContractionHierarchiesUnknownFormatException()
            : base("Remote Contraction Hierarchies protocol version is not understood by the client library.")
        {
        }

        /// <summary>
        /// Rebuilds the exception when it is deserialized.
        /// </summary>
        protected ContractionHierarchiesUnknownFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
