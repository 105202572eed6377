/*
 * A serializable, internal exception type that carries a message and can wrap the exception that
 * caused it.
 */
using System;

namespace Zennetia.SyraLor.Mapping.VectorStyles
{
	[Serializable]
	class StyleLoadException : Exception
	{
		public StyleLoadException(string message) : base(message) { }
		/// <summary>
		/// Keeps the causing exception reachable through InnerException.
		/// </summary>
		public StyleLoadException(string message, Exception innerException) : base(message, innerException) { }
	}
}
