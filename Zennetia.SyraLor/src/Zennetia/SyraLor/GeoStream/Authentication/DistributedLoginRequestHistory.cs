using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using NativeInterop;
using Zennetia.SyraLor.GeoStream.Server;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	/// <summary>
	/// Pending logins kept in a shared attribute store, so a login started on one server can be
	/// finished on another. Ids come from a counter item in the store.
	/// </summary>
	internal class DistributedLoginRequestHistory : IResourceTable
	{
		const string CounterItem = "LoginRequestCounter";
		const string CounterAttribute = "Value";
		readonly IAttributeStore store;

		public DistributedLoginRequestHistory(IAttributeStore store)
		{
			this.store = store;
		}

		public uint NextId()
		{
			store.IncreaseAttributeValue(CounterItem, CounterAttribute, 1);
			return uint.Parse(store.GetAttributeValue(CounterItem, CounterAttribute, true), CultureInfo.InvariantCulture);
		}

		public void Register(uint id, LoginRequest request)
		{
			var grant = request.Grant;
			store.SetAttributes(Key(id), new Dictionary<string, string>
			{
				{ "LoginId", id.ToString(CultureInfo.InvariantCulture) },
				{ "Username", request.Username },
				{ "Randomness", request.Randomness.ToString() },
				{ "UserId", grant.Id.ToString(CultureInfo.InvariantCulture) },
				{ "Origin", grant.Kind.Address + "/" + grant.Kind.Mask },
				{ "Expiry", grant.Timestamp.Ticks.ToString(CultureInfo.InvariantCulture) },
			});
		}

		public ActivityRecord Lookup(uint id, string name, LoginHandler handler)
		{
			var key = Key(id);
			var username = store.GetAttributeValue(key, "Username", true);
			if (username == null) throw new AuthenticationTokenExpiredException();
			var origin = store.GetAttributeValue(key, "Origin", true).Split('/');
			var grant = new ActivityRecord(
				ulong.Parse(store.GetAttributeValue(key, "UserId", true), CultureInfo.InvariantCulture),
				new IPRange(IPAddress.Parse(origin[0]), uint.Parse(origin[1], CultureInfo.InvariantCulture)),
				new DateTime(long.Parse(store.GetAttributeValue(key, "Expiry", true), CultureInfo.InvariantCulture)));
			var request = new LoginRequest(username, new Guid(store.GetAttributeValue(key, "Randomness", true)), grant);
			store.DeleteItems("LoginId", "=", id.ToString(CultureInfo.InvariantCulture), true);
			return request.Verify(name, handler);
		}

		public void Reset()
		{
		}

		static string Key(uint id)
		{
			return "LoginRequest_" + id.ToString(CultureInfo.InvariantCulture);
		}
	}
}
