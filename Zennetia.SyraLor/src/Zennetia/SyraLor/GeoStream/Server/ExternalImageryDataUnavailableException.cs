/*
 * An exception for the external imagery fetch path that marks data as unavailable; both
 * constructors pass the message and any inner cause unchanged to the base class.
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
    [Serializable]
    internal class ExternalImageryDataUnavailableException : ExternalImageryFetchException
    {
        internal ExternalImageryDataUnavailableException(string message) : base(message) { }

        internal ExternalImageryDataUnavailableException(string message, Exception innerException) : base(message, innerException) { }
    }
}
