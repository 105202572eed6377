/*
 * Builds one repository for a named group of data sets. The constructor copies the subsets and
 * sets the dynamic ones aside. On a Repository read, a pending refresh on any dynamic subset, or
 * having no repository yet, refreshes those subsets. It then rebuilds a MultiRepository from the
 * distinct simple parts of the subsets' local repositories.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[JSONSerializable]
	internal class DataFolder : DataSet
	{
		private List<DataSet> _subsets;
		private IList<DynamicDataSet> _dynamicDataSets;
		
		private MultiRepository _repository;
		private object _lock = new object();

		private DataFolder() {}
		
		internal DataFolder(string name, IEnumerable<DataSet> subsets) : base(name)
		{
			_subsets		= new List<DataSet>(subsets);
			// Only the subsets that are DynamicDataSet land here, so refresh checks never touch
			// static subsets.
			_dynamicDataSets = ArrayUtils.OfType<DynamicDataSet>(subsets);
		}
		
		protected internal override Repository Repository
		{
			get
			{
				// When no dynamic subset reports a refresh, the repository built on an earlier
				// read is returned unchanged.
				bool refreshAvailable = ArrayUtils.Any<DynamicDataSet>(_dynamicDataSets, c => c.IsRefreshAvailable());
				if(refreshAvailable
				   || _repository == null) {
					lock(_lock) {
						if(refreshAvailable
						   || _repository == null) {
							RefreshDataSets();
							CreateRepository();
						}
					}
				}
				
				return _repository;
			}
		}

		private void RefreshDataSets()
		{
			foreach(var dynDataSet in _dynamicDataSets) {
				if(dynDataSet.IsRefreshAvailable()) {
					dynDataSet.Refresh();
				}
			}
		}
		
		private void CreateRepository()
		{
			var repos = new List<LocalRepository>(_subsets.Count);

			foreach(DataSet subset in _subsets)
			{
				// A subset whose Repository is not a LocalRepository is left out of the combined
				// repository.
				LocalRepository repo = subset.Repository as LocalRepository;
				
				if(repo != null)
					repos.Add(repo);
			}
			
			_repository = new MultiRepository(UniqueRepositories(repos).ToArray());
		}

        private static List<LocalRepository> UniqueRepositories(List<LocalRepository> unfilteredRepos)
        {
            // Each repository is flattened into its SimpleRepository parts and keyed by
            // DatasetHashCode. If two parts share a code, the one met later replaces the earlier
            // one.
            var dict = new Dictionary<int, LocalRepository>();
            foreach (var repo in unfilteredRepos)
            {
                foreach (var subRepo in repo.RepositoriesIncludedInMultiStore())
                {
                    if (subRepo is SimpleRepository)
                    {
                       dict[subRepo.DatasetHashCode] = subRepo as LocalRepository;
                    }
                }
            }
            return new List<LocalRepository>(dict.Values);
        }
    }
}
