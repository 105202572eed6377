using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internal.Routing;
using Zennetia.SyraLor.Repositories;
using CancellationToken = Zennetia.SyraLor.Concurrency.CancellationToken;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A routing session on the native router: owns the native Router*, hands it the stops and the
    /// strategy, and turns what it returns (intersections, appearances, constraints) into managed
    /// objects, kept in the session's <see cref="Network"/>.
    /// </summary>
    [Unobfuscated]
    internal class NativeRouting : IRoutingSession
    {
        /// <summary>Progress of a calculation in percent, called by the router.</summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void RouteProgressCallback(double percentComplete);

        private static readonly DateTime RoutingEpoch = new DateTime(1970, 1, 1);

        private IntPtr routingPtr;
        private RoutingStrategy strategy;
        private VehicleSpec vehicleSpec;
        private DateTime currentTime = DateTime.Now;
        private bool recordJournal;
        private bool disposed;

        // kept referenced while the router may call it
        private readonly RouteProgressCallback progressCallback;

        /// <summary>The directions last made with the session; only a weak reference is held.</summary>
        internal WeakReference weakDirsRef = new WeakReference(null);

        public NativeRouting()
        {
            InterDescs = new Dictionary<IntersectionAppearance, IntersectionDescription>();
            RememberedIllegalUTurns = new List<RouteSegmentBase>();
            Virtuals = new LinkedList<RoutedIntersection>();
            RoutingNetwork = new Network(this);
            SegmentWeight = 100;
            progressCallback = OnProgress;
        }

        ~NativeRouting()
        {
            Dispose(false);
        }

        #region time and flags

        /// <summary>A time as the router counts it: seconds since 1970-01-01 (of the time as given).</summary>
        internal static long ConvertRoutingTime(DateTime time)
        {
            return (long)(time - RoutingEpoch).TotalSeconds;
        }

        /// <summary>The time of a router time (seconds since 1970-01-01).</summary>
        internal static DateTime ConvertRoutingTime(ulong seconds)
        {
            return RoutingEpoch.AddSeconds(seconds);
        }

        /// <summary>The route flags of a link, read from the repository that holds it.</summary>
        internal static RouteFlag GetRouteFlag(FeatureInfo linkId, int flagIndex)
        {
            return SimpleRepository.GetById(linkId.file).GetRouteFlag(flagIndex);
        }

        #endregion

        #region constraints

        /// <summary>One constraint as the router returns it.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LinkConstraintData
        {
            public ulong fromLinkId;
            public uint milesPerHour;
            public uint penaltyCentiseconds;
            public IntPtr links;          // uint64*
            public int numLinks;
            public int isDynamic;
            public int isRoadEdit;
            public LatLon startLocation;
            public LatLon endLocation;
            public IntPtr conditions;     // ConditionBlock*
            public int numConditions;
        }

        /// <summary>
        /// Reads the constraints of a native, null-terminated array of LinkConstraintData*; a zero
        /// pointer gives none.
        /// </summary>
        internal static List<ConstraintLinks> MarshalConstraints(IntPtr constraints)
        {
            var result = new List<ConstraintLinks>();
            if (constraints == IntPtr.Zero)
                return result;
            for (int i = 0; ; i++)
            {
                IntPtr entry = Marshal.ReadIntPtr(constraints, i * IntPtr.Size);
                if (entry == IntPtr.Zero)
                    break;
                var data = (LinkConstraintData)Marshal.PtrToStructure(entry, typeof(LinkConstraintData));

                var links = new ulong[data.numLinks];
                for (int j = 0; j < data.numLinks; j++)
                    links[j] = (ulong)Marshal.ReadInt64(data.links, j * sizeof(long));

                var conditions = new List<ConditionBlock>(data.numConditions);
                int conditionSize = Marshal.SizeOf(typeof(ConditionBlock));
                for (int j = 0; j < data.numConditions; j++)
                    conditions.Add((ConditionBlock)Marshal.PtrToStructure(new IntPtr(data.conditions.ToInt64() + j * conditionSize), typeof(ConditionBlock)));

                result.Add(new ConstraintLinks(data.fromLinkId, data.milesPerHour, data.penaltyCentiseconds, links,
                                               data.isDynamic != 0, data.isRoadEdit != 0, data.startLocation, data.endLocation, conditions));
            }
            return result;
        }

        public List<ConstraintLinks> GetConstraints(LatLon latLon, uint p, TimeZone tz, bool validOnly)
        {
            IntPtr buffer = IntPtr.Zero;
            NativeRouting2.RoutingGetConstraints(RoutingPtr, latLon, ref buffer, p, ref tz, validOnly);
            try
            {
                return MarshalConstraints(buffer);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    NativeRouting2.RoutingFreeConstraints(RoutingPtr, buffer);
            }
        }

        public List<ConstraintLinks> GetConstraints(LatLon latLon, uint p, TimeZone tz)
        {
            return GetConstraints(latLon, p, tz, true);
        }

        #endregion

        #region state

        /// <summary>The native Router*, made on first use.</summary>
        public IntPtr RoutingPtr
        {
            get
            {
                if (routingPtr == IntPtr.Zero && !disposed)
                {
                    routingPtr = NativeRouting2.CreateRouting();
                    NativeRouting2.RoutingSetRouteProgress(routingPtr, progressCallback);
                }
                return routingPtr;
            }
            set { routingPtr = value; }
        }

        public RoutingStrategy Strategy
        {
            get { return strategy; }
            set { strategy = value; }
        }

        public RouteStopMarshaler[] FullStops { get; set; }
        public List<RouteSegmentBase> RememberedIllegalUTurns { get; set; }
        public Dictionary<IntersectionAppearance, IntersectionDescription> InterDescs { get; set; }
        public LinkedList<RoutedIntersection> Virtuals { get; private set; }
        public bool GotDirections { get; set; }
        public double ProgressOffset { get; set; }
        public double SegmentWeight { get; set; }
        public bool BeenCulled { get; set; }
        public IntersectionAppearance StartAppearance { get; set; }
        public RouteProgress RouteProgress { get; set; }
        public Network RoutingNetwork { get; set; }

        public bool RecordJournal
        {
            get { return recordJournal; }
            set
            {
                recordJournal = value;
                NativeRouting2.RoutingSetRecordJournal(RoutingPtr, value ? 1 : 0);
            }
        }

        public string JournalFile
        {
            set { NativeRouting2.RoutingSetJournalFile(RoutingPtr, value); }
        }

        public VehicleSpec VehicleSpec
        {
            get { return vehicleSpec; }
            set
            {
                vehicleSpec = value;
                NativeRouting2.ApplyVehicleSpec(RoutingPtr, value);
            }
        }

        public DateTime CurrentTime
        {
            get { return currentTime; }
            set
            {
                currentTime = value;
                NativeRouting2.RoutingSetCurrentTime(RoutingPtr, ConvertRoutingTime(value));
            }
        }

        [Obsolete]
        public Directions Directions
        {
            get { return weakDirsRef.Target as Directions; }
            set { weakDirsRef = new WeakReference(value); }
        }

        /// <summary>Reports the router's progress of the current segment as part of the whole.</summary>
        private void OnProgress(double percentComplete)
        {
            RouteProgress progress = RouteProgress;
            if (progress != null)
                progress(ProgressOffset + percentComplete * SegmentWeight / 100.0, "Calculating route");
        }

        #endregion

        #region network

        public void ClearNetwork()
        {
            NativeRouting2.RoutingClearNetwork(RoutingPtr);
            ClearManagedNetwork();
        }

        public void ClearNativeNetwork()
        {
            NativeRouting2.RoutingClearNetwork(RoutingPtr);
            RoutingNetwork.MarkInvalidPtrs();
        }

        private void ClearManagedNetwork()
        {
            RoutingNetwork.Clear();
            InterDescs?.Clear();
            Virtuals.Clear();
            StartAppearance = null;
            BeenCulled = false;
            GotDirections = false;
        }

        public void ResetNetwork(RouteResetType routeResetType)
        {
            NativeRouting2.RoutingResetNetwork(RoutingPtr, routeResetType);
            ClearManagedNetwork();
        }

        public unsafe void InitNetwork(RouteStopMarshaler[] fullStops, bool quick, RouteTypes routeType, CancellationToken cancelToken)
        {
            FullStops = fullStops;
            RouteStopFullUnmanaged[] stops = ToNative(fullStops);
            fixed (RouteStopFullUnmanaged* p = stops)
            {
                NativeRouting2.RoutingInitNetwork(RoutingPtr, p, stops.Length, UnmanagedStrategy, quick, routeType, CancelHandle(cancelToken));
            }
            FromNative(fullStops, stops);
        }

        public unsafe void AddStreetLinksAroundLocations(RouteTypes routeType, RouteStopMarshaler[] routeStopFull, bool p, CancellationToken cancellationToken)
        {
            RouteStopFullUnmanaged[] stops = ToNative(routeStopFull);
            fixed (RouteStopFullUnmanaged* ptr = stops)
            {
                NativeRouting2.RoutingAddStreetLinksAroundLocations(RoutingPtr, routeType, ptr, stops.Length, p, CancelHandle(cancellationToken));
            }
            FromNative(routeStopFull, stops);
        }

        public unsafe void AddStopNode(RouteStop stop, CancellationToken cancellationToken)
        {
            using (var marshaler = new RouteStopMarshaler(stop))
            {
                RouteStopFullUnmanaged native = marshaler.NativeStop;
                NativeRouting2.RoutingAddStopNode(RoutingPtr, &native, stop.FullStopIndex, stop is Waypoint, CancelHandle(cancellationToken));
                marshaler.NativeStop = native;
            }
        }

        [Obsolete("Unused, should remove.")]
        public void BuildStopNodes(RouteStopMarshaler[] fullStops)
        {
            RouteStopFullUnmanaged[] stops = ToNative(fullStops);
            NativeRouting2.RoutingBuildStopNodes(RoutingPtr, stops);
            FromNative(fullStops, stops);
        }

        public void EnsureIntersectionExists(LatLon latLon)
        {
            NativeRouting2.RoutingEnsureIntersectionExists(RoutingPtr, latLon);
        }

        public void StitchMultiCountrySuperlinksTogether()
        {
            NativeRouting2.RoutingStitchMultiCountrySuperLinks(RoutingPtr, IntPtr.Zero);
        }

        /// <summary>
        /// Marks the network as culled to the route between the two appearances: the
        /// intersections of the route are kept, the router drops the rest.
        /// </summary>
        public void CullRoute(IntersectionAppearance startIntersectionAppearance, IntersectionAppearance finalIntersectionAppearance, CancellationToken cancelled)
        {
            IntPtr first = startIntersectionAppearance == null ? IntPtr.Zero : startIntersectionAppearance.Ptr;
            IntPtr second = finalIntersectionAppearance == null ? IntPtr.Zero : finalIntersectionAppearance.Ptr;
            NativeRouting2.RoutingCullRoute(RoutingPtr, ref first, ref second, CancelHandle(cancelled));
            BeenCulled = true;
        }

        public ulong GetMemoryUsage()
        {
            if (routingPtr == IntPtr.Zero)
                return 0;
            return (ulong)NativeRouting2.RoutingGetTotalMemoryUsage(routingPtr);
        }

        public RouteCalcInfo GetCalcInfo()
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RouteCalcInfo)));
            try
            {
                Marshal.StructureToPtr(new RouteCalcInfo(), buffer, false);
                NativeRouting2.RoutingGetCalcInfo(RoutingPtr, buffer);
                return (RouteCalcInfo)Marshal.PtrToStructure(buffer, typeof(RouteCalcInfo));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void RoutingGetIntersectionInfo(LatLon latLon, ref GBMarshalHelper.gb_address gba, ref GBMarshalHelper.ExtendedAddressInfo gei)
        {
            NativeRouting2.RoutingGetIntersectionInfo(RoutingPtr, latLon, ref gba, ref gei);
        }

        public unsafe int WriteNetworkToFile(BoundingBox bounds, string filename, bool includeTurnCosts, bool includeConstraints)
        {
            byte[] name = Encoding.UTF8.GetBytes(filename + "\0");
            var rectangle = new Rectangle
            {
                lat1 = bounds.BottomLeft.Lat, lon1 = bounds.BottomLeft.Lon,
                lat2 = bounds.TopRight.Lat, lon2 = bounds.TopRight.Lon
            };
            fixed (byte* p = name)
            {
                return NativeRouting2.RoutingWriteNetworkToFile(RoutingPtr, UnmanagedStrategy, rectangle, p, includeTurnCosts, includeConstraints);
            }
        }

        public void DumpNetwork(string p, bool p_2)
        {
            NativeRouting2.RoutingDumpNetwork(RoutingPtr, p, p_2);
        }

        #endregion

        #region intersections

        public Intersection GetIntersection(IntPtr intPtr)
        {
            if (intPtr == IntPtr.Zero)
                return null;
            var iu = default(IntersectionUnmanaged);
            NativeRouting2.RoutingGetIntersection(RoutingPtr, intPtr, ref iu);
            iu.native = intPtr;
            Intersection existing = RoutingNetwork.GetExistingIntersection(iu.location);
            if (existing != null)
                return existing;
            Intersection result = RoutingNetwork.AddIntersection(this, iu);
            var routed = result as RoutedIntersection;
            if (routed != null && !Virtuals.Contains(routed))
                Virtuals.AddLast(routed);
            return result;
        }

        public Intersection GetIntersection(LatLon latLon)
        {
            Intersection existing = RoutingNetwork.GetExistingIntersection(latLon);
            if (existing != null)
                return existing;
            EnsureIntersectionExists(latLon);
            return QueryIntersection(latLon);
        }

        /// <summary>The router's intersection at a point, or null when it has none there.</summary>
        public Intersection QueryIntersection(LatLon latLon)
        {
            Intersection existing = RoutingNetwork.GetExistingIntersection(latLon);
            if (existing != null)
                return existing;
            IntPtr ptr = NativeRouting2.RoutingQueryIntersectionAtPoint(RoutingPtr, latLon);
            return ptr == IntPtr.Zero ? null : GetIntersection(ptr);
        }

        /// <summary>The native list of links (Link*) of an intersection.</summary>
        public unsafe IntPtr GetIntersectionLinks(IntPtr ptr)
        {
            var iu = default(IntersectionUnmanaged);
            NativeRouting2.RoutingGetIntersection(RoutingPtr, ptr, ref iu);
            return (IntPtr)iu.links;
        }

        public IntersectionAppearance GetIntersectionAppearance(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return null;
            var unmanaged = default(IntersectionAppearanceUnmanaged);
            NativeRouting2.GetIntersectionAppearance(RoutingPtr, ptr, ref unmanaged);
            unmanaged.ptr = ptr;
            IntersectionAppearance result = IntersectionAppearance.ConstructFromUnmanaged(this, unmanaged);
            // the appearances the route came through are read back to the start
            if (unmanaged.route != IntPtr.Zero && unmanaged.route != ptr)
                result.route = GetIntersectionAppearance(unmanaged.route);
            return result;
        }

        #endregion

        #region calculation

        public double CalculateRoute(Directions directions, RoutingStrategy strategy, int startLegIndex, int numberOfLegs, TimeSpan startTimeOffset, RouteTypes routeType, LinkCost maxCost, out TimeSpan time, out IntersectionAppearance startApp, out IntersectionAppearance endApp, bool illegal_retry, CancellationToken cancelToken)
        {
            IntPtr startPtr = IntPtr.Zero, endPtr = IntPtr.Zero, violations = IntPtr.Zero;
            double seconds = 0;
            int culled;
            this.strategy = strategy ?? this.strategy;
            NativeRouting2.RoutingCalculateRoute(RoutingPtr, UnmanagedStrategy, startLegIndex, numberOfLegs,
                                                 (int)startTimeOffset.TotalSeconds, routeType, maxCost, 0,
                                                 ref startPtr, ref endPtr, ref seconds, illegal_retry, ref violations,
                                                 out culled, CancelHandle(cancelToken));
            if (cancelToken != null && cancelToken.IsCancellationRequested)
                throw new Exceptions.RouteCanceledException();
            if (culled != 0)
                BeenCulled = true;

            time = TimeSpan.FromSeconds(seconds);
            startApp = GetIntersectionAppearance(startPtr);
            endApp = GetIntersectionAppearance(endPtr);
            if (StartAppearance == null)
                StartAppearance = startApp;
            if (endApp == null)
                throw new RouteNotFoundException(startApp == null ? LatLon.Empty : startApp.Location, LatLon.Empty);
            return endApp.Cost.Meters - (startApp == null ? 0 : startApp.Cost.Meters);
        }

        public void CalculateMatrix(RouteStopMarshaler[] fullStops, RouteStopMarshaler stop, int stopNum, RoutingStrategy strategy, bool p, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
        {
            RouteStopFullUnmanaged[] stops = ToNative(fullStops);
            RouteStopFullUnmanaged native = stop.NativeStop;
            int[] indexes = null;
            if (locationsToCalculate != null)
            {
                var list = new List<int>();
                for (int i = 0; i < fullStops.Length; i++)
                    if (Array.IndexOf(locationsToCalculate, fullStops[i].Stop.Location) >= 0)
                        list.Add(i);
                indexes = list.ToArray();
            }
            IntPtr unmanagedStrategy = strategy == null ? UnmanagedStrategy : strategy.UnmanagedStrategy;
            NativeRouting2.RoutingCalculateMatrix(RoutingPtr, stops, ref native, stopNum, unmanagedStrategy, p, maxStops, maxCost, obeyConstraints, indexes, CancelHandle(cancelToken));
            stop.NativeStop = native;
        }

        public void CalculateFullMatrixCosts(RouteStopMarshaler[] fullStops, RoutingStrategy strategy, bool p, int startRowIndex, int rowCount, CancellationToken cancelToken)
        {
            int end = Math.Min(fullStops.Length, startRowIndex + rowCount);
            for (int row = startRowIndex; row < end; row++)
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                    throw new Exceptions.RouteCanceledException();
                CalculateMatrix(fullStops, fullStops[row], row, strategy, p, fullStops.Length, LinkCost.Infinite, true, null, cancelToken);
            }
        }

        /// <summary>
        /// Remembers a U-turn the route may not make; false when it was already remembered.
        /// </summary>
        public bool RememberIllegalUturn(RouteSegmentBase constraintInfo, ConstraintLinks[] prevViolations)
        {
            if (constraintInfo == null || RememberedIllegalUTurns.Contains(constraintInfo))
                return false;
            RememberedIllegalUTurns.Add(constraintInfo);
            return true;
        }

        #endregion

        #region journal

        public void ResumeJournal()
        {
            NativeRouting2.RoutingResumeJournal(RoutingPtr);
        }

        public void EndJournal()
        {
            RouteStopFullUnmanaged[] stops = ToNative(FullStops);
            GCHandle handle = GCHandle.Alloc(stops, GCHandleType.Pinned);
            try
            {
                NativeRouting2.RoutingEndJournal(RoutingPtr, handle.AddrOfPinnedObject(), stops.Length);
            }
            finally
            {
                handle.Free();
            }
        }

        public void ReplayJournal(CancellationToken cancelToken)
        {
            int count;
            NativeRouting2.RoutingReplayJournal(RoutingPtr, UnmanagedStrategy, out count, CancelHandle(cancelToken));
        }

        #endregion

        #region helpers

        private IntPtr UnmanagedStrategy
        {
            get { return strategy == null ? IntPtr.Zero : strategy.UnmanagedStrategy; }
        }

        private static IntPtr CancelHandle(CancellationToken token)
        {
            return token == null ? IntPtr.Zero : token.NativeFlagPointer;
        }

        private static RouteStopFullUnmanaged[] ToNative(RouteStopMarshaler[] stops)
        {
            if (stops == null)
                return new RouteStopFullUnmanaged[0];
            var result = new RouteStopFullUnmanaged[stops.Length];
            for (int i = 0; i < stops.Length; i++)
                result[i] = stops[i].NativeStop;
            return result;
        }

        private static void FromNative(RouteStopMarshaler[] stops, RouteStopFullUnmanaged[] native)
        {
            if (stops == null)
                return;
            for (int i = 0; i < stops.Length && i < native.Length; i++)
                stops[i].NativeStop = native[i];
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            if (routingPtr != IntPtr.Zero && Settings.LoadError == null)
                NativeRouting2.DeleteRouting(routingPtr);
            routingPtr = IntPtr.Zero;
        }
    }
}
