/*
 * Wraps a native disk-backed B-tree handle opened from a file and forwards key lookups to native
 * code through a callback. The handle is closed at most once, by Dispose or by the finalizer.
 */
using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Indexes
{
    [Unobfuscated]
    internal class DiskBTree : IDisposable
    {
        private readonly string filename;
        private IntPtr btree;
        private bool disposed;

        public DiskBTree(string fname)
        {
            filename = fname;
            // A zero handle from the native open is reported as FileNotFoundException.
            btree = RepositoryNative.OpenDiskBTree(filename);
            if (btree == IntPtr.Zero)
                throw new System.IO.FileNotFoundException();
        }

        /// <summary>
        /// Leaves the handle as IntPtr.Zero, so disposing closes nothing.
        /// </summary>
        public DiskBTree()
        {
        }

        [Unobfuscated]
        public void Query(ulong key, BTreeResult callback, object obj)
        {
            // The native callback's second pointer is dropped, and the caller's obj is added as a
            // third argument.
            RepositoryNative.QueryDiskBTree(btree, key, delegate(IntPtr r, IntPtr unused, IntPtr data)
                {
                    callback(r, data, obj);
                });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // The flag is set before closing, so a second Dispose or the later finalizer does not
            // close the handle again.
            disposed = true;
            if (btree != IntPtr.Zero)
                RepositoryNative.CloseDiskBTree(btree);
        }

        ~DiskBTree()
        {
            Dispose(false);
        }
    }
}
