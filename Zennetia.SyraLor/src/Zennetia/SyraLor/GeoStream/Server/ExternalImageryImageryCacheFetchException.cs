/*
 * An exception for imagery cache fetch failures whose Message puts a fixed prefix before the base
 * text.
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
    [Serializable]
    internal class ExternalImageryImageryCacheFetchException : ExternalImageryFetchException
	{
		internal ExternalImageryImageryCacheFetchException(string message) : base(message, (Exception)null)
		{
		}

        public ExternalImageryImageryCacheFetchException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

        /// <summary>
        /// The prefix is added on each read, so the message "timeout" reads back as "Error fetching
        /// external Imagery: timeout".
        /// </summary>
        public override string Message { get { return "Error fetching external Imagery: " + base.Message; } }
	}
}
