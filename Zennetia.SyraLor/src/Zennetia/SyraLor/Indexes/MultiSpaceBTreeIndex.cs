/*
 * Queries native index files reached through the current thread's local repository. BTree passes a
 * key query to LocalRepository.QueryBTree and hands each native result to a caller callback along
 * with a caller-supplied object. IndexFileHandle opens one native tree file for a path and
 * repository id. Its ReadEntries runs a query, then walks the native result iterator and copies
 * each result's uint items into a list keyed by the result's string. MultiFileIndex opens one
 * handle for each simple repository that has the key file, optionally filtered by country, merges
 * their entries and disposes them together.
 */
using System.Collections.Generic;
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.Indexes
{
		[Unobfuscated]
		internal class BTree
		{
			/// <summary>
			/// Only the path is stored; nothing is opened at construction, and each query passes
			/// the path to the repository again.
			/// </summary>
			string filename;

			public BTree(string fname)
			{
				filename = fname;
			}

			[Unobfuscated]
			public void Query(UInt64 key, BTreeResult callback, object obj)
			{
				// Only a LocalRepository can run the native query; any other repository, or none,
				// gives null here and leads to the exception below.
				LocalRepository localRep = Repository.CurrentThreadRepository as LocalRepository;
				if (localRep == null)
					throw new UnavailableOnGeoStreamException("Cannot open BTree from non-local repository");

				// The native delegate's middle pointer is dropped, and obj is passed through to
				// the callback unchanged.
				localRep.QueryBTree(filename, key,
					delegate(IntPtr a_result, IntPtr a_unused, IntPtr a_data)
					{
						callback(a_result, a_data, obj);
					}
					);
			}
		}
}

namespace NativeInterop
{
	internal class IndexFileHandle : IDisposable
	{
		/// <summary>
		/// Native handle from OpenBKTree, released only through Dispose by CloseBKTree.
		/// </summary>
		private IntPtr c_msb_index;

		public IndexFileHandle(string a_path, int a_repositoryId)
		{
			// The temporary native copy of the path is freed in finally, whether or not the open
			// throws.
			IntPtr pPath = NativeStrings.GetPointerFromString(a_path);
			try
			{
                c_msb_index = NativeMethods2.OpenBKTree(pPath, a_repositoryId);
			}
			finally
			{
				NativeStrings.freeStringPointer(pPath);
			}
		}

        public unsafe Dictionary<string, List<uint>> ReadEntries(string key)
        {
            var results = new Dictionary<string, List<uint>>();
            IntPtr geomIndex = NativeStrings.GetPointerFromString(key);
            try
            {
                NativeMethods2.QueryBKTree(c_msb_index, geomIndex);
            }
            finally
            {
                NativeStrings.freeStringPointer(geomIndex);
            }

            // The iterator is taken from the same handle after QueryBKTree has finished, so it
            // walks the results of that query.
            IntPtr queryResults = NativeMethods2.GetBKResultIterator(c_msb_index);
            try
            {
                while (NativeMethods2.BKResultIteratorMoveNext(queryResults) != 0)
                {
                    IntPtr idxPtr;
                    uint count;
                    // The count reported for the current result sizes the managed buffer that the
                    // items are then copied into.
                    NativeMethods2.BKResultGetResult(queryResults, out idxPtr, out count);
                    var buffer = new uint[count];
                    fixed (uint* a_buffer = &buffer[0])
                    {
                        NativeMethods2.BKResultGetResultItems(queryResults, a_buffer);
                    }
                    // If a later result carries the same string, its list replaces the earlier
                    // one.
                    results[NativeStrings.GetStringFromPointer(idxPtr)] = new List<uint>(buffer);
                }
            }
            finally
            {
                // Freed in finally so the iterator is released even if copying a result throws.
                NativeMethods2.FreeBKResultIterator(queryResults);
            }
            return results;
        }

		#region IDisposable Members

		private bool m_disposed = false;

		// Dispose() calls Dispose(true)
		public void Dispose()
		{
			Dispose(true);
		}

		~IndexFileHandle()
		{
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			// Both the explicit and the finalizer path close the native handle, and this flag
			// stops a second call from closing it again.
			if (m_disposed)
				return;

			NativeMethods2.CloseBKTree(c_msb_index);

			m_disposed = true;
		}

		#endregion
	}

    internal class MultiFileIndex : IDisposable
    {
        private bool m_disposed = false;
        /// <summary>
        /// Each open handle maps to the id of the repository it was opened from.
        /// </summary>
        private Dictionary<IndexFileHandle, uint> m_indexes = new Dictionary<IndexFileHandle, uint>();

        public MultiFileIndex(string a_key)
        {
            VerifyCurrentThreadRepositoryIsLocal();
            // The search recurses from a MultiRepository into each of its SimpleRepository
            // members.
            FindIndexes(Repository.CurrentThreadRepository, a_key);
        }

        public MultiFileIndex(string a_key, Country a_country)
        {
            VerifyCurrentThreadRepositoryIsLocal();
            FindIndexes(Repository.CurrentThreadRepository, a_key, a_country);
        }

        private void VerifyCurrentThreadRepositoryIsLocal()
        {
            if (!(Repository.CurrentThreadRepository is LocalRepository))
                throw new RepositoryLoadException("Current thread repository needs to be a local repository");
        }

        private void FindIndexes(Repository a_repository, string a_key)
        {
            var mRepo = a_repository as MultiRepository;
            if (mRepo != null)
            {
                foreach (SimpleRepository repo in mRepo)
                {
                    FindIndexes(repo, a_key);
                }
            }
            else
            {
                var slRepo = a_repository as SimpleRepository;
                // A handle is opened only when the repository reports that the key file exists, so
                // repositories without it add nothing.
                if (slRepo.FileExists(a_key))
                {
                    m_indexes[new IndexFileHandle(a_key, (int)slRepo.Id)] = slRepo.Id;
                }
            }
        }

        private void FindIndexes(Repository a_repository, string a_key, Country a_country)
        {
            var mRepo = a_repository as MultiRepository;
            if (mRepo != null)
            {
                // Only the repositories returned for the country are visited, and each is checked
                // again against its own Countries list.
                foreach (SimpleRepository repo in mRepo.GetRepositoriesForCountry(a_country))
                {
                    FindIndexes(repo, a_key, a_country);
                }
            }
            else
            {
                var slRepo = a_repository as SimpleRepository;
                if (ArrayUtils.Contains(slRepo.Countries, a_country)&&
                    slRepo.FileExists(a_key))
                {
                    m_indexes[new IndexFileHandle(a_key, (int)slRepo.Id)] = slRepo.Id;
                }
            }
        }

        ~MultiFileIndex()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Lists for the same key are concatenated across handles: if one handle returns "x" with 1
        /// and 2 and another returns "x" with 3, the result holds all three values for "x", in the
        /// order the handles are enumerated.
        /// </summary>
        public Dictionary<string, List<uint>> ReadAllEntries(string a_key)
        {
            var result = new Dictionary<string, List<uint>>();
            foreach (var index in m_indexes.Keys)
            {
                var indexresult = index.ReadEntries(a_key);
                foreach (var kvp in indexresult)
                {
                    if (!result.ContainsKey(kvp.Key))
                        result[kvp.Key] = new List<uint>();
                    result[kvp.Key].AddRange(kvp.Value);
                }
            }
            return result;
        }

        private void Dispose(bool disposing)
        {
            if (m_disposed)
                return;
            // Each handle is disposed here on both paths, including when called from the
            // finalizer.
            foreach (var index in m_indexes.Keys)
            {
                index.Dispose();
            }
            m_disposed = true;
        }
    }
}
