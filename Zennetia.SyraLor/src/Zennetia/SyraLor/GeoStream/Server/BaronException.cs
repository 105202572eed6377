/*
 * Internal serializable exception that carries a message and, optionally, the exception that
 * caused it.
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[Serializable]
	internal class BaronException : Exception
	{
		internal BaronException(string message) : base(message) { }
		internal BaronException(string message, Exception inner) : base(message, inner) { }
	}
}
