/*
 * Converts a RouteStop to and from the unmanaged RouteStopFullUnmanaged struct used by native
 * routing calls. Reading NativeStop builds a fresh struct from the stop and hands the shared
 * buffers list to AccessPath.MakeUnmanaged for the approach and departure paths. Dispose or the
 * finalizer later frees every pointer in that list with FreeHGlobal, so the struct must be used
 * before disposal. Writing NativeStop copies native results back into the Costs, Distances and
 * Times arrays and into the stop's location, heading, timing, speed and direct flag.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.InternalAPI.Routing.AccessPath;
using Zennetia.SyraLor.Routing;
using System.Collections.Generic;

namespace NativeInterop
{
    internal class RouteStopMarshaler : IDisposable
    {
        public RouteStop Stop;

        public double[] Costs;
        public double[] Distances, Times;

        private bool disposed;
        /// <summary>
        /// Unmanaged blocks released by Dispose; the list is set to null after freeing, so a second
        /// Dispose does nothing.
        /// </summary>
        private List<IntPtr> buffers = new List<IntPtr>();

        public RouteStopMarshaler(RouteStop stop)
        {
            Stop = stop;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RouteStopMarshaler()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both the explicit and the finalizer path free the blocks, because they are unmanaged
        /// memory and the disposing flag changes nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (buffers != null)
            {
                for (int i = 0; i < buffers.Count; i++)
                    Marshal.FreeHGlobal(buffers[i]);
                buffers = null;
            }
            disposed = true;
        }


        internal RouteStopFullUnmanaged NativeStop
        {
            get
            {
                // Booleans cross to native code as 1 or 0 integers.
                RouteStopFullUnmanaged destination = new RouteStopFullUnmanaged
                    {
                        IsWaypoint = (Stop is Waypoint) ? 1 : 0,
                        Location = Stop.Location,
                        Heading = Stop.Heading,
                        TimeSincePreviousStop = Stop.TimeSincePreviousStop,
                        Speed = Stop.Speed,
                        DirectToNext = Stop.DirectToNext ? 1 : 0,
                        NumCosts = 0
                    };

                // A null Approaches list leaves NumApproaches and Approaches at their default zero
                // values; Departures below work the same way.
                if (Stop.Approaches != null)
                {
                    destination.NumApproaches = (uint) Stop.Approaches.Count;
                    destination.Approaches = AccessPath.MakeUnmanaged(Stop, Stop.Approaches, buffers);
                }

                if (Stop.Departures != null)
                {
                    destination.NumDepartures = (uint) Stop.Departures.Count;
                    destination.Departures = AccessPath.MakeUnmanaged(Stop, Stop.Departures, buffers);
                }

                return destination;
            }

            set
            {
                // NumCosts sets the length of all three arrays; with a zero Costs pointer the
                // Costs array keeps its previous value.
                if (value.Costs != IntPtr.Zero)
                {
                    Costs = new double[value.NumCosts];
                    Marshal.Copy(value.Costs, Costs, 0, value.NumCosts);
                }

                // Times is read whenever Distances is present, so native code must fill both or
                // neither.
                if (value.Distances != IntPtr.Zero)
                {
                    Distances = new double[value.NumCosts];
                    Times = new double[value.NumCosts];
                    Marshal.Copy(value.Distances, Distances, 0, value.NumCosts);
                    Marshal.Copy(value.Times, Times, 0, value.NumCosts);
                }

                // Any nonzero value counts as true.
                Stop.DirectToNext = value.DirectToNext != 0;
                Stop.Location = value.Location;
                Stop.Heading = value.Heading;
                Stop.TimeSincePreviousStop = value.TimeSincePreviousStop;
                Stop.Speed = value.Speed;
            }
        }
    }
}
