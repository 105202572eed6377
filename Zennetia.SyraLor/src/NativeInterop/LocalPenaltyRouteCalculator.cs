/*
 * Computes directions between two route stops from a LocalRepository, building a disposable Route
 * for each call. RecalculateRoute passes the current shared cancellation token to CalculateRoute.
 * In its finally block it replaces that token under syncRoot, so the next call starts uncancelled,
 * and CancelRouteCalculation cancels the same token from another thread. CalculateRoute makes the
 * calculator's repository the thread's current repository, forces a full garbage collection, runs
 * the route and stores the result in Directions before it restores the prior repository. Setting a
 * truck vehicle spec first calls SyraLorLicense.RequireTruckAttributes.
 */
namespace NativeInterop
{
    using System;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Concurrency;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Internationalization;
    using Zennetia.SyraLor.Navigation;
    using Zennetia.SyraLor.Repositories;
    using Zennetia.SyraLor.Routing;
    
    
    internal class LocalPenaltyRouteCalculator : Zennetia.SyraLor.Navigation.IRouteCalculator, System.IDisposable, IStamped
    {
        private readonly Zennetia.SyraLor.Repositories.LocalRepository repository;
        private Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec;
        private Zennetia.SyraLor.Internationalization.MessagesBundle messagesBundle;
        private Zennetia.SyraLor.Routing.Directions directions;
        /// <summary>
        /// This field is never null, because it is initialised here and only ever replaced with a
        /// new instance; that is why CancelRouteCalculation skips a null check.
        /// </summary>
        private CancellationToken cancellationToken = new CancellationToken();
        private object syncRoot = new object();
        private System.DateTime currentTime = System.DateTime.MinValue;
        
        public LocalPenaltyRouteCalculator(Zennetia.SyraLor.Repositories.LocalRepository repository) : 
                this(repository, null)
        {
        }
        
        public LocalPenaltyRouteCalculator(Zennetia.SyraLor.Repositories.LocalRepository repository, Zennetia.SyraLor.Internationalization.MessagesBundle messagesBundle)
        {
            // Without an explicit repository, the thread's current repository is used only if it
            // is a LocalRepository. Any other type, or none at all, raises NoLocalDataException.
            if ((repository == null))
            {
                if ((Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository is Zennetia.SyraLor.Repositories.LocalRepository))
                {
                    repository = ((Zennetia.SyraLor.Repositories.LocalRepository)(global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository));
                }
                else
                {
                    throw new NoLocalDataException();
                }
            }
            this.repository = repository;
            this.messagesBundle = messagesBundle;
        }
        
        public Zennetia.SyraLor.Routing.Directions Directions
        {
            get
            {
                return this.directions;
            }
            private set
            {
                this.directions = value;
            }
        }
        
        public Zennetia.SyraLor.Routing.VehicleSpec VehicleSpec
        {
            get
            {
                return this.vehicleSpec;
            }
            set
            {
                // A bit test on VehicleType means any spec carrying the Truck flag, even combined
                // with other flags, triggers the license check first. If that check throws, the
                // previous spec stays in place.
                if (((value.VehicleType & Zennetia.SyraLor.Routing.VehicleType.Truck) 
                            != 0))
                {
                    Zennetia.SyraLor.Internal.SyraLorLicense.RequireTruckAttributes();
                }
                this.vehicleSpec = value;
            }
        }
        
        public Zennetia.SyraLor.Internationalization.MessagesBundle MessagesBundle
        {
            get
            {
                return this.messagesBundle;
            }
            set
            {
                this.messagesBundle = value;
            }
        }
        
        public void UpdatePosition(Zennetia.SyraLor.Navigation.Position pos)
        {
        }
        
        System.DateTime IStamped.Timestamp
        {
            get
            {
                // MinValue means unset, so each read returns the live local clock; an assigned
                // time stays fixed until it is reset to MinValue.
                if ((this.currentTime == System.DateTime.MinValue))
                {
                    return System.DateTime.Now;
                }
                return this.currentTime;
            }
            set
            {
                this.currentTime = value;
            }
        }
        
        public bool RecalculateRoute(Zennetia.SyraLor.RouteStop start, Zennetia.SyraLor.RouteStop dest, Zennetia.SyraLor.Routing.RoutingStrategy strategy, Zennetia.SyraLor.Routing.RouteProgress routeProgress)
        {
            try
            {
                // Returns CalculateRoute's result, which is true on every normal return; errors
                // arrive as exceptions.
                return this.CalculateRoute(start, dest, strategy, routeProgress, this.cancellationToken);
            }
            catch
            {
                throw;
            }
            finally
            {
                // The token swap sits here, so it runs after CalculateRoute's finally block has
                // already restored the repository, whether the calculation returned or threw.
                lock (this.syncRoot)
                {
                    this.cancellationToken = new CancellationToken();
                }
            }
        }
        
        private bool CalculateRoute(Zennetia.SyraLor.RouteStop start, Zennetia.SyraLor.RouteStop end, Zennetia.SyraLor.Routing.RoutingStrategy strategy, Zennetia.SyraLor.Routing.RouteProgress routeProgress, CancellationToken token)
        {
            // Saves the raw thread repository before installing this calculator's repository; the
            // finally block restores it on return or exception.
            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
            global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = this.repository;
            try
            {
                // Cleared first so that a run which throws leaves Directions null rather than
                // stale.
                this.Directions = null;
                // Forces a collection of every generation before each Route is built, so every
                // calculation pays that cost up front.
                System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                // The Route is disposed when the block exits, after its directions have been
                // stored, on both return and exception.
                using (Zennetia.SyraLor.Routing.Route route = new Zennetia.SyraLor.Routing.Route())
                {
                    route.Start = start;
                    route.End = end;
                    route.Strategy = strategy;
                    route.VehicleSpec = this.vehicleSpec;
                    route.CurrentTime = ((IStamped)this).Timestamp;
                    this.Directions = route.GetDirections(token);
                    if ((this.Directions != null))
                    {
                        // The bundle is attached only to a non-null result; later MessagesBundle
                        // changes do not reach directions that were already computed.
                        this.Directions.MessagesBundle = this.messagesBundle;
                    }
                    return true;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
            }
        }
        
        public void CancelRouteCalculation()
        {
            lock (this.syncRoot)
            {
                // The lock stops this from cancelling the token at the same moment
                // RecalculateRoute's finally block replaces it.
                if ((this.cancellationToken.IsCancellationRequested == false))
                {
                    this.cancellationToken.Cancel();
                }
            }
        }
        
        public void Dispose()
        {
            // Disposing only requests cancellation; nothing else is released.
            this.CancelRouteCalculation();
        }
    }
}
