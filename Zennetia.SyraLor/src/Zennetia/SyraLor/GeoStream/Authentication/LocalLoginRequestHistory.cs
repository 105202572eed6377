using System;
using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	/// <summary>
	/// Pending logins kept in this process; each may be answered once.
	/// </summary>
	internal class LocalLoginRequestHistory : IResourceTable
	{
		readonly Dictionary<uint, LoginRequest> requests = new Dictionary<uint, LoginRequest>();
		uint lastId;

		public uint NextId()
		{
			lock (requests) return ++lastId;
		}

		public void Register(uint id, LoginRequest request)
		{
			lock (requests) requests[id] = request;
		}

		public ActivityRecord Lookup(uint id, string name, LoginHandler handler)
		{
			LoginRequest request;
			lock (requests)
			{
				if (!requests.TryGetValue(id, out request))
					throw new AuthenticationTokenExpiredException();
				requests.Remove(id);
			}
			return request.Verify(name, handler);
		}

		public void Reset()
		{
			lock (requests) requests.Clear();
		}
	}
}
