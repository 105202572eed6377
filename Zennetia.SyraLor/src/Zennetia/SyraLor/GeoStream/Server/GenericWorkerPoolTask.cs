/*
 * Wraps a plain delegate as a worker pool task, logging to the GeoStream log with the given
 * timeout, and gives each instance its own request key.
 */
using System;

using Zennetia.SyraLor.GeoStream.Logging;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
    [Unobfuscated]
    internal class GenericWorkerPoolTask : WorkerPoolTask
    {
        private readonly string _requestKey;
        private readonly Action _action;

        internal GenericWorkerPoolTask(WorkerPoolType type, Action action, string requestKeyPrefix, TimeSpan timeout)
            : base(type, GeoStreamSettings.GeoStreamLog, timeout)
        {
            _action = action;
            // The key is the prefix, an underscore, then a fresh GUID, so two tasks with the same
            // prefix still get different keys.
            _requestKey = string.Format("{0}_{1}", requestKeyPrefix, Guid.NewGuid());
        }

        public override string RequestKey
        {
            get { return _requestKey; }
        }

        public override void DoJob()
        {
            // Runs the delegate on the thread that calls DoJob.
            _action.Invoke();
        }
    }
}
