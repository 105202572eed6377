/*
 * Builds a server identity of host name, unique identifier and optional region from an XML file in
 * the application base directory. The private constructor leaves the static Load method as the
 * only way to create an instance. Load parses the file, descends from the root element to
 * ServerInfo and then to its child nodes, and returns null on the first failure. Private setters
 * keep the values fixed after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// Reads the server identity from aws.config in the application base directory. Load returns
	/// null, never throws, when the file is unreadable or required nodes are missing.
	/// </summary>
	internal class AwsServerConfig : IServer
	{
		private const string ConfigFileName = "aws.config";
		private const string HostNameNode = "HostName";
		private const string UniqueIdentifierNode = "UniqueIdentifier";
		private const string ServerInfoNode = "ServerInfo";
		private const string RegionNode = "Region";
		private static readonly ILogger Log = GeoStreamSettings.GeoStreamLog;
		private string hostname;
		private string uniqueIdentifier;
		private string region;

		private AwsServerConfig(string hostname, string uniqueIdentifier, string region)
		{
			Hostname = hostname;
			UniqueIdentifier = uniqueIdentifier;
			Region = region;
		}

		public static AwsServerConfig Load()
		{
			XmlDocument xmlDocument = new XmlDocument();
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName);

			try
			{
				// A load failure is swallowed without any log entry, unlike the missing-node cases
				// below, so a missing or malformed file leaves no trace.
				xmlDocument.Load(path);
			}
			catch
			{
				return null;
			}

			XmlElement documentElement = xmlDocument.DocumentElement;
			if (documentElement == null)
			{
				return null;
			}

			// A bare name is a relative XPath, so ServerInfo must be a direct child of the root,
			// as in <config><ServerInfo>…</ServerInfo></config>. The root element's own name is
			// never checked.
			XmlNode serverInfoElement = documentElement.SelectSingleNode(ServerInfoNode);

			if (serverInfoElement == null)
			{
				Log.Debug("No {0} node found in {1}", new object[] { ServerInfoNode, ConfigFileName });
				return null;
			}

			XmlNode hostNameElement = serverInfoElement.SelectSingleNode(HostNameNode);
			XmlNode uniqueIdentifierElement = serverInfoElement.SelectSingleNode(UniqueIdentifierNode);
			XmlNode regionElement = serverInfoElement.SelectSingleNode(RegionNode);

			// Region is optional: its absence is only logged and Region stays null.
			if (regionElement == null)
			{
				Log.Debug("Optional {0} node missing in {1} node", new object[] { RegionNode, ServerInfoNode });
			}

			// HostName and UniqueIdentifier are both required; the warning lists every missing
			// one, e.g. "HostName, UniqueIdentifier".
			if (hostNameElement == null || uniqueIdentifierElement == null)
			{
				List<string> missingNodes = new List<string>();

				if (hostNameElement == null)
				{
					missingNodes.Add(HostNameNode);
				}

				if (uniqueIdentifierElement == null)
				{
					missingNodes.Add(UniqueIdentifierNode);
				}

				Log.Warn("Failed to load {0} node information. Missing {1}", new object[] { ServerInfoNode, string.Join(", ", missingNodes.ToArray()) });
				return null;
			}

			// InnerText joins all descendant text, and an empty element gives an empty string that
			// is accepted, not rejected.
			string hostNameText = hostNameElement.InnerText;
			string uniqueIdentifierText = uniqueIdentifierElement.InnerText;
			// Region is null when its node is absent but an empty string when the node is present
			// and empty.
			string regionText = ((regionElement != null) ? regionElement.InnerText : null);

			return new AwsServerConfig(hostNameText, uniqueIdentifierText, regionText);
		}

		public string Hostname
		{
			get
			{
				return hostname;
			}
			private set
			{
				hostname = value;
			}
		}

		public string UniqueIdentifier
		{
			get
			{
				return uniqueIdentifier;
			}
			private set
			{
				uniqueIdentifier = value;
			}
		}

		public string Region
		{
			get
			{
				return region;
			}
			private set
			{
				region = value;
			}
		}
	}
}
