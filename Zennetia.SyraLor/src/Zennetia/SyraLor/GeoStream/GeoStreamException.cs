using System;
using System.Data.SqlTypes;
using System.Net;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream
{
    ///<summary>
    /// Geostream exception class. May have a error code (if thrown by the renderserver).
    ///</summary>
    public class GeoStreamException : Exception
    {
        /// <summary>
        /// Keeps its default value when the message-only constructor is used.
        /// </summary>
        public HttpStatusCode StatusCode;

        public GeoStreamException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Carries an HTTP status along with the message so that callers can report it.
        /// </summary>
        public GeoStreamException(string msg, HttpStatusCode statusCode)
            : base(msg)
        {
            StatusCode = statusCode;
        }
    }
}
