using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using NativeInterop;
using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// The base of every source of map data: local data files (<see cref="LocalRepository"/>) and
    /// GeoStream servers (<see cref="GeoStreamRepository"/>). Each thread has a current repository
    /// that queries use; a thread that set none uses <see cref="Default"/>.
    /// </summary>
    public abstract class Repository : IDisposable
    {
        [ThreadStatic]
        private static Repository threadRepository;

        private static Repository defaultRepository;

        internal const RegexOptions DefaultRegexOptions = RegexOptions.CultureInvariant;

        /// <summary>
        /// The repository used by threads that have not set one of their own.
        /// </summary>
        public static Repository Default
        {
            get { return defaultRepository; }
            set { defaultRepository = value; }
        }

        /// <summary>
        /// The repository queries on this thread use: the one set on this thread, else
        /// <see cref="Default"/>.
        /// </summary>
        public static Repository CurrentThreadRepository
        {
            get { return threadRepository ?? defaultRepository; }
            set { threadRepository = value; }
        }

        /// <summary>
        /// The repository set on this thread only, null when the thread uses the default; save this
        /// one to restore the thread's state later.
        /// </summary>
        internal static Repository RawCurrentThreadRepository
        {
            get { return threadRepository; }
        }

        /// <summary>
        /// True when this thread's repository is a GeoStream server.
        /// </summary>
        internal static bool IsGeoStream
        {
            get { return CurrentThreadRepository is GeoStreamRepository; }
        }

        /// <summary>
        /// True when this thread has no data to work on: no repository at all, or the
        /// <see cref="UnconfiguredRepository"/> of a server thread that has not chosen a data
        /// set yet. Settings that need data (such as link edits) are then ignored.
        /// </summary>
        internal static bool s_NoneConfiguredMode
        {
            get
            {
                var repository = CurrentThreadRepository;
                return repository == null || repository is UnconfiguredRepository;
            }
        }

        internal static bool IsUsingGeoStream { get { return IsGeoStream; } }
        internal static bool IsGeoStreamRepositoryActive { get { return IsGeoStream; } }
        internal static bool IsGeoStreammed { get { return IsGeoStream; } }
        internal static bool IsGeoStreamRepositoryThread { get { return IsGeoStream; } }
        internal static bool InRepositoryCollection { get { return IsGeoStream; } }
        internal static bool HostedOnServer { get { return IsGeoStream; } }
        internal static bool IsCurrentThreadRepositoryRemote { get { return IsGeoStream; } }
        internal static bool IsNewDataStore { get { return IsGeoStream; } }

        /// <summary>
        /// True when this thread's repository reads local data files.
        /// </summary>
        internal static bool IsUseBinaryRepository
        {
            get { return CurrentThreadRepository is LocalRepository; }
        }

        internal static bool LocalGeoCoderNotOpen
        {
            get { return !IsUseBinaryRepository; }
        }

        /// <summary>
        /// True when this thread has a repository to query.
        /// </summary>
        public static bool IsAvailable
        {
            get { return CurrentThreadRepository != null; }
        }

        /// <summary>
        /// Nothing is drawn while this thread has no repository.
        /// </summary>
        internal static bool SuppressRendering
        {
            get { return !IsAvailable; }
        }

        public abstract int DatasetHashCode { get; }

        public string DatasetHashCodeString
        {
            get { return DatasetHashCode.ToString("X8", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The hash of the data covering <paramref name="bounds"/>; a repository that does not
        /// split its data by area returns the hash of the whole dataset.
        /// </summary>
        internal virtual string DatasetHashForBoundingBox(BoundingBox bounds, int hashVersion)
        {
            return DatasetHashCodeString;
        }

        public abstract string VendorVersion { get; }
        public abstract bool HasGlobalData { get; }
        public abstract string CopyrightString { get; }
        public abstract Country[] Countries { get; }
        public abstract string[] Regions { get; }
        public abstract bool HasCountry(Country country);
        public abstract DrivingSide GetDrivingSide(Country country);

        public virtual BoundingBox[] BoundingBoxes
        {
            get
            {
                var result = new List<BoundingBox>();
                foreach (var data in BoundingBoxData)
                {
                    if (data.BoundingBoxes != null)
                        result.AddRange(data.BoundingBoxes);
                }
                return result.ToArray();
            }
        }

        public virtual RepositoryBoundingBoxData[] BoundingBoxData
        {
            get
            {
                var result = new List<RepositoryBoundingBoxData>();
                ApplyTo(leaf =>
                {
                    if (leaf is SimpleRepository)
                        result.Add(new RepositoryBoundingBoxData
                        {
                            Name = leaf.ToString(),
                            Hash = leaf.DatasetHashCodeString,
                            BoundingBoxes = leaf.BoundingBoxes,
                            RepositoryType = leaf.DataKind
                        });
                });
                return result.ToArray();
            }
        }

        internal virtual RepositoryDataKind DataKind
        {
            get { return default(RepositoryDataKind); }
        }

        /// <summary>
        /// Runs <paramref name="action"/> on every single repository this one is made of, in
        /// cascade order; a single repository runs it on itself.
        /// </summary>
        internal virtual void ApplyTo(Action<Repository> action)
        {
            action(this);
        }

        /// <summary>
        /// The single repositories this one is made of.
        /// </summary>
        internal IEnumerable<Repository> GetSubRepositories()
        {
            return CascadeOrder();
        }

        internal IEnumerable<Repository> CascadeOrder()
        {
            var result = new List<Repository>();
            ApplyTo(result.Add);
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (defaultRepository == this)
                defaultRepository = null;
            if (threadRepository == this)
                threadRepository = null;
        }
    }
}
