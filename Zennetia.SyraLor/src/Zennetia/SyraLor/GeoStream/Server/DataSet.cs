/*
 * Base for named data sets that expose a Repository and a country list. The country list is
 * fetched once from that repository and then cached.
 */
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[JSONSerializable]
	public abstract class DataSet
	{
		[Serialize]
		private string		m_name;
		[Serialize]
		private Country[]	m_countries;

		protected internal abstract Repository Repository {get;}

		protected object _padlock = new object();

		protected internal DataSet() {}
		protected internal DataSet(string name)
		{
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
		}
		
		public Country[] Countries
		{
			get
			{
				// This is a double-checked lock on _padlock. Repository.Countries is read on the
				// first call only, and later calls return the cached array.
				if(m_countries == null)
				{
					lock(_padlock)
					{
						if(m_countries == null)
						{
							m_countries = Repository.Countries;
						}
					}
				}
				
				return m_countries;
			}
		}
	}
}
