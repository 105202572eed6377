using System.Xml.Serialization;

using Zennetia.SyraLor.GeoStream.Authentication;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Abstract base for DataSets that depend on an external source. In general,
	/// these DataSets will be updated when the configuration file is loaded, and
	/// every time the file changes.
	/// </summary>
	public abstract class CachedDataSet : DataSet
	{
		/// <summary>
		/// Subclasses supply the repository through CreateRepository; it is built lazily and then
		/// reused.
		/// </summary>
		protected Repositories.Repository _repository = null;
		protected internal abstract Repositories.Repository CreateRepository();

		protected internal CachedDataSet() : base() { }
		protected internal CachedDataSet(string name) : base(name) { }

		protected internal override Repositories.Repository Repository
		{
			get
			{
				// Double-checked locking: the repository is created at most once, and only on
				// first access, and later reads skip the lock.
				if (_repository == null)
				{
					lock (_padlock)
					{
						if (_repository == null)
						{
							_repository = CreateRepository();
						}
					}
				}

				return _repository;
			}
		}
	}
}
