/*
 * Disposable routing session that pairs a raw native routing pointer with its managed state:
 * strategy, stops, vehicle, progress, current time, network and journal settings. Its methods
 * build, cull and reset the road network around stops, answer intersection and constraint queries,
 * and compute routes and cost matrices. They also record, resume, end and replay a journal. The
 * network-building and calculation methods take a cancellation token.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal.Routing;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    internal interface IRoutingSession : IDisposable
    {
        /// <summary>
        /// Raw pointer to the native routing state; it has a setter, so it can be replaced from
        /// outside the session.
        /// </summary>
        IntPtr RoutingPtr { get; set; }
        RoutingStrategy Strategy { get; set; }
        RouteStopMarshaler[] FullStops { get; set; }
        List<RouteSegmentBase> RememberedIllegalUTurns { get; set; }
        Dictionary<IntersectionAppearance, IntersectionDescription> InterDescs { get; set; }
        /// <summary>
        /// Get-only: callers change this linked list in place, because they cannot replace it.
        /// </summary>
        LinkedList<RoutedIntersection> Virtuals { get; }
        bool GotDirections { get; set; }
        double ProgressOffset { get; set; }
        double SegmentWeight { get; set; }
        bool RecordJournal { get; set; }
        bool BeenCulled { get; set; }
        IntersectionAppearance StartAppearance { get; set; }
        VehicleSpec VehicleSpec { get; set; }
        RouteProgress RouteProgress { get; set; }
        [Obsolete]
        Directions Directions { get; set; }
        DateTime CurrentTime { get; set; }
        Network RoutingNetwork { get; set; }
        /// <summary>
        /// Write-only: the journal file name can be set through this contract but not read back.
        /// </summary>
        string JournalFile { set; }

        void ClearNetwork();
        /// <summary>
        /// Clearing the managed network and clearing the native network are separate calls.
        /// </summary>
        void ClearNativeNetwork();
        [Obsolete("Unused, should remove.")]
        void BuildStopNodes(RouteStopMarshaler[] fullStops);
        IntersectionAppearance GetIntersectionAppearance(IntPtr ptr);
        void CullRoute(IntersectionAppearance startIntersectionAppearance, IntersectionAppearance finalIntersectionAppearance, Zennetia.SyraLor.Concurrency.CancellationToken cancelled);
        void ResetNetwork(RouteResetType routeResetType);
        Intersection QueryIntersection(LatLon latLon);
        /// <summary>
        /// Takes the offending segment and the earlier constraint violations, and reports its
        /// outcome as a bool.
        /// </summary>
        bool RememberIllegalUturn(RouteSegmentBase constraintInfo, ConstraintLinks[] prevViolations);
        /// <summary>
        /// GetIntersection is looked up by native pointer here and by location in the next
        /// overload; QueryIntersection and EnsureIntersectionExists also work from a location.
        /// </summary>
        Intersection GetIntersection(IntPtr intPtr);
        Intersection GetIntersection(LatLon latLon);
        IntPtr GetIntersectionLinks(IntPtr ptr);
        ulong GetMemoryUsage();
        /// <summary>
        /// Works on the row range that starts at startRowIndex and spans rowCount rows, so a full
        /// matrix can be computed in row blocks.
        /// </summary>
        void CalculateFullMatrixCosts(RouteStopMarshaler[] fullStops, RoutingStrategy strategy, bool p, int startRowIndex, int rowCount, Zennetia.SyraLor.Concurrency.CancellationToken cancelToken);
        /// <summary>
        /// Matrix calculation for one stop, with a stop-count limit, a maximum link cost, a switch
        /// for obeying constraints and an explicit list of locations.
        /// </summary>
        void CalculateMatrix(RouteStopMarshaler[] fullStops, RouteStopMarshaler stop, int stopNum, RoutingStrategy strategy, bool p, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, Zennetia.SyraLor.Concurrency.CancellationToken cancelToken);
        /// <summary>
        /// ResumeJournal, EndJournal and ReplayJournal act on the journal whose file is set through
        /// JournalFile and whose recording is switched by RecordJournal.
        /// </summary>
        void ResumeJournal();
        void AddStopNode(RouteStop stop, Zennetia.SyraLor.Concurrency.CancellationToken cancellationToken);
        void AddStreetLinksAroundLocations(RouteTypes routeType, RouteStopMarshaler[] routeStopFull, bool p, Zennetia.SyraLor.Concurrency.CancellationToken cancellationToken);
        void EndJournal();
        void EnsureIntersectionExists(LatLon latLon);
        /// <summary>
        /// Writes the network inside the bounds to a file, with turn costs and constraints each
        /// optional, and returns an int.
        /// </summary>
        int WriteNetworkToFile(BoundingBox bounds, string filename, bool includeTurnCosts, bool includeConstraints);
        void InitNetwork(RouteStopMarshaler[] fullStops, bool quick, RouteTypes routeType, Zennetia.SyraLor.Concurrency.CancellationToken cancelToken);
        void ReplayJournal(Zennetia.SyraLor.Concurrency.CancellationToken cancelToken);
        void DumpNetwork(string p, bool p_2);
        /// <summary>
        /// Unlike the three-argument overload below, this one adds the validOnly switch.
        /// </summary>
        List<ConstraintLinks> GetConstraints(LatLon latLon, uint p, Zennetia.SyraLor.TimeZone tz, bool validOnly);
        /// <summary>
        /// Legs are picked by a start index and a leg count. The method returns a double and passes
        /// the time and the start and end intersection appearances back through out parameters.
        /// </summary>
        double CalculateRoute(Directions directions, RoutingStrategy strategy, int startLegIndex, int numberOfLegs, TimeSpan startTimeOffset, RouteTypes routeType, LinkCost maxCost, out TimeSpan time, out IntersectionAppearance startApp, out IntersectionAppearance endApp, bool illegal_retry, Zennetia.SyraLor.Concurrency.CancellationToken cancelToken);
        RouteCalcInfo GetCalcInfo();
        List<ConstraintLinks> GetConstraints(LatLon latLon, uint p, Zennetia.SyraLor.TimeZone tz);
        /// <summary>
        /// Fills the passed address struct and extended info struct by reference for the given
        /// location.
        /// </summary>
        void RoutingGetIntersectionInfo(LatLon latLon, ref GBMarshalHelper.gb_address gba, ref GBMarshalHelper.ExtendedAddressInfo gei);
        void StitchMultiCountrySuperlinksTogether();
    }
}
