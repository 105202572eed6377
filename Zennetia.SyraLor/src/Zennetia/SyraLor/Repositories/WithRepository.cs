using System;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// Makes a repository the current thread's repository for the length of a using block,
    /// then restores the thread's own setting (which may be none, i.e. the default repository).
    /// </summary>
    internal sealed class WithRepository : IDisposable
    {
        private readonly Repository previous;
        private bool disposed;

        public WithRepository(Repository repository)
        {
            // The raw value is saved, so a thread that used the default before uses it again
            // after, even if the default changes meanwhile.
            previous = Repository.RawCurrentThreadRepository;
            Repository.CurrentThreadRepository = repository;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            Repository.CurrentThreadRepository = previous;
        }
    }
}
