using System;

namespace Zalnetec.Overpass
{
    /// <summary>Represents errors that occur while interacting with the Overpass API.</summary>
    public sealed class OverpassApiClientException : Exception
    {
        /// <summary>Initialize a new instance.</summary>
        /// <param name="message">The error message.</param>
        public OverpassApiClientException(string message) : base(message)
        {
        }

        /// <summary>Initialize a new instance.</summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">A reference to the inner exception.</param>
        public OverpassApiClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
