/*
 * Records which vendors supply global and per-country data, then builds a repository from them
 * when asked. CreateRepository gathers every local repository that discovery finds and returns one
 * of them directly or wraps several in a MultiRepository.
 */
using System.Collections.Generic;

using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[JSONSerializable]
	internal class DataServerDataSet : CachedDataSet
	{
		private bool m_hasGlobal;
		private string m_globalVendor;
		/// <summary>
		/// Vendor is first and country second; duplicate pairs are kept, so discovery runs once per
		/// entry.
		/// </summary>
		private List<Pair<string, Country>> m_countryList = new List<Pair<string, Country>>();
		
		private DataServerDataSet() {}
		
		internal DataServerDataSet(string name) : base(name)
		{
		}
		
		internal void AddCountry(string vendor, Country country)
		{
			m_countryList.Add(new Pair<string, Country>(vendor, country));
		}
		/// <summary>
		/// Calling again replaces the vendor, so the last call wins.
		/// </summary>
		internal void SetGlobal(string vendor)
		{
			m_hasGlobal = true;
			m_globalVendor = vendor;
		}
		
		protected internal override Repository CreateRepository()
		{
			// With no global vendor and no countries, an empty MultiRepository is returned instead
			// of running discovery.
			if(!m_hasGlobal && m_countryList.Count <= 0)
				return new MultiRepository();
				
			RepositoryDiscoverer discoverer = new RepositoryDiscoverer();

			List<LocalRepository> repos = new List<LocalRepository>();

			if(m_hasGlobal)
			{
				var globalRepos = discoverer.FindGlobal(m_globalVendor);
				if(globalRepos != null)
					repos.AddRange(globalRepos);
			}
			
			foreach(Pair<string, Country> countryVendor in m_countryList)
			{
				// FindData takes the country before the vendor, the reverse of the pair's order.
				var countryRepos = discoverer.FindData(countryVendor.second, countryVendor.first);
				if(countryRepos != null)
					repos.AddRange(countryRepos);
			}
			
			// A single repository is returned directly rather than wrapped.
			if(repos.Count == 1)
				return repos[0];
			
			// If discovery finds nothing, this wraps an empty array.
			return new MultiRepository(repos.ToArray());
		}
	}
}
