/*
 * Runs one background thread that takes keys from a RouteCostCache's pending queue, computes the
 * matching matrix row from the route, and hands it back through CompleteEntry. The thread starts
 * in the constructor and loops until Terminated is set. When the queue is empty it blocks on the
 * cache's shared workAvailable event.
 */
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;
using System.Threading;

namespace NativeInterop
{
    internal class CostWorker
    {
        LocalRoute route;
        Thread thread;
        RouteCostCache matrixProvider;
        /// <summary>
        /// Read by the worker thread on each pass of its loop and set by RouteCostCache.Finish.
        /// </summary>
        bool terminated = false;

        public CostWorker(LocalRoute route, RouteCostCache matrixProvider)
        {
            this.matrixProvider = matrixProvider;
            EnsureThreadSafe(route, out this.route);
            thread = GBThread.CreateThread(new ThreadStart(this.Start), Repository.CurrentThreadRepository, "RouteCostWorker", ThreadPriority.Normal);
            thread.Start();
        }

        internal bool Terminated
        {
            get
            {
                return terminated;
            }
            set
            {
                terminated = value;
            }
        }

        void EnsureThreadSafe(LocalRoute route, out LocalRoute threadSafeRoute)
        {
            threadSafeRoute = route;
        }

        void Start()
        {
            while (true)
            {
                // Before exiting, the worker signals the auto-reset event again, so one more
                // sleeping worker wakes and sees its own flag; this passes each wakeup from Finish
                // along to the next worker.
                if (Terminated)
                {
                    matrixProvider.workAvailable.Set();
                    break;
                }

                CostCacheKey index = null;
                bool workIsAvailable;
                // Checks and dequeues under the queue's lock, the same lock EnqueueKey takes, so
                // two workers never take the same key.
                lock (matrixProvider.Pending)
                {
                    workIsAvailable = matrixProvider.Pending.Count > 0;
                    if (workIsAvailable)
                    {
                        index = matrixProvider.Pending.Dequeue();
                    }
                }

                if (!workIsAvailable)
                {
                    matrixProvider.workAvailable.WaitOne(); //wait until new work is queued
                }
                else
                {
                    MatrixRow row = CalculateRow(index);
                    matrixProvider.CompleteEntry(index, row);
                }
            }
        }

        MatrixRow CalculateRow(CostCacheKey index)
        {
            MatrixRow row = new MatrixRow();

            if (index.Mode == SortOrder.Ascending)
            {
                route.CalculateMatrixRowAtTime(out row.costs, out row.times, index.Time, index.Row);
            }
            else
            {
                route.CalculateMatrixRowWithoutTraffic(out row.costs, out row.times, index.Row);
            }

            return row;
        }
    }
}
