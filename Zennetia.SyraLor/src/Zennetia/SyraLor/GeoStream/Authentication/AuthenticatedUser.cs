using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zennetia.SyraLor.GeoStream.Server;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	/// <summary>
	/// A user of the GeoStream server, read from the auth file (name, password hash, id) and the
	/// optional user info node: &lt;expiry&gt;, &lt;dataset&gt; (repeatable, the first is the
	/// default), &lt;route&gt; and &lt;dataquery&gt; ("false" denies).
	/// </summary>
	public class AuthenticatedUser
	{
		readonly List<string> dataSetNames = new List<string>();
		readonly DateTime expiry = DateTime.MaxValue;
		readonly bool canRoute = true;
		readonly bool canDataQuery = true;
		readonly Dictionary<Country, int> geocodes = new Dictionary<Country, int>();
		readonly Dictionary<Country, int> reverseGeocodes = new Dictionary<Country, int>();
		int dataQueries;

		internal AuthenticatedUser(string name, string hash, ulong id, XmlNode userNode)
		{
			Username = name;
			PasswordHash = hash;
			UserID = id;
			if (userNode == null) return;
			var expiryNode = userNode.SelectSingleNode("expiry");
			if (expiryNode != null)
				expiry = DateTime.Parse(expiryNode.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			foreach (XmlNode node in userNode.SelectNodes("dataset"))
				dataSetNames.Add(node.InnerText.Trim());
			canRoute = !IsDenied(userNode, "route");
			canDataQuery = !IsDenied(userNode, "dataquery");
		}

		static bool IsDenied(XmlNode userNode, string permission)
		{
			var node = userNode.SelectSingleNode(permission);
			return node != null && string.Equals(node.InnerText.Trim(), "false", StringComparison.OrdinalIgnoreCase);
		}

		public string Username { get; private set; }

		internal string PasswordHash { get; private set; }

		public ulong UserID { get; private set; }

		public bool AccountExpired()
		{
			return DateTime.UtcNow > expiry;
		}

		public bool CanRoute()
		{
			return canRoute;
		}

		public bool CanDataQuery()
		{
			return canDataQuery;
		}

		public void DataQueryDone()
		{
			lock (geocodes) dataQueries++;
		}

		public void GeoCodeDone(Country country)
		{
			Count(geocodes, country);
		}

		public void ReverseGeoCodeDone(Country country)
		{
			Count(reverseGeocodes, country);
		}

		static void Count(Dictionary<Country, int> counts, Country country)
		{
			lock (counts)
			{
				int count;
				counts.TryGetValue(country, out count);
				counts[country] = count + 1;
			}
		}

		/// <summary>
		/// The data sets this user may use; a user without any listed data set may use all.
		/// </summary>
		public DataSet[] GetDataSets()
		{
			if (dataSetNames.Count == 0) return DataSetRegistry.DataSets.ToArray();
			return DataSetRegistry.GetDataSets(dataSetNames.ToArray());
		}

		/// <summary>
		/// The first listed data set, else the server's default.
		/// </summary>
		public DataSet GetDefaultDataSet()
		{
			if (dataSetNames.Count == 0) return DataSetRegistry.DefaultDataSet;
			return DataSetRegistry.GetDataSet(dataSetNames[0]);
		}

		/// <summary>
		/// Loads the requested data sets (or the user's default one) into the current repository,
		/// refusing any the user may not use.
		/// </summary>
		public void GetDatasetNamesAndLoadIntoRepo(string[] datasets)
		{
			SetCurrentRepository(datasets);
		}

		public void SetCurrentRepository(string[] datasets)
		{
			if (datasets == null || datasets.Length == 0)
			{
				var def = GetDefaultDataSet();
				if (def == null) throw new UnauthorizedException();
				DataSetRegistry.SetCurrentRepository(new[] { def });
				return;
			}
			if (dataSetNames.Count > 0)
			{
				foreach (var name in datasets)
					if (!dataSetNames.Contains(name)) throw new UnauthorizedException();
			}
			DataSetRegistry.SetCurrentRepository(datasets);
		}
	}
}
