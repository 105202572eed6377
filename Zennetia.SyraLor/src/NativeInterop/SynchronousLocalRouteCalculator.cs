/*
 * Computes a route on the calling thread, then hands out directions step by step from the
 * generator that the calculation produces. RecalculateRoute and DescribeNext point the thread's
 * current repository at the local repository while they run and restore the previous one in a
 * finally block. Each calculation discards the previous generator but keeps the constraint
 * violations it recorded. When the network was invalid or the last legality check failed, it also
 * keeps the remembered illegal U-turns. IsRouteLegal feeds into the next calculation through
 * cachedIsRouteLegal.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Internationalization;

namespace NativeInterop
{
    class SynchronousLocalRouteCalculator : ILazyRouteCalculator, IRouteCalculator, IDisposable, IStamped
    {
        private static readonly ILogger log = Log.WithCategory("nav");

        /// <summary>
        /// Generator from the last successful calculation. It is null before any calculation and
        /// once a recalculation begins, which makes Directions null, Completed true and
        /// DescribeNext false.
        /// </summary>
        DirectionBuilder calcState;
        MessagesBundle messagesBundle;
        LocalRoute localRoute;
        /// <summary>
        /// Starts false, so the first calculation takes the illegal-U-turn carry-over and the full
        /// network reset. It changes only in IsRouteLegal.
        /// </summary>
        bool cachedIsRouteLegal;
        private readonly LocalRepository localRepository;
        private bool disposed;

        public SynchronousLocalRouteCalculator(LocalRepository localRepository)
            : this(localRepository, null)
        {
        }

        /// <summary>
        /// Replaced at the start of every calculation, so a cancel made before RecalculateRoute
        /// does not reach the calculation that call starts.
        /// </summary>
        CancellationToken cancellationToken = new CancellationToken();

        /// <summary>
        /// MinValue means unset, and the timestamp then reads as the current local time.
        /// </summary>
        DateTime dateTime = DateTime.MinValue;

        public SynchronousLocalRouteCalculator(LocalRepository localRepository, MessagesBundle bundle)
        {
            this.messagesBundle = bundle;
            localRoute = new LocalRoute();
            
            

            // With no repository given, the thread's current one is used only if it is a
            // LocalRepository; otherwise construction throws.
            if (localRepository == null)
            {
                if (Repository.CurrentThreadRepository is LocalRepository)
                    localRepository = Repository.CurrentThreadRepository as LocalRepository;
                else
                    throw new NoLocalDataException();
            }
            this.localRepository = localRepository;
        }

        public Directions Directions
        {
            get
            {
                if( calcState == null )
                    return null;
                else
                    return calcState.RouteDirections;
            }
        }

        public bool DescribeNext()
        {
            if( calcState == null )
                return false;
            // Saves the thread's repository so the finally block can put it back.
            var oldRepo = Repository.RawCurrentThreadRepository;
            Repository.CurrentThreadRepository = localRepository;
            try
            {
                return calcState.TryAdvance();
            }
            finally
            {
                Repository.CurrentThreadRepository = oldRepo;
            }
        }

        public bool Completed
        {
            get
            {
                if( calcState == null )
                    return true;
                else
                    return calcState.IsAtEnd;
            }
        }

        public VehicleSpec VehicleSpec
        {
            get { return localRoute.VehicleSpec; }
            set { localRoute.VehicleSpec = value; }
        }

        public MessagesBundle MessagesBundle
        {
            get { return messagesBundle; }
            set { messagesBundle = value; }
        }

        public bool IsRouteLegal()
        {
            if (calcState == null)
                return false;

            // A legal route whose generator is at its end is culled, using the token of the last
            // calculation.
            cachedIsRouteLegal = calcState.TryRememberIllegalUturns();
            if (cachedIsRouteLegal && calcState.IsAtEnd)
                calcState.CullRoute(cancellationToken);

            return cachedIsRouteLegal;
        }

        public void UpdatePosition(Position pos)
        {
        }

        DateTime IStamped.Timestamp
        {
            get { return dateTime == DateTime.MinValue ? DateTime.Now : dateTime; }
            set { dateTime = value; }
        }

        public bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
        {
            cancellationToken = new CancellationToken();
            var oldRepo = Repository.RawCurrentThreadRepository;
            Repository.CurrentThreadRepository = localRepository;
            try
            {
                log.Info("Routing from {0} to {1}", start.Location, dest.Location);

                ConstraintLinks[] violations;

                // Violations from the previous directions are passed to every re-remembered U-turn
                // below. With no previous directions, an empty array is used.
                if (calcState != null
                    && calcState.RouteDirections != null
                    && calcState.RouteDirections.m_allViolations != null)
                {
                    violations = calcState.RouteDirections.m_allViolations;
                }
                else
                {
                    violations = new ConstraintLinks[0];
                }

                // Cleared before recalculating, so if the calculation throws, no directions are
                // reported rather than the old ones.
                calcState = null;

                localRoute.ForceRecalculate();
                localRoute.Strategy = strategy;
                localRoute.Start = start;
                if (localRoute.End != dest)
                    localRoute.End = dest;
                localRoute.CurrentTime = ((IStamped)this).Timestamp;

                List<RouteSegmentBase> illegalUturns = null;

                // The list is captured before the network is loaded and reset. It is re-applied
                // only for U-turns whose start intersection exists in the newly loaded network.
                if (!localRoute.NetworkValid || !cachedIsRouteLegal)
                {
                    illegalUturns = localRoute.routing.RememberedIllegalUTurns;
                }

                localRoute.RouteProgress = routeProgress;
                localRoute.LoadNetwork(true, true, RouteTypes.PointToPoint, cancellationToken);

                if (!cachedIsRouteLegal)
                    localRoute.routing.ResetNetwork(RouteResetType.Full);

                if (illegalUturns != null)
                {
                    foreach (RouteSegmentBase inter in illegalUturns)
                    {
                        if (localRoute.routing.QueryIntersection(inter.StartLocation) != null)
                        {
                            localRoute.routing.RememberIllegalUturn(inter, violations);
                        }
                    }
                }
                localRoute.Calculate(LocalRoute.CalculationMode.None, RouteTypes.PointToPoint, null, messagesBundle, cancellationToken);

                calcState = localRoute.BeginGenerator();

                log.Info("Route found");

                // Always true on success; failures surface as exceptions.
                return true;
            }
            finally
            {
                Repository.CurrentThreadRepository = oldRepo;
            }
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs at most once. The finalizer passes false, so localRoute is then only dropped, not
        /// disposed.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;

            if (disposing)
            {
                localRoute.Dispose();
            }

            localRoute = null;

            calcState = null;
        }

        ~SynchronousLocalRouteCalculator()
        {
            ReleaseResources(false);
        }

        internal void RequestCancel()
        {
            // Affects only the token of the calculation in progress or last run.
            cancellationToken.Cancel();
        }

        public void CancelRouteCalculation()
        {
            RequestCancel();
        }
    }
}
