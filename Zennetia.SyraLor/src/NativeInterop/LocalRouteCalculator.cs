/*
 * Moves route calculation off the caller's thread. Each request is recorded as a RouteRequest, and
 * one worker thread runs SynchronousLocalRouteCalculator on whichever request is current. The
 * worker publishes its result by setting recalculatedRoute to that same object, or by storing the
 * exception it threw. RecalculateRoute waits by joining the worker, while RecalculateRouteAsync
 * starts it and returns false until a later call with matching values finds the result ready.
 * Members that read directions check IsReady, so they reach the backing calculator only when no
 * request is pending and no error is waiting.
 */
using System;
using System.Threading;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Internationalization;
using Zennetia.SyraLor.Exceptions;


namespace NativeInterop
{
    /// <summary>
    /// Runs SynchronousLocalRouteCalculator on a background thread. All state here is guarded by lock(this).
    /// The worker takes the same lock, so a caller must never hold it while joining the worker.
    /// </summary>
    class LocalRouteCalculator: ILazyRouteCalculator, IRouteCalculator, IDisposable, IAsyncRouteCalculator, IStamped
    {
        /// <summary>
        /// Does the actual routing. Its calculation runs on the worker without the lock, so the
        /// members that read results check IsReady to stay off it while a request is pending.
        /// </summary>
        SynchronousLocalRouteCalculator backingRouteCalculator;
        /// <summary>
        /// Starts signalled so Dispose does not block when no calculation has ever run. It is reset
        /// when a worker is started and set again when the worker ends.
        /// </summary>
        ManualResetEvent backingCalculatorClosed = new ManualResetEvent(true);
        readonly LocalRepository localRepository;
        /// <summary>
        /// Vehicle for the next request: each RouteRequest snapshots it, and the worker copies it
        /// onto the backing calculator before calculating.
        /// </summary>
        VehicleSpec vehicleSpec;

        public LocalRouteCalculator(LocalRepository localRepo)
            : this(localRepo, null)
        {
        }

        public LocalRouteCalculator(LocalRepository localRepo, MessagesBundle bundle)
        {
            localRepository = localRepo;
            backingRouteCalculator = new SynchronousLocalRouteCalculator(localRepo, bundle);
        }

        public Directions Directions
        {
            get
            {
                lock (this)
                    return IsReady ? backingRouteCalculator.Directions : null;
            }
        }

        public VehicleSpec VehicleSpec
        {
            get
            {
                lock (this)
                    return vehicleSpec;
            }
            set
            {
                lock (this)
                    vehicleSpec = value;
            }
        }

        public MessagesBundle MessagesBundle
        {
            // MessagesBundle and the timestamp go to the backing calculator without taking the
            // lock, unlike the other members.
            get { return backingRouteCalculator.MessagesBundle; }
            set { backingRouteCalculator.MessagesBundle = value; }
        }

        public void UpdatePosition(Position pos)
        {
            lock (this)
            {
                // Position updates are dropped while a request is pending or an error is waiting.
                if (IsReady)
                    backingRouteCalculator.UpdatePosition(pos);
            }
        }

        /// <summary>
        /// Returns true if the directions are ready to be read.
        /// </summary>
        public bool IsReady
        {
            get
            {
                // Example: after RecalculateRouteAsync queues a request, routeToCalculate is set,
                // so this is false. When the worker finishes, recalculatedRoute equals it and this
                // is still false, until a matching call clears both.
                lock (this)
                    return routeToCalculate == null && recalculatedRoute == null && calculateException == null;
            }
        }

        DateTime IStamped.Timestamp
        {
            get { return ((IStamped)backingRouteCalculator).Timestamp; }
            set { ((IStamped)backingRouteCalculator).Timestamp = value; }
        }

        Thread calculationThread;
        /// <summary>
        /// Request the worker should compute. Each new request replaces it, and it is cleared once
        /// a result or error has been handed to a caller.
        /// </summary>
        RouteRequest routeToCalculate;
        /// <summary>
        /// Set by the worker to the very object in routeToCalculate when that request finished.
        /// Reference equality between the two marks a result that is ready to claim.
        /// </summary>
        RouteRequest recalculatedRoute;
        /// <summary>
        /// Error from the current request. The next RecalculateRoute or RecalculateRouteAsync call
        /// rethrows and clears it, whatever route that call asks for, and that call's own request
        /// is not recorded.
        /// </summary>
        Exception calculateException;
        #region IRouteCalculator Members

        public bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
        {

            Thread localCalculationThread = null;
            lock (this)
            {
                if (calculateException != null)
                {
                    var exc = calculateException;
                    calculateException = null;
                    throw exc;
                }

                // Check if we have requested this route before or if we have already calculated it.
                if (routeToCalculate != null && routeToCalculate.Destination == dest && routeToCalculate.Strategy == strategy && routeToCalculate.Progress == routeProgress && routeToCalculate.Vehicle.Equals(VehicleSpec))
                {
                    // If we already have the route, prepare for it to be read.
                    if (recalculatedRoute == routeToCalculate)
                    {
                        recalculatedRoute = routeToCalculate = null;
                        return true;
                    }
                    // The same request is still running, so remember the worker and wait on it
                    // outside the lock. Start is not compared, so a call that differs only in its
                    // start waits for the earlier request.
                    localCalculationThread = calculationThread;
                }

            }
            
            if (localCalculationThread != null)
            {
                localCalculationThread.Join();
                lock (this)
                {
                    if (calculateException != null)
                    {
                        var exc = calculateException;
                        calculateException = null;
                        throw exc;
                    }

                    // Clearing both makes IsReady true, so Directions can be read. It is null when
                    // the backing calculator built none, which gives false.
                    recalculatedRoute = routeToCalculate = null;
                    return Directions != null;
                }
            }
            else
            {
                lock (this)
                {
                    recalculatedRoute = null;
                    // A differing request replaces any pending one. A running worker notices the
                    // change after its current calculation and starts over on this request.
                    routeToCalculate = new RouteRequest { Start = start, Destination = dest, Strategy = strategy, Progress = routeProgress, Vehicle = VehicleSpec };
                    // Only one worker runs at a time: if one is alive, it picks up the new request
                    // and no second thread is started.
                    if (calculationThread == null)
                    {
                        calculationThread = GBThread.CreateThread(StartCalculationThread, localRepository, "Route Calculation Thread", ThreadPriority.Normal);
                        // Reset before Start so that a Dispose from now on waits for this worker.
                        backingCalculatorClosed.Reset();
                        calculationThread.Start();
                    }
                    localCalculationThread = calculationThread;
                }
                localCalculationThread.Join();

                lock (this)
                {
                    if (calculateException != null)
                    {
                        var exc = calculateException;
                        calculateException = null;
                        throw exc;
                    }

                    recalculatedRoute = routeToCalculate = null;
                    return Directions != null;
                }
            }
        }

        /// <summary>
        /// Returns true only when a matching request has finished. Otherwise it queues or keeps the
        /// request and returns false, so the caller repeats the same call until it gets true or an
        /// exception.
        /// </summary>
        public bool RecalculateRouteAsync(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
        {

            lock (this)
            {
                if (calculateException != null)
                {
                    var exc = calculateException;
                    calculateException = null;
                    throw exc;
                }
                // Check if we have requested this route before or if we have already calculated it.
                if (routeToCalculate != null && routeToCalculate.Destination == dest && routeToCalculate.Strategy == strategy && routeToCalculate.Progress == routeProgress && routeToCalculate.Vehicle.Equals(VehicleSpec))
                {
                    // If we already have the route, prepare for it to be read.
                    if (recalculatedRoute == routeToCalculate)
                    {
                        recalculatedRoute = routeToCalculate = null;
                        return true;
                    }
                    // The matching request is still being calculated.
                    return false;
                }

                recalculatedRoute = null;
                routeToCalculate = new RouteRequest { Start = start, Destination = dest, Strategy = strategy, Progress = routeProgress, Vehicle = VehicleSpec };
                if (calculationThread == null)
                {
                    calculationThread = GBThread.CreateThread(StartCalculationThread, localRepository, "Route Calculation Thread", ThreadPriority.Normal);
                    backingCalculatorClosed.Reset();
                    calculationThread.Start();
                }
                return false;
            }
            
        }

        /// <summary>
        /// Worker body. It loops until the request it has just finished or failed on is still the
        /// current one.
        /// </summary>
        void StartCalculationThread()
        {
            backingCalculatorClosed.Reset();
            try
            {
                while (true)
                {
                    RouteRequest route;
                    lock (this)
                    {
                        // Take the request under the lock. The calculation below runs outside it,
                        // so callers can replace the request, read state or cancel meanwhile.
                        route = routeToCalculate;
                    }

                    try
                    {
                        if (!backingRouteCalculator.VehicleSpec.Equals(VehicleSpec)) //This is right, VehicleSpec except in very specific circumstances will not have equals defined by reference.
                            backingRouteCalculator.VehicleSpec = VehicleSpec;
                        backingRouteCalculator.RecalculateRoute(route.Start, route.Destination, route.Strategy, route.Progress);


                        lock (this)
                        {
                            // If a newer request arrived during the calculation, this result is
                            // dropped and the loop computes the newer one. Example: A is queued
                            // and the worker starts A; the caller then queues B; A finishes, A is
                            // not B, so the loop takes B.
                            if (route == routeToCalculate)
                            {
                                recalculatedRoute = route;
                                // Clearing the thread under the lock means the next request starts
                                // a new worker.
                                calculationThread = null;
                                break;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        lock (this)
                        {
                            // An error from a superseded request is discarded and the loop moves
                            // on to the current request.
                            if (route == routeToCalculate)
                            {
                                calculateException = exc;
                                // We don't want to recalculate the same route, so just clear the route pending.
                                routeToCalculate = null;
                                recalculatedRoute = null;
                                calculationThread = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Signals Dispose even when the worker leaves through an exception.
                backingCalculatorClosed.Set();
            }
        }

        /// <summary>
        /// Cancels any calculation in progress and blocks until the worker has ended, returning at
        /// once if none ran. Only then is the backing calculator disposed.
        /// </summary>
        public void Dispose()
        {
            backingRouteCalculator.RequestCancel();
            backingCalculatorClosed.WaitOne();
            backingRouteCalculator.Dispose();
        }

        public bool DescribeNext()
        {
            lock (this)
                return IsReady && backingRouteCalculator.DescribeNext();
        }

        public bool Completed
        {
            get
            {
                lock (this)
                    return IsReady && backingRouteCalculator.Completed;
            }
        }

        public bool IsRouteLegal()
        {
            lock (this)
                return IsReady && backingRouteCalculator.IsRouteLegal();
        }

        public void CancelRouteCalculation()
        {
            // Does not clear the pending request. The worker still finishes it, then publishes a
            // result or stores the error it throws.
            backingRouteCalculator.RequestCancel();
        }


        /// <summary>
        /// Parameters of one request. Its identity, not its contents, tells the worker whether the
        /// request it finished is still current.
        /// </summary>
        internal class RouteRequest
        {
            public RouteStop Start;
            public RouteStop Destination;
            public RoutingStrategy Strategy;
            public RouteProgress Progress;
            public VehicleSpec Vehicle;
        }

        
        #endregion
    }
}
