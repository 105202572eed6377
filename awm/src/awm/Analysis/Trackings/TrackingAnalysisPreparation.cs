/*
 * Prepares one tracking for analysis. It trims waypoints at the start and end that lie inside a
 * known vehicle or dump location, detects dumps in between, and recalculates the markers. Execute
 * runs these steps in a fixed order on the same Tracking object, which is changed in place.
 * Messages from the trimming steps go into a shared protocol builder, and Execute returns its
 * text.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using Priority_Queue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Analysis.Trackings
{
    public class TrackingAnalysisPreparation
    {
        private IEnumerable<VehicleLocation> vehicleLocations;
        private IEnumerable<DumpLocation> dumpLocations;
        private StringBuilder log = new StringBuilder();
        /// <summary>
        /// Never cleared, so a second Execute on the same instance returns the earlier lines again
        /// along with the new ones.
        /// </summary>
        private StringBuilder protocol = new StringBuilder();

        public TrackingAnalysisPreparation(Tracking tracking, IEnumerable<VehicleLocation> vehicleLocations, IEnumerable<DumpLocation> dumpLocations)
        {
            Tracking = tracking;
            this.dumpLocations = dumpLocations;
            this.vehicleLocations = vehicleLocations;
        }

        public Tracking Tracking { get; private set; }

        /// <summary>
        /// Automatisch ermittelter Startort
        /// </summary>
        public Location DetectedStartLocation { get; set; }

        /// <summary>
        /// Automatisch ermittelter Endort
        /// </summary>
        public Location DetectedEndLocation { get; set; }

        public string Execute()
        {
            // Both cleanup steps read the first or last waypoint, so an empty or missing tracking
            // stops here with a fixed message and nothing is changed.
            if (Tracking == null || Tracking.Count == 0)
                return "Keine Aufzeichnung vorhanden";

            DetectedStartLocation = CleanupStart();
            // Dumps are detected after the start is trimmed but before the end is, so the end
            // trimming works on the tracking as dump detection left it.
            AutoDetectDumps();
            DetectedEndLocation = CleanupEnd();

            CalculateMarkers();


            return protocol.ToString();
        }

        private Location CleanupStart()
        {
            Location firstLocation = null;
            // Vehicle and dump locations are merged, with Union dropping entries that compare
            // equal, and only those with a region are tested; the first whose region holds the
            // first waypoint wins.
            foreach (Location location in vehicleLocations.Cast<Location>().Union(dumpLocations.Cast<Location>()).Where(l => l.Region != null))
            {
                if (location.Region.Contains(Tracking.FirstOrDefault().Position))
                {
                    int index = 0;
                    firstLocation = location;
                    // Counts the leading waypoints inside the region: index ends at the first
                    // waypoint outside it, or at Count if all are inside.
                    for (; (index < Tracking.Count && firstLocation.Region.Contains(Tracking.ElementAt(index).Position)); index++)
                    {
                        
                    }

                    if (index > 1)
                    {
                        protocol.AppendLine("Als Tourbeginn wurde " + firstLocation.Name + " ermittelt");
                        // Keeps the last two in-region waypoints before the tour leaves the
                        // location. Example: waypoints 0 to 4 inside gives index 5, so waypoints 0
                        // to 2 are removed and 3 and 4 remain; with index 2 nothing is removed.
                        Tracking.RemoveRange(0, index - 2);
                        protocol.AppendLine("Es wurden " + (index - 1).ToString() + " Wegpunkte am Anfang der Tour entfernt");
                    }
                    return location;
                }
                    
            }
            return null;
        }

        private void AutoDetectDumps()
        {
            TrackingSetDumps trackingSetDumps = new TrackingSetDumps();
            trackingSetDumps.AutoCalculateMarkers = true;
            trackingSetDumps.DeleteExistingDumps = true;
            trackingSetDumps.DoValidate = true;
            foreach(DumpLocation d in dumpLocations) 
            {
                trackingSetDumps.DumpRegions.Add(new DumpRegion(d, d.Region, true));
            }
            // A zero dump zone or minimum connection length on the tracking counts as unset, so
            // the configured analysis defaults are used instead.
            trackingSetDumps.DumpZone = Tracking.DumpZone == 0 ? PrisatraLibraryConfiguration.Instance.Analysis.DumpArea : Tracking.DumpZone;
            trackingSetDumps.MinConnectionLength = Tracking.MinimumConnectionLength == 0 ? PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength : Tracking.MinimumConnectionLength;
            trackingSetDumps.MinDurationBetweenDumps = PrisatraLibraryConfiguration.Instance.Analysis.MinDurationBetweenDumps;
            trackingSetDumps.SearchRadius = PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToLocation;
            trackingSetDumps.StartDuration = PrisatraLibraryConfiguration.Instance.Analysis.MinDurationFromStartToFirstDump;
            trackingSetDumps.Trackings.Add(Tracking);

            trackingSetDumps.Execute();
        }

        private Location CleanupEnd()
        {
            Location lastLocation = null;
            foreach (Location location in vehicleLocations.Cast<Location>().Union(dumpLocations.Cast<Location>()).Where(l => l.Region != null))
            {
                if (location.Region.Contains(Tracking.LastOrDefault().Position))
                {
                    int index = Tracking.Count - 1;
                    lastLocation = location;
                    for (; (index > 0 && lastLocation.Region.Contains(Tracking.ElementAt(index).Position)); index--)
                    {

                    }

                    // Trimming needs an outside waypoint after the first one with at least two
                    // waypoints after it. Example: 10 waypoints with 6 to 9 inside gives index 5,
                    // so RemoveRange(7, 3) drops 7 to 9 and keeps 6 as the arrival point.
                    if (index > 0 && index < Tracking.Count - 2)
                    {
                        protocol.AppendLine("Als Tourende wurde " + lastLocation.Name + " ermittelt");
                        protocol.AppendLine("Es wurden " + (Tracking.Count - 1 - (index + 2)).ToString() + " Wegpunkte am Ende der Tour entfernt");
                        Tracking.RemoveRange(index + 2, Tracking.Count - (index + 2));
                    }
                    return location;
                }
            }
            return null;
        }

        private void CalculateMarkers()
        {
            TrackingMarker generator = new TrackingMarker
            {
                TourLocations = Impl.Instance.Resources.GetAll<TourLocation>(null)
            };

            // Markers use the configured connection length and dump area here, not the tracking's
            // own DumpZone or MinimumConnectionLength that dump detection used.
            generator.CalculateMarkers(Tracking, PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength, PrisatraLibraryConfiguration.Instance.Analysis.DumpArea,
                PrisatraLibraryConfiguration.Instance.Analysis.MinBreakTimeLeap, PrisatraLibraryConfiguration.Instance.Analysis.MaxBreakMovementRange, PrisatraLibraryConfiguration.Instance.Analysis.SearchRadiusBreakLocations);
        }

    }
}
