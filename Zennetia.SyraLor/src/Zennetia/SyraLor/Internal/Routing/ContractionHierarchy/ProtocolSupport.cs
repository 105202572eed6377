/*
 * Holds the protocol version constants and the two-way mapping between ProtocolFormat values and
 * MIME types. It also decides which server versions are accepted, judging by major number only,
 * and the HTTP transport relies on it to set headers and to read replies.
 */
namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
	[Unobfuscated]
	internal static class ProtocolSupport
	{
		internal static readonly System.Version Version1 = new System.Version(1, 0, 0);
		internal static readonly System.Version Version2 = new System.Version(2, 0, 0);
		internal static readonly System.Version Version3 = new System.Version(3, 0, 0);
	    /// <summary>
	    /// Versions above 3.1 no longer send cost_types in the query string.
	    /// </summary>
	    internal static readonly System.Version Version3_1 = new System.Version(3, 1, 0);
        /// <summary>
        /// Versions from 4.0 upward send JSON bodies; lower versions send XML.
        /// </summary>
        internal static readonly System.Version Version4_0 = new System.Version(4, 0, 0);        

		/// <summary>
		/// Inverse of _protocolFormats; the two tables must list the same three pairs for round
		/// trips to hold.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<ProtocolFormat, string> _mimeTypes =
			new System.Collections.Generic.Dictionary<ProtocolFormat, string>
				{
					{ProtocolFormat.Xml, "application/xml"},
					{ProtocolFormat.Json, "application/json"},
					{ProtocolFormat.Binary, "application/octet-stream"},
				};

		private static readonly System.Collections.Generic.Dictionary<string, ProtocolFormat> _protocolFormats =
			new System.Collections.Generic.Dictionary<string, ProtocolFormat>
				{
					{"application/xml", ProtocolFormat.Xml},
					{"application/json", ProtocolFormat.Json},
					{"application/octet-stream", ProtocolFormat.Binary},
				};

		/// <summary>
		/// Only the major number is checked, so any minor or build under majors 1 to 4 is accepted.
		/// </summary>
		private static readonly Set<int> _supportedMajorVersions = new Set<int>(new[]
		                                                                        	{
		                                                                        		1,
		                                                                        		2,
		                                                                        		3,
		                                                                        		4,
		                                                                        	});

		public static string GetMimeType(ProtocolFormat format)
		{
			// A format missing from the table throws KeyNotFoundException.
			return _mimeTypes[format];
		}

		internal static ProtocolFormat GetProtocolFormat(string mimeType)
		{
			// Matching is exact and case-sensitive, so "application/json; charset=utf-8" is not
			// found and throws KeyNotFoundException.
			return _protocolFormats[mimeType];
		}

		public static bool VersionIsSupported(System.Version version)
		{
			// For example, 4.7.2 is supported because its major is 4, while 5.0.0 is not.
			return _supportedMajorVersions.Contains(version.Major);
		}
	}
}
