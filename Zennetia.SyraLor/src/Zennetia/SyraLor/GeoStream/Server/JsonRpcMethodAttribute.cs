/*
 * Marks a method as a JSON-RPC entry point, carrying its RPC name, whether it is synchronous, and
 * its cancellation, timeout-key, mode and collation settings.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[System.AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	[Unobfuscated]
	public sealed class JsonRpcMethodAttribute : Attribute
	{
		/// <summary>
		/// Leaves Name null and IsSynchronous false.
		/// </summary>
		public JsonRpcMethodAttribute()
		{
		}

		/// <summary>
		/// IsSynchronous can only be set here because its setter is private. The other properties
		/// are set through named arguments, as JSONGeocoder does.
		/// </summary>
		public JsonRpcMethodAttribute(string name, bool synchronous = false)
		{
			Name = name;
			IsSynchronous = synchronous;
			Cancellable = false;
			AutoCancelTimeKey = null;
			SoftTimeoutFractionKey = null;
		}

		public string Name { get; set; }

		public bool IsSynchronous { get; private set; }

		public bool Cancellable { get; set; }

		public string AutoCancelTimeKey { get; set; }

		public string SoftTimeoutFractionKey { get; set; }

		public GeoStreamMode GeoStreamMode { get; set; }

		public bool Collated { get; set; }
	}
}
