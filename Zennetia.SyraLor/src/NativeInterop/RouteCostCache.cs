/*
 * Answers cost and time queries between indices from source rows that a pool of CostWorker threads
 * computes on demand and stores in a shared table. A query builds a key from the source index and
 * a time rounded down to 15 minutes. The first time a key is seen, the query adds an empty entry
 * and queues the key, then blocks until a worker fills the entry through CompleteEntry. Finish
 * flags all workers and wakes them so their threads exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zennetia.SyraLor.Routing;
using System.Threading;

namespace NativeInterop
{
    internal class RouteCostCache : ITimeCostCalculator
    {
        internal Hashtable entries;
        Queue<CostCacheKey> queue = new Queue<CostCacheKey>();
        object syncRoot = new object();
        List<CostWorker> workers = new List<CostWorker>();
        internal AutoResetEvent workAvailable = new AutoResetEvent(false);

        internal RouteCostCache(LocalRoute route, int numWorkers)
        {
            entries = new Hashtable();
            for (int i = 0; i < numWorkers; i++)
            {
                workers.Add(new CostWorker(route, this));
            }
        }

        /// <summary>
        /// Times within the same 15-minute slot share a row; for example, 10:37:20 truncates to
        /// 10:30:00.
        /// </summary>
        static readonly TimeSpan timestampGranularity = new TimeSpan(0, 15, 0);
        internal static readonly DateTime NoTime = DateTime.MinValue;

        internal Queue<CostCacheKey> Pending
        {
            get
            {
                return queue;
            }
        }

        internal DateTime Truncate(DateTime time)
        {
            // Subtracts the remainder of the ticks modulo the granularity and keeps the Kind;
            // NoTime is tick zero, so it stays NoTime.
            DateTime timestamp = new DateTime(time.Ticks - (time.Ticks % timestampGranularity.Ticks), time.Kind);
            return timestamp;
        }

        double ITimeCostCalculator.CalculateCost(DateTime atTime, int fromIndex, int toIndex, MatchMode mode, SortOrder varyingCostFunction)
        {
            // Descending selects the traffic-free row, which all times share under the NoTime key.
            if (varyingCostFunction == SortOrder.Descending)
            {
                atTime = NoTime;
            }
            DateTime timestamp = Truncate(atTime);

            CacheEntry row;
            CostCacheKey index = new CostCacheKey(fromIndex, timestamp);

            if (!entries.ContainsKey(index))
            {
                // Checks again under syncRoot, so only one caller adds and queues a given key
                // while others reuse its entry.
                lock (syncRoot)
                {
                    if (!entries.ContainsKey(index))
                    {
                        row = new CacheEntry();
                        entries.Add(index, row);
                        EnqueueKey(index);
                    }
                    else
                    {
                        row = (CacheEntry)entries[index];
                    }
                }
            }
            else
            {
                row = (CacheEntry)entries[index];
            }

            // The row is stored before Ready is set, and a set ManualResetEvent stays set, so
            // later callers either skip the wait or pass straight through it.
            if (row.Row == null)
            {
                row.Ready.WaitOne();
            }

            MatrixRow workRow = row.Row;

            // MatchMode.Time reads the costs array; any other mode reads the times array.
            if (mode == MatchMode.Time)
            {
                return workRow.costs[toIndex];
            }
            return workRow.times[toIndex];
        }

        internal void CompleteEntry(CostCacheKey key, MatrixRow rowResult)
        {
            lock (syncRoot)
            {
                ((CacheEntry)entries[key]).Row = rowResult;
                ((CacheEntry)entries[key]).Ready.Set(); //Notify other threads that this row has been calculated
            }
        }

        internal void EnqueueKey(CostCacheKey key)
        {
            lock (queue)
            {
                CostCacheKey sharedKey = key;
                queue.Enqueue(sharedKey);
                workAvailable.Set(); //Notify a worker thread that queue is no longer empty
            }
        }

        void ITimeCostCalculator.Finish()
        {
            foreach (CostWorker worker in workers)
            {
                worker.Terminated = true;
                workAvailable.Set(); //set all handles, so that they terminate
            }
        }
    }
}
