/*
 * Wraps a delegate as a work-intensive worker-pool task that logs to
 * GeoStreamSettings.GeoStreamLog and has a fixed 60-second timeout. DoJob runs the delegate on the
 * calling thread, and RequestKey returns the key given at construction.
 */
using System;
using Zennetia.SyraLor.GeoStream.Server;

namespace Zennetia.SyraLor.GeoStream.Server.Facade {
    public class FacadeWorkerPoolTask : WorkerPoolTask {

        private readonly Action action;
        private readonly string requestKey;

        static readonly TimeSpan defaultTimeout = TimeSpan.FromSeconds(60);

        public FacadeWorkerPoolTask(Action action, string requestKey ) : base(WorkerPoolType.WorkIntensive, GeoStreamSettings.GeoStreamLog, defaultTimeout) {
            this.action = action;
            this.requestKey = requestKey;
        }

        public override string RequestKey {
            get { return requestKey; }
        }

        /// <summary>
        /// Exceptions thrown by the action propagate out of DoJob unchanged.
        /// </summary>
        public override void DoJob() {
            action();
        }
        
    }
}
