using zalnetec.awm.Configuration;
using zalnetec.awm.Transport.Trackings.Markers;
using zalnetec.awm.Waste;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Finds the visits of trackings at dump locations and marks one waypoint of each visit as
    /// ENTLADESTELLE. A waypoint is at a dump when it lies in the dump's region, or, without a
    /// region, within SearchRadius metres of the dump. Of each run of such waypoints the one
    /// nearest the dump is marked.
    /// </summary>
    public class TrackingSetDumps : UseCase
    {
        public TrackingSetDumps() : base("Entladestellen erfassen")
        {
        }

        public List<Tracking> Trackings { get; } = new List<Tracking>();

        public List<DumpRegion> DumpRegions { get; } = new List<DumpRegion>();

        /// <summary>Metres around a dump without region.</summary>
        public int SearchRadius { get; set; }

        /// <summary>Minutes that must lie between two dumps; a later visit within them is ignored.</summary>
        public int MinDurationBetweenDumps { get; set; }

        /// <summary>Minutes after the first waypoint during which no dump is set.</summary>
        public int StartDuration { get; set; }

        /// <summary>Existing ENTLADESTELLE waypoints become plain waypoints first.</summary>
        public bool DeleteExistingDumps { get; set; }

        /// <summary>Collection and dump markers are calculated afterwards.</summary>
        public bool AutoCalculateMarkers { get; set; }

        public double MinConnectionLength { get; set; }

        public double DumpZone { get; set; }

        public override void Validate()
        {
            if (Trackings.Count == 0)
                throw new UserErrorException("Es wurde keine Aufzeichnung ausgewählt.");
            if (DumpRegions.Count == 0)
                throw new UserErrorException("Es wurde keine Entladestelle ausgewählt.");
            if (SearchRadius < 0 || MinDurationBetweenDumps < 0 || StartDuration < 0)
                throw new UserErrorException("Suchradius und Zeiten dürfen nicht negativ sein.");
        }

        protected override void Implementation()
        {
            try
            {
                int found = 0;
                for (int t = 0; t < Trackings.Count; t++)
                {
                    OnProgressChanged(t + 1, Trackings.Count);
                    found += SetDumps(Trackings[t]);
                }
                OnFinished($"Es wurden {found} Entladungen in {Trackings.Count} Aufzeichnungen gesetzt.");
            }
            catch (Exception ex)
            {
                OnAborted(ex);
            }
        }

        /// <summary>
        /// Marks the dumps of one tracking and returns how many were set.
        /// </summary>
        public int SetDumps(Tracking tracking)
        {
            if (DeleteExistingDumps)
            {
                foreach (var waypoint in tracking.Where(w => w.Type == PointBaseType.ENTLADESTELLE))
                {
                    waypoint.Type = PointBaseType.WEGPUNKT;
                }
            }

            int count = 0;
            if (tracking.Count > 0)
            {
                DateTime earliest = tracking[0].Time.AddMinutes(StartDuration);
                DateTime lastDump = DateTime.MinValue;
                int i = 0;
                while (i < tracking.Count)
                {
                    var dump = FindDump(tracking[i].Position);
                    if (dump == null)
                    {
                        i++;
                        continue;
                    }

                    // The visit lasts while the waypoints stay at the same dump.
                    int end = i;
                    while (end + 1 < tracking.Count && FindDump(tracking[end + 1].Position) == dump)
                    {
                        end++;
                    }

                    var nearest = Enumerable.Range(i, end - i + 1)
                        .Select(n => tracking[n])
                        .OrderBy(w => w.Position.QuickDistanceTo(dump.Dump.Position, DistanceUnit.METERS))
                        .First();
                    if (nearest.Time >= earliest
                        && (lastDump == DateTime.MinValue || (nearest.Time - lastDump).TotalMinutes >= MinDurationBetweenDumps))
                    {
                        nearest.Type = PointBaseType.ENTLADESTELLE;
                        lastDump = nearest.Time;
                        count++;
                    }
                    i = end + 1;
                }
            }

            if (AutoCalculateMarkers)
            {
                var analysis = PrisatraLibraryConfiguration.Instance.Analysis;
                new TrackingMarker().CalculateMarkers(tracking, (int)MinConnectionLength, (int)DumpZone,
                    analysis.MinBreakTimeLeap, analysis.MaxBreakMovementRange, analysis.SearchRadiusBreakLocations);
            }
            return count;
        }

        private DumpRegion FindDump(LatLon position)
        {
            foreach (var dumpRegion in DumpRegions)
            {
                if (dumpRegion.Region != null)
                {
                    if (dumpRegion.Region.Contains(position)) return dumpRegion;
                }
                else if (dumpRegion.Dump != null && dumpRegion.Dump.Position.QuickDistanceTo(position, DistanceUnit.METERS) <= SearchRadius)
                {
                    return dumpRegion;
                }
            }
            return null;
        }
    }
}
