/*
 * Assembly-level attribute, allowed more than once per assembly, that records a server URL and an
 * extra string. Either value stays null when a constructor omits it.
 */
using System;

namespace NativeInterop
{

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	internal sealed class AssemblyLicenseAttribute : Attribute
	{
		/// <summary>
		/// Null when the parameterless constructor is used.
		/// </summary>
		private string _serverUrl;
		private string _extra;
		
		public AssemblyLicenseAttribute()
		{
		}
		
		public AssemblyLicenseAttribute(string serverUrl)
		{
			_serverUrl = serverUrl;
		}
		
		public AssemblyLicenseAttribute(string serverUrl, string extra)
		{
			_serverUrl = serverUrl;
			_extra = extra;
		}

		public string ServerUrl { get { return _serverUrl; } }
		public string Extra { get { return _extra; } }
	}
}
