/*
 * Computes directions between two route stops through a GeoStreamRepository, and can route through
 * a path service whose connection settings are copied onto each RemoteRoute. A caller sets
 * VehicleSpec, MessagesBundle and PathServiceConnection, then calls RecalculateRoute, which runs
 * CalculateRoute with the current shared cancellation token and leaves the outcome in Directions.
 * CancelRouteCalculation cancels that token under syncRoot from another thread. CalculateRoute
 * swaps in a fresh token when it finishes, so each token serves one calculation. For the length of
 * the call the calculator's repository becomes the thread's current repository, and the previous
 * one is restored afterwards.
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
    
    
    internal class GeoStreamRouteCalculator : IPathServiceHost, Zennetia.SyraLor.Navigation.IRouteCalculator, System.IDisposable, IStamped
    {
        private Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec;
        private Zennetia.SyraLor.Repositories.GeoStreamRepository repository;
        private Zennetia.SyraLor.Internationalization.MessagesBundle messagesBundle;
        private Zennetia.SyraLor.Routing.Directions directions;
        private PathServiceSettings pathServiceConnection;
        /// <summary>
        /// Shared by RecalculateRoute, which hands it to the calculation, and by
        /// CancelRouteCalculation; it is replaced under syncRoot after each calculation.
        /// </summary>
        private CancellationToken cancellationToken = new CancellationToken();
        private object syncRoot = new object();
        /// <summary>
        /// MinValue marks that no timestamp has been set; see IStamped.Timestamp.
        /// </summary>
        private System.DateTime currentTime = System.DateTime.MinValue;
        
        public GeoStreamRouteCalculator(Zennetia.SyraLor.Repositories.GeoStreamRepository repository) : 
                this(repository, null)
        {
        }
        
        public GeoStreamRouteCalculator(Zennetia.SyraLor.Repositories.GeoStreamRepository repository, Zennetia.SyraLor.Internationalization.MessagesBundle messagesBundle)
        {
            // A null repository falls back to the current thread's repository only when that one
            // is remote; otherwise construction fails with NoRemoteDataException. The as-cast
            // stores null when the remote repository is of another type.
            if ((repository == null))
            {
                if (Zennetia.SyraLor.Repositories.Repository.IsCurrentThreadRepositoryRemote)
                {
                    repository = global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository as Zennetia.SyraLor.Repositories.GeoStreamRepository;
                }
                else
                {
                    throw new NoRemoteDataException();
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
        
        public PathServiceSettings PathServiceConnection
        {
            get
            {
                return this.pathServiceConnection;
            }
            set
            {
                this.pathServiceConnection = value;
            }
        }
        
        public void UpdatePosition(Zennetia.SyraLor.Navigation.Position pos)
        {
        }
        
        System.DateTime IStamped.Timestamp
        {
            get
            {
                // MinValue means unset, so each read returns the local clock at that moment. Once
                // a time is assigned, every later calculation uses that fixed time until it is set
                // back to MinValue.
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
            // The bool from CalculateRoute is not used. Failures reach the caller as exceptions,
            // so a normal return yields true even when Directions ends up null.
            this.CalculateRoute(start, dest, strategy, routeProgress, this.cancellationToken);
            return true;
        }
        
        private bool CalculateRoute(Zennetia.SyraLor.RouteStop start, Zennetia.SyraLor.RouteStop end, Zennetia.SyraLor.Routing.RoutingStrategy strategy, Zennetia.SyraLor.Routing.RouteProgress routeProgress, CancellationToken token)
        {
            // Saves the raw thread repository and installs this calculator's repository; the
            // finally block puts the saved value back even when the calculation throws.
            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
            global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = this.repository;
            try
            {
                // Cleared first so that a run which throws leaves Directions null rather than
                // showing the previous run's result.
                this.Directions = null;
                Zennetia.SyraLor.Routing.RemoteRoute route = new Zennetia.SyraLor.Routing.RemoteRoute();
                route.Start = start;
                route.End = end;
                route.Strategy = strategy;
                route.VehicleSpec = this.vehicleSpec;
                route.CurrentTime = ((IStamped)this).Timestamp;
                // Path service options are applied only when settings exist and are enabled, so
                // UseContractionHierarchies is always true in this branch; otherwise the route
                // keeps its own defaults.
                if (((this.PathServiceConnection != null) 
                            && this.PathServiceConnection.IsEnabled))
                {
                    route.ContractionHierarchyServerHostName = this.PathServiceConnection.HostName;
                    route.ContractionHierarchyServerPort = this.PathServiceConnection.Port;
                    route.ContractionHierarchiesTimeout = this.PathServiceConnection.Timeout;
                    route.ContractionHierarchyAllowFallback = this.PathServiceConnection.AllowFallback;
                    route.ContractionHierarchyAllowDetour = this.PathServiceConnection.AllowDetour;
                    route.UseContractionHierarchies = this.PathServiceConnection.IsEnabled;
                    route.ContractionHierarchiesClientProperties = this.PathServiceConnection.Properties;
                }
                this.Directions = route.GetDirectionsNavigation(token);
                if ((this.Directions != null))
                {
                    // The bundle is attached only to a non-null result, and it is the one current
                    // at calculation time; later changes to MessagesBundle do not reach these
                    // directions.
                    this.Directions.MessagesBundle = this.messagesBundle;
                }
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                // A new token replaces the used one after every run, successful or not, so a
                // cancel aimed at this run does not carry into the next RecalculateRoute.
                lock (this.syncRoot)
                {
                    this.cancellationToken = new CancellationToken();
                }
                global::Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
            }
        }
        
        public void CancelRouteCalculation()
        {
            lock (this.syncRoot)
            {
                // Only a present token that is not yet cancelled gets cancelled. The lock keeps
                // this from racing with the token swap at the end of CalculateRoute.
                if (((this.cancellationToken != null) 
                            && (this.cancellationToken.IsCancellationRequested == false)))
                {
                    this.cancellationToken.Cancel();
                }
            }
        }
        
        public void Dispose()
        {
            // Disposing only cancels a running calculation; the repository and the directions stay
            // referenced.
            this.CancelRouteCalculation();
        }
    }
}
