using System;

namespace Zennetia.SyraLor.Exceptions
{
    /// <summary>
    /// Thrown when a GeoStream server is overloaded.
    /// </summary>
    [Serializable]
    public class GeoStreamServerBusyException : Exception
    {
        /// <summary>
        /// Internal, so only the library raises this; callers can only catch it.
        /// </summary>
        internal GeoStreamServerBusyException()
            : base("GeoStream server is overloaded.")
        {
        }
    }
}
