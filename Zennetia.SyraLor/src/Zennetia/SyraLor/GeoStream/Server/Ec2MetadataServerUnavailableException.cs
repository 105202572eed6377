/*
 * Signals that the EC2 metadata server could not be reached. Deriving from WebException lets
 * existing WebException handlers catch it too.
 */
using System;
using System.Net;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[Unobfuscated]
	internal class Ec2MetadataServerUnavailableException : WebException
	{
		[Unobfuscated]
		internal Ec2MetadataServerUnavailableException(string message) : base(message)
		{
		}

		[Unobfuscated]
		internal Ec2MetadataServerUnavailableException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
