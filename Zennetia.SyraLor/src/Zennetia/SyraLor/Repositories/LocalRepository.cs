/*
 * Wraps a native repository handle as an abstract managed repository. Construction takes a native
 * reference with AddRef and disposal gives it back with Release. A static table of weak
 * references, guarded by padlock, maps native pointers to wrappers, so GetRepositoryByPtr can
 * reuse a live wrapper or build a MultiRepository or SimpleRepository. AcquireMultiUse and
 * ReleaseMultiUse count the multi-repositories holding this one, switch finalization off and on,
 * and make Dispose refuse while the count is positive. Street and street-link lookups by location
 * are memoized in two bounded caches, each with its own lock, and ClearCaches drops both.
 */
using NativeInterop;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Transactional;

namespace Zennetia.SyraLor.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;

    public abstract class LocalRepository : Repository, IDisposable
    {
        /// <summary>
        /// Native handle; it is zero for the parameterless constructor and after disposal.
        /// </summary>
        private IntPtr _native;
        /// <summary>
        /// Number of multi-repositories currently using this repository; changed atomically by
        /// AcquireMultiUse and ReleaseMultiUse, and Dispose throws while it is above zero.
        /// </summary>
        protected internal int numMultis;
        /// <summary>
        /// Filled on the first read of DatasetHashCode; later reads never go back to native code.
        /// </summary>
        private int? _datasetHashCode;
        private bool isDisposed;
        /// <summary>
        /// Bound passed to each BoundedCache when it is created lazily.
        /// </summary>
        private const int CACHE_LIMIT = 100;
        /// <summary>
        /// Each cache has its own lock, so street and street-link lookups do not block each other.
        /// </summary>
        readonly object m_streetLinkCacheLocker = new object();
        readonly object m_streetCacheLocker = new object();
        BoundedCache<LatLon, StreetLink[]> m_streetLinkCache;
        BoundedCache<LatLon, Street[]> m_streetCache;

        #region nativeRepositories
        /// <summary>
        /// This object is used for protecting the nativeRepositories dictionary.
        /// </summary>
        protected internal static object padlock = new object();

        /// <summary>
        /// A dictionary relating native repositories to their corresponding managed wrapper objects.
        /// Protected by padlock.
        /// </summary>
        protected internal static Dictionary<IntPtr, WeakReference> nativeRepositories = new Dictionary<IntPtr, WeakReference>();        
        #endregion


        #region constructors

        /// <summary>
        /// Leaves Native zero and takes no native reference, so Dispose has nothing to release.
        /// </summary>
        internal LocalRepository()
        {
        }

        protected LocalRepository(IntPtr native)
        {
            Native = native;

            // A zero pointer is accepted without AddRef; Dispose then also skips Release, keeping
            // the reference count balanced.
            if (native != IntPtr.Zero)
            {
                RepositoryNative.AddRef(Native);
            }
        }
        #endregion

        internal IntPtr Native
        {
            get
            {
                return _native;
            }
            private set
            {
                _native = value;
            }
        }

        public override int DatasetHashCode
        {
            get
            {
                if (_datasetHashCode == null)
                    _datasetHashCode = RepositoryNative.GetDatasetHashCode(Native);

                return _datasetHashCode.Value;
            }
        }

        #region dispose methods
        /// <summary>
        /// The in-use check comes before the isDisposed test, so even a repeated Dispose throws
        /// while a multi-repository still holds this one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (numMultis > 0)
                throw new UnableToDisposeRepositoryException("Cannot dispose this repository as it is currently in use by " + numMultis + (numMultis > 1 ? " multi-repositories": " multi-repository"));

            if (isDisposed)
                return;

            // Removal and release share padlock with GetRepositoryByPtr, so a lookup cannot return
            // this wrapper while its handle is being released.
            lock (padlock)
            {
                nativeRepositories.Remove(Native);

                if (Native != IntPtr.Zero)
                {
                    RepositoryNative.Release(Native);
                    // Zeroing the handle after Release keeps Release from being called twice for
                    // the same handle.
                    Native = IntPtr.Zero;
                }
            }

            isDisposed = true;
            base.Dispose(disposing);
        }
        #endregion

        public override bool HasCountry(Country country)
        {
            // Linear search; true only when the country appears in Countries.
            return (Array.IndexOf(Countries, country) != -1);
        }

        internal virtual bool IsCountryLoadedEverywhere(Country country)
        {
            // Every sub-repository must report the country as loaded; an empty list yields true.
            var repos = GetRepositoriesForCountry(country);

            foreach (var repo in repos)
            {
                if (!repo.IsCountryLoadedEverywhere(country))
                    return false;
            }

            return true;
        }

        public abstract List<SimpleRepository> GetRepositoriesForCountry(Country country);
        public abstract Country[] GetCountriesIn(BoundingBox bb);
        internal abstract bool SupportsCountry(Country country);
        internal abstract IGeoCoder GetGeoCoder(Country country);
        internal abstract CountryData[] GetCountryDatasets(Country country);
        internal abstract AutocompleteCore[] GetCountryGrids(Country country);
        internal abstract TransactionalRepository[] GetTransactionalRepositories(string historyDir, bool readOnly, Country[] countries, BoundingBox bounds);

        #region utility methods
        internal void Refresh()
        {
            // Makes this native repository current for the calling thread.
            RepositoryNative.SetThreadCurrent(Native);
        }

        // This is required because the finalizer might otherwise be called while the repository is in use as a MultiRepository
        /// <summary>
        /// The single repositories this one holds (itself when it is not a multi-repository),
        /// nested multi-repositories flattened.
        /// </summary>
        internal IEnumerable<Repository> RepositoriesIncludedInMultiStore()
        {
            return GetSubRepositories();
        }

        internal void AcquireMultiUse()
        {
            // Finalization is switched off so the finalizer cannot release the handle while a
            // multi-repository depends on it.
            GC.SuppressFinalize(this);

            if (isDisposed)
                throw new ObjectDisposedException("LocalRepository");

            Interlocked.Increment(ref numMultis);
        }

        internal void ReleaseMultiUse()
        {
            Interlocked.Decrement(ref numMultis);
        
            // When the last multi-repository lets go, finalization is turned back on so an
            // undisposed wrapper can still be cleaned up.
            if (numMultis == 0) // Reregister for finalization
                GC.ReRegisterForFinalize(this);
        }

        /// <summary>
        /// Returns the live wrapper registered for ptr; if there is no entry, or its weak target
        /// has been collected, a new wrapper is created while padlock is still held.
        /// </summary>
        protected internal static LocalRepository GetRepositoryByPtr(IntPtr ptr)
        {
            LocalRepository repos = null;

            lock (padlock)
            {
                WeakReference reference;

                if (nativeRepositories.TryGetValue(ptr, out reference))
                {
                    repos = (LocalRepository) reference.Target;
                }

                if (repos == null)
                {
                    repos = CreateRepositoryFromPtr(ptr);
                }
            }

            return repos;
        }

        private static LocalRepository CreateRepositoryFromPtr(IntPtr ptr)
        {
            // A nonzero IsMulti result selects MultiRepository; zero selects SimpleRepository.
            if (RepositoryNative.IsMulti(ptr) != 0)
                return new MultiRepository(ptr);
            else
                return new SimpleRepository(ptr);
        }

        [Unobfuscated]
        internal virtual NormalizationProfile GetNormalizationProfile(Country country)
        {
            // The first sub-repository that reports the country as available supplies the profile;
            // if none does, a DataProblemException naming the country is thrown.
            var repos = GetRepositoriesForCountry(country);

            foreach (var repo in repos)
            {
                if (repo.IsCountryAvailable(country))
                    return repo.GetNormalizationProfile(country);
            }

            throw new DataProblemException("This repository does not have normalization data for " + CountryToString.GetRawName(country));
        }
        #endregion

        #region btree

        /// <summary>
        /// Query a BTree stored within this repository.
        /// </summary>
        /// <param name="filename">The name of the file for the BTree to query.</param>
        /// <param name="key">The key used to query the BTree.</param>
        /// <param name="bTreeResult">The callback to receive the results of the query.</param>
        [Unobfuscated]
        internal void QueryBTree(string filename, ulong key, BTreeResultHandler bTreeResult)
        {
            RepositoryNative.QueryBTree(Native, filename, key, bTreeResult);
        }

        internal void QueryNative(string filename, IntPtr journalContext, out int opened)
        {
            // Native code fills opened; the journal context is passed through unchanged.
            RepositoryNative.GetAllKeysAndPages(Native, filename, journalContext, out opened);
        }

        internal TransactionalRepository[] GetTransactionalRepositories(string historyDir, bool readOnly)
        {
            // Null countries and bounds are passed on to the abstract overload.
            return GetTransactionalRepositories(historyDir, readOnly, null, null);
        }

        internal void ClearCaches()
        {
            // Each cache is nulled under its own lock; the next lookup recreates it empty.
            lock (m_streetLinkCacheLocker)
            {
               m_streetLinkCache = null;
            }

            lock (m_streetCacheLocker)
            {
               m_streetCache = null;
            }
        }

        /// <summary>
        /// Checks the cache under its lock, creating the cache on first use; a hit returns the
        /// cached array.
        /// </summary>
        internal virtual StreetLink[] GetStreetLinks(LatLon location)
        {
            lock (m_streetLinkCacheLocker)
            {
                if (m_streetLinkCache == null)
                    m_streetLinkCache = new BoundedCache<LatLon, StreetLink[]>(CACHE_LIMIT);

                if (m_streetLinkCache.ContainsKey(location))
                    return m_streetLinkCache[location];
            }   

            // If a location isn't in the cache, don't lock m_streetLinkCacheLocker as it causes a deadlock
            StreetLink[] links = DataQuery.QueryLinks(new BoundingBox(new[] { location }));

            // The result is stored only if ClearCaches has not nulled the cache during the query.
            // If two threads miss on the same location, both query and the last write wins.
            lock (m_streetLinkCacheLocker)
                if (m_streetLinkCache != null)
                    m_streetLinkCache[location] = links;

            return links;
        }

        /// <summary>
        /// Same pattern as GetStreetLinks, but asks for streets of every StreetType at the single
        /// location.
        /// </summary>
        internal virtual Street[] GetStreets(LatLon location)
        {
            lock (m_streetCacheLocker)
            {
                if (m_streetCache == null)
                    m_streetCache = new BoundedCache<LatLon, Street[]>(CACHE_LIMIT);

                if (m_streetCache.ContainsKey(location))
                    return m_streetCache[location];
            }

            // If a location isn't in the cache, don't lock m_streetCacheLocker as it causes a deadlock
            Street[] streets = DataQuery.QueryStreets(new[] { location }, StreetType.ALL);

            // A ClearCaches call during the query means the result is returned but not cached.
            lock (m_streetCacheLocker)
                if (m_streetCache != null)
                    m_streetCache[location] = streets;

            return streets;
        }

        /// <summary>
        /// Marshalled as a Cdecl function pointer so that native BTree queries can call back into
        /// managed code with the btree, user-data and object pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [TypeName("BTreeResultHandler")]
        internal delegate void BTreeResultHandler(IntPtr btree, IntPtr userData,
                                                         IntPtr obj);

        #endregion

    }
}
