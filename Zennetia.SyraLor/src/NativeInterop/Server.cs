using System;
using System.Configuration;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// This server as the statistics see it: the host name from the appSetting "ServerHostname"
	/// (null when unset, so that it is taken from the request), the machine name as its identifier
	/// and the region from the appSetting "Region".
	/// </summary>
	internal class Server : IServer
	{
		internal static readonly Server Instance = new Server();

		private Server()
		{
		}

		public string Hostname
		{
			get { return ConfigurationManager.AppSettings["ServerHostname"]; }
		}

		public string UniqueIdentifier
		{
			get { return Environment.MachineName; }
		}

		public string Region
		{
			get { return ConfigurationManager.AppSettings["Region"]; }
		}
	}
}
