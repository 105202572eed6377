/*
 * Signals a sound player failure and can wrap the underlying exception as InnerException.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Exceptions
{
	[Serializable]
    public class SoundPlayerException : Exception
    {
        internal SoundPlayerException(string message) : base(message) { }
        internal SoundPlayerException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Lets the Serializable type be rebuilt when it is deserialized.
        /// </summary>
        protected SoundPlayerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
