/*
 * Exception with no message or data, where the type itself is the signal.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[Unobfuscated]
	internal class OutOfSeedingRequestsException : Exception
	{
		public OutOfSeedingRequestsException()
		{
		}
	}
}
