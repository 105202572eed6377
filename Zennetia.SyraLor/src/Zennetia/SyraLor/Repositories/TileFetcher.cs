using System;
using System.Threading;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// Fetches map tiles from a GeoStream server for its repository, at most
    /// <c>maxParallelFetches</c> at a time.
    /// </summary>
    internal sealed class TileFetcher : IDisposable
    {
        private readonly GeoStreamRepository repository;
        private readonly SemaphoreSlim slots;
        private readonly int minThreadPoolSize;
        private bool disposed;

        internal TileFetcher(GeoStreamRepository repository, int maxParallelFetches, int minThreadPoolSize)
        {
            this.repository = repository;
            this.minThreadPoolSize = minThreadPoolSize;
            slots = new SemaphoreSlim(Math.Max(1, maxParallelFetches));
            int workers, completion;
            ThreadPool.GetMinThreads(out workers, out completion);
            if (workers < minThreadPoolSize)
                ThreadPool.SetMinThreads(minThreadPoolSize, completion);
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            slots.Dispose();
        }
    }
}
