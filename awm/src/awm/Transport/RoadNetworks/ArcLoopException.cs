using System;
using System.Runtime.Serialization;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Exception die ausgelöst wird wenn ein Streckenabschnitt einen Loop hat.
    /// </summary>
    [Serializable]
    public class ArcLoopException : Exception
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public ArcLoopException() { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="message">Eine Message.</param>
        public ArcLoopException(string message) : base(message) { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public ArcLoopException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        protected ArcLoopException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
