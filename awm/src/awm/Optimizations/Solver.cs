/*
 * Abstract base for optimization solvers. Subclasses implement Solve and may override the no-op
 * SaveResult, Validate and Cleanup hooks. A shared Stopwatch lets them time steps and announce the
 * elapsed time through the Verbose message event. The resource manager and overwrite flag come
 * from the constructor and are kept for subclasses.
 */
using Zalnetec.Library.Controllers;
using zalnetec.awm.Optimizations.Solutions;
using System;
using System.Diagnostics;

namespace zalnetec.awm.Optimizations
{
    public abstract class Solver : Verbose
    {
        #region Fields

        protected bool overwriteResults = false;
        protected ResourceManager resources;
        protected Guid identifier;

        /// <summary>
        /// One stopwatch per solver, so timings cannot nest; each StartWatch resets it to zero
        /// before starting.
        /// </summary>
        private Stopwatch watch = new Stopwatch();

        #endregion
        #region Constructors

        public Solver(ResourceManager resources, bool overwriteResults) : base(false)
        {
            this.resources = resources;
            this.overwriteResults = overwriteResults;
        }
        #endregion
        #region Methods

        protected void StartWatch(string message)
        { 
            watch.Reset();
            watch.Start();
            
            if (!string.IsNullOrEmpty(message))
            {
                OnMessageAnnounced(message);
            }
        }

        protected void StartWatch()
        {
            StartWatch("");
        }

        /// <summary>
        /// Uses TimeSpan's default format, for example "Routing: 00:00:01.2345678", or the bare
        /// time when the message is empty.
        /// </summary>
        protected void StopWatch(string message)
        { 
            watch.Stop();
            if (string.IsNullOrEmpty(message))
            {
                OnMessageAnnounced(watch.Elapsed.ToString());
            }
            else
            {
                OnMessageAnnounced($"{message}: {watch.Elapsed.ToString()}");
            }
        }

        protected void StopWatch()
        { 
            StopWatch("");
        }

        public abstract Solution Solve();

        public override string ToString()
        {
            return GetType().Name;
        }

        #endregion

        public virtual void SaveResult()
        {
        }

        public virtual void Validate()
        {
        }

        public virtual void Cleanup()
        {
        }
    }
}
