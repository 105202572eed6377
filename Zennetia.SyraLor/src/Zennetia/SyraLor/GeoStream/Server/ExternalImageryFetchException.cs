using System;
using Zennetia.SyraLor.GeoStream.Authentication;
using System.Xml.Serialization;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	///  Exception for errors in the fetching of data from GStreamer
	/// </summary>
	[Serializable]
	internal class ExternalImageryFetchException : System.Net.WebException
	{
		internal ExternalImageryFetchException(string message) : base(message) { }
		internal ExternalImageryFetchException(string message, Exception innerException) : base(message, innerException) { }
	}
}
