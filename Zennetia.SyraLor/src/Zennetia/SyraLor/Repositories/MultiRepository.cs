using System;
using System.Collections;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Transactional;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// Several local repositories used as one. Queries go to the repositories in the order they
    /// were added; a repository in use here cannot be disposed.
    /// </summary>
    public class MultiRepository : LocalRepository, IEnumerable<Repository>
    {
        private readonly List<LocalRepository> repositories = new List<LocalRepository>();

        public MultiRepository()
            : base(RepositoryNative.ConstructRepository())
        {
            Register();
        }

        public MultiRepository(LocalRepository[] repositories)
            : this()
        {
            if (repositories != null)
                foreach (var repository in repositories)
                    AddRepository(repository);
        }

        /// <summary>
        /// The data files (*.gbfs) found directly in <paramref name="directory"/>, in file-name
        /// order, used as one repository.
        /// </summary>
        /// <exception cref="System.IO.DirectoryNotFoundException">The directory does not exist.</exception>
        public MultiRepository(string directory)
            : this()
        {
            if (directory == null)
                throw new ArgumentNullException("directory");
            var files = System.IO.Directory.GetFiles(directory, "*.gbfs", System.IO.SearchOption.TopDirectoryOnly);
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
                AddRepository(new SimpleRepository(file));
        }

        /// <summary>
        /// Wraps a multi-repository the engine made, with the repositories it holds.
        /// </summary>
        internal MultiRepository(IntPtr native)
            : base(native)
        {
            Register();
            int count = RepositoryNative.GetRepositoryCount(native);
            for (int i = 0; i < count; i++)
            {
                var repository = GetRepositoryByPtr(RepositoryNative.GetRepository(native, i));
                repository.AcquireMultiUse();
                repositories.Add(repository);
            }
        }

        private void Register()
        {
            lock (padlock)
                nativeRepositories[Native] = new WeakReference(this);
        }

        public void AddRepository(LocalRepository repository)
        {
            repository.AcquireMultiUse();
            RepositoryNative.AddRepository(Native, repository.Native);
            repositories.Add(repository);
        }

        public void RemoveRepository(LocalRepository repository)
        {
            if (!repositories.Remove(repository))
                return;
            RepositoryNative.RemoveRepository(Native, repository.Native);
            repository.ReleaseMultiUse();
        }

        public IEnumerator<Repository> GetEnumerator()
        {
            foreach (var repository in repositories.ToArray())
                yield return repository;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void ApplyTo(Action<Repository> action)
        {
            foreach (var repository in repositories.ToArray())
                repository.ApplyTo(action);
        }

        public override List<SimpleRepository> GetRepositoriesForCountry(Country country)
        {
            var result = new List<SimpleRepository>();
            foreach (var repository in repositories)
                result.AddRange(repository.GetRepositoriesForCountry(country));
            return result;
        }

        public override Country[] GetCountriesIn(BoundingBox bb)
        {
            var result = new Set<Country>();
            foreach (var repository in repositories)
                result.AddRange(repository.GetCountriesIn(bb));
            return result.ToArray();
        }

        internal override bool SupportsCountry(Country country)
        {
            foreach (var repository in repositories)
                if (repository.SupportsCountry(country))
                    return true;
            return false;
        }

        internal override IGeoCoder GetGeoCoder(Country country)
        {
            foreach (var repository in repositories)
                if (repository.SupportsCountry(country))
                    return repository.GetGeoCoder(country);
            return null;
        }

        internal override CountryData[] GetCountryDatasets(Country country)
        {
            var result = new List<CountryData>();
            foreach (var repository in repositories)
                result.AddRange(repository.GetCountryDatasets(country));
            return result.ToArray();
        }

        internal override AutocompleteCore[] GetCountryGrids(Country country)
        {
            var result = new List<AutocompleteCore>();
            foreach (var repository in repositories)
                result.AddRange(repository.GetCountryGrids(country));
            return result.ToArray();
        }

        internal override TransactionalRepository[] GetTransactionalRepositories(string historyDir, bool readOnly, Country[] countries, BoundingBox bounds)
        {
            var result = new List<TransactionalRepository>();
            foreach (var repository in repositories)
                result.AddRange(repository.GetTransactionalRepositories(historyDir, readOnly, countries, bounds));
            return result.ToArray();
        }

        public override string VendorVersion
        {
            get { return JoinDistinct(r => r.VendorVersion); }
        }

        public override string CopyrightString
        {
            get { return JoinDistinct(r => r.CopyrightString); }
        }

        public override bool HasGlobalData
        {
            get
            {
                foreach (var repository in repositories)
                    if (repository.HasGlobalData)
                        return true;
                return false;
            }
        }

        public override Country[] Countries
        {
            get
            {
                var result = new Set<Country>();
                foreach (var repository in repositories)
                    result.AddRange(repository.Countries);
                return result.ToArray();
            }
        }

        public override string[] Regions
        {
            get
            {
                var result = new List<string>();
                foreach (var repository in repositories)
                    foreach (var region in repository.Regions)
                        if (!result.Contains(region))
                            result.Add(region);
                return result.ToArray();
            }
        }

        /// <summary>
        /// The driving side the first repository with the country gives.
        /// </summary>
        public override DrivingSide GetDrivingSide(Country country)
        {
            foreach (var repository in repositories)
                if (repository.HasCountry(country))
                    return repository.GetDrivingSide(country);
            return DrivingSide.Unknown;
        }

        private string JoinDistinct(Func<LocalRepository, string> value)
        {
            var parts = new List<string>();
            foreach (var repository in repositories)
            {
                var part = value(repository);
                if (!string.IsNullOrEmpty(part) && !parts.Contains(part))
                    parts.Add(part);
            }
            return string.Join(", ", parts.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var repository in repositories)
                    repository.ReleaseMultiUse();
                repositories.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
