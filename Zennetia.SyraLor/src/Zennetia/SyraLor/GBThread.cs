using System.Threading;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Creates the SDK's worker threads: background threads that run with a given repository as
    /// their current repository.
    /// </summary>
    internal static class GBThread
    {
        /// <summary>
        /// Creates (but does not start) a named background thread that sets
        /// <paramref name="repository"/> as its current repository before running
        /// <paramref name="start"/>.
        /// </summary>
        internal static Thread CreateThread(ThreadStart start, Repository repository, string name, ThreadPriority priority)
        {
            var thread = new Thread(() =>
            {
                Repository.CurrentThreadRepository = repository;
                start();
            });
            thread.IsBackground = true;
            thread.Name = name;
            thread.Priority = priority;
            return thread;
        }
    }
}
