/*
 * Builds a single spreadsheet sheet from a sequence of cluster route simulation results. Write
 * first builds a DataTable whose columns follow the boolean flags of the nested export
 * configuration. It then adds one row per result and fills only the flagged cells, taking values
 * from the result's simulation cluster, its tracking and its analysis result. While filling rows
 * it keeps running totals of yearly costs and of yearly weight per unloading site, and appends
 * these as summary rows after a blank row. The finished table goes to a library serializer that
 * writes it to the given file.
 */
using Zalnetec.Library.IO;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Waste.DumpLocations;
using System.Collections.Generic;
using System;
using System.Data;

namespace zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation
{
    /// <summary>
    /// Tells how each cluster performed
    /// </summary>
    public class ClusterRouteSimulationResultSerializer
    {
        /// <summary>
        /// These strings serve both as DataTable column names and as the headings in the sheet.
        /// Cells are read and written by these names, so renaming one changes both the heading and
        /// the lookup key. DataTable column names must be unique, compared without regard to case,
        /// so two equal strings here would make the second Columns.Add throw a
        /// DuplicateNameException.
        /// </summary>
        private static readonly string SequenceColumn = "#";
        private static readonly string VehicleColumn = "Fahrzeug";
        private static readonly string TourColumn = "Tourname";
        private static readonly string CommentColumn = "Kommentar";
        private static readonly string GroupColumn = "Gruppe";
        private static readonly string TripsPerYearColumn = "Fahrten pro Jahr";
        private static readonly string NrOfLoadersColumn = "Anzahl Lader";
        private static readonly string CostsPerHoursColumn = "Kosten pro Stunde";
        private static readonly string TotalDistanceColumn = "Gesamtstrecke (km)";
        private static readonly string TotalDistanceRelativeDeviationColumn = "Abweichung Gesamtstrecke (%)";
        private static readonly string TotalDistanceAbsoluteDeviationColumn = "Abweichung Gesamtstrecke (km)";
        private static readonly string WorkingTimeColumn = "Arbeitszeit (h)";
        private static readonly string TotalTimeColumn = "Gesamtzeit (h)";
        private static readonly string TotalTimeRelativDeviationColumn = "Abweichung Gesamtzeit (%)";
        private static readonly string TotalTimeAbsoluteDeviationColumn = "Abweichung Gesamtzeit (h)";
        private static readonly string BreakTimeColumn = "Pausenzeit (h)";
        private static readonly string TimeASVRColumn = "Zeit (A+S+V+R) (h)";
        private static readonly string TimeEEColumn = "Zeit (E+E) (h)";
        private static readonly string CostsColumn = "Kosten";
        private static readonly string WeightColumn = "Gewicht (kg)";
        private static readonly string SmallVatCountColumn = "Anzahl Kleinbehälter";
        private static readonly string ScaledSmallVatCountColumn = "Anzahl Kleinbehälter (skaliert)";
        private static readonly string LargeVatCountColumn = "Anzahl Großbehälter";
        private static readonly string ScaledLargeVatCountColumn = "Anzahl Großbehälter (skaliert)";
        private static readonly string VatCountColumn = "Anzahl Behälter";
        private static readonly string ScaledVatCountColumn = "Anzahl Behälter (skaliert)";
        private static readonly string CollectionEventCountColumn = "Anzahl Leerungen";
        private static readonly string ScaledCollectionEventCountColumn = "Anzahl Leerungen (skaliert)";
        private static readonly string BagCountColumn = "Anzahl Säcke";
        private static readonly string VatsPerHourColumn = "Behälter pro Stunde";
        private static readonly string ScaledVatsPerHourColumn = "Behälter pro Stunde (skaliert)";
        private static readonly string CollectionEventsPerHourColumn = "Leerungen pro Stunde";
        private static readonly string ScaledCollectionEventsPerHourColumn = "Leerungen pro Stunde (skaliert)";
        private static readonly string StartColumn = "Standort Tourbeginn";
        private static readonly string EndColumn = "Standort Tourende";
        private static readonly string DumpColumn = "Entladestelle";
        private static readonly string CollectionPerformanceColumn = "Sammelleistung (kg/h)";
        private static readonly string WholeDayPerformanceColumn = "Tagesleistung (kg/h)";
        private static readonly string CollectionSpeedColumn = "Sammelgeschwindigkeit (km/h)";
        private static readonly string DrivingSpeedColumn = "Fahrgeschwindigkeit (km/h)";
        private static readonly string NrOfDumpsColumn = "Entleerfahrten";
        private static readonly string EmissionsNOxColumn = "Emissionen NOx (kg)";
        private static readonly string EmissionsPMColumn = "Emissionen PM (kg)";
        private static readonly string EmissionsCOColumn = "Emissionen CO (kg)";
        private static readonly string ProvisionQuotaColumn = "Behälterskalierung (%)";

        /// <summary>
        /// One flag per column or column group. Eight flags default to true: sequence, tour, trips
        /// per year, vehicle, total distance, total duration, total weight and number of dumps. All
        /// others start false. ExportProvisionQuota has two roles: it adds the quota column and it
        /// also switches on the scaled twin of each enabled count and per-hour column.
        /// </summary>
        public class ClusterRouteSimulationResultExportConfiguration
        {
            public bool ExportSequence { get; set; } = true;

            public bool ExportTour { get; set; } = true;

            public bool ExportComment { get; set; }

            public bool ExportGroup { get; set; }

            public bool ExportTripsPerYear { get; set; } = true;

            public bool ExportVehicle { get; set; } = true;

            public bool ExportNrOfLoaders { get; set; }

            public bool ExportCostsPerHour { get; set; }

            public bool ExportTotalDistance { get; set; } = true;

            /// <summary>
            /// Controls two columns at once, the relative deviation in percent and the absolute
            /// deviation in kilometres.
            /// </summary>
            public bool ExportTotalDistanceDeviation { get; set; }

            public bool ExportTotalDuration { get; set; } = true;

            /// <summary>
            /// Controls two columns at once, the relative deviation in percent and the absolute
            /// deviation in hours.
            /// </summary>
            public bool ExportTotalDurationDeviation { get; set; }

            public bool ExportBreaks { get; set; }

            public bool ExportWorkingDuration { get; set; }

            public bool ExportASVRDuration { get; set; }

            public bool ExportEEDuration { get; set; }

            public bool ExportCosts { get; set; }

            public bool ExportTotalWeight { get; set; } = true;

            public bool ExportNrOfBags { get; set; }

            public bool ExportNrOfSmallVats { get; set; }

            public bool ExportNrOfLargeVats { get; set; }

            public bool ExportNrOfVats { get; set; }

            public bool ExportNrOfCollectionEvents { get; set; }

            public bool ExportNrOfDumps { get; set; } = true;

            public bool ExportNrOfVatsPerHour { get; set; }

            public bool ExportNrOfCollectionEventsPerHour { get; set; }

            public bool ExportStart { get; set; }

            public bool ExportEnd { get; set; }

            public bool ExportDump { get; set; }

            public bool ExportCollectionPerformance { get; set; }

            public bool ExportWholeDayPerformance { get; set; }

            public bool ExportAvgCollectionSpeed { get; set; }

            public bool ExportAvgDrivingSpeed { get; set; }

            public bool ExportEmissionsNOx { get; set; }

            public bool ExportEmissionsPM { get; set; }

            public bool ExportEmissionsCO { get; set; }

            public bool ExportProvisionQuota { get; set; }
        }

        /// <summary>
        /// Works in three phases: build the columns, fill one row per result while tallying totals,
        /// then append the summary rows and serialize. The results sequence is enumerated exactly
        /// once. config must not be null. Even with every flag off, each result still needs a
        /// non-null Simulation.Cluster, Tracking.Vehicle, Tracking.Tour and Result. The hourly cost
        /// and the weight tally read these unconditionally.
        /// </summary>
        public void Write(string filename, ClusterRouteSimulationResultExportConfiguration config, IEnumerable<ClusterRouteSimulationResult> results)
        {
            // Yearly weight per unloading site in kg, summed over all results that share the same
            // DumpLocation key.
            var weightPerDumpDict = new Dictionary<DumpLocation, double>();
            // Holds kilograms while rows are filled and is divided down to tonnes before the
            // per-site shares are computed.
            var totalWeight = 0d;
            // Sum over results of the rounded per-trip cost times trips per year. It stays 0 when
            // costs are not exported.
            var totalCosts = 0d;
            
            // Columns are added only when their flag is set, so every later write to a cell must
            // sit under the same flag or the column lookup by name fails.
            var dt = new DataTable();
            if (config.ExportSequence)
            {
                // Every column is created with a name only, so each one gets the default DataType
                // of string.
                dt.Columns.Add(SequenceColumn);
            }
            if (config.ExportTour)
            {
                dt.Columns.Add(TourColumn);
            }
            if (config.ExportComment)
            {
                dt.Columns.Add(CommentColumn);
            }
            if (config.ExportGroup)
            {
                dt.Columns.Add(GroupColumn);
            }
            if (config.ExportTripsPerYear)
            {
                dt.Columns.Add(TripsPerYearColumn);
            }
            if (config.ExportVehicle)
            {
                dt.Columns.Add(VehicleColumn);
            }
            if (config.ExportNrOfLoaders)
            {
                dt.Columns.Add(NrOfLoadersColumn);
            }
            if (config.ExportCostsPerHour)
            {
                dt.Columns.Add(CostsPerHoursColumn);
            }
            if (config.ExportTotalDistance)
            {
                dt.Columns.Add(TotalDistanceColumn);
            }
            if (config.ExportTotalDistanceDeviation)
            {
                dt.Columns.Add(TotalDistanceRelativeDeviationColumn);
                dt.Columns.Add(TotalDistanceAbsoluteDeviationColumn);
            }
            if (config.ExportTotalDuration)
            {
                dt.Columns.Add(TotalTimeColumn);
            }
            if (config.ExportTotalDurationDeviation)
            {
                dt.Columns.Add(TotalTimeRelativDeviationColumn);
                dt.Columns.Add(TotalTimeAbsoluteDeviationColumn);
            }
            if (config.ExportBreaks)
            {
                dt.Columns.Add(BreakTimeColumn);
            }
            if (config.ExportWorkingDuration)
            {
                dt.Columns.Add(WorkingTimeColumn);
            }
            if (config.ExportASVRDuration)
            {
                dt.Columns.Add(TimeASVRColumn);
            }
            if (config.ExportEEDuration)
            {
                dt.Columns.Add(TimeEEColumn);
            }
            if (config.ExportCosts)
            {
                dt.Columns.Add(CostsColumn);
            }
            if (config.ExportTotalWeight)
            {
                dt.Columns.Add(WeightColumn);
            }
            if (config.ExportNrOfBags)
            {
                dt.Columns.Add(BagCountColumn);
            }
            if (config.ExportNrOfSmallVats)
            {
                dt.Columns.Add(SmallVatCountColumn);
                // Each scaled column is added only when both its base flag and
                // ExportProvisionQuota are set; the row-filling code below nests the same two
                // checks.
                if (config.ExportProvisionQuota)
                {
                    dt.Columns.Add(ScaledSmallVatCountColumn);
                }
            }
            if (config.ExportNrOfLargeVats)
            {
                dt.Columns.Add(LargeVatCountColumn);
                if (config.ExportProvisionQuota)
                {
                    dt.Columns.Add(ScaledLargeVatCountColumn);
                }
            }
            if (config.ExportNrOfVats)
            {
                dt.Columns.Add(VatCountColumn);
                if (config.ExportProvisionQuota)
                {
                    dt.Columns.Add(ScaledVatCountColumn);
                }
            }
            if (config.ExportNrOfCollectionEvents)
            {
                dt.Columns.Add(CollectionEventCountColumn);
                if (config.ExportProvisionQuota)
                {
                    dt.Columns.Add(ScaledCollectionEventCountColumn);
                }
            }
            if (config.ExportNrOfVatsPerHour)
            {
                dt.Columns.Add(VatsPerHourColumn);
                if (config.ExportProvisionQuota)
                {
                    dt.Columns.Add(ScaledVatsPerHourColumn);
                }
            }
            if (config.ExportNrOfCollectionEventsPerHour)
            {
                dt.Columns.Add(CollectionEventsPerHourColumn);
                if (config.ExportProvisionQuota)
                {
                    dt.Columns.Add(ScaledCollectionEventsPerHourColumn);
                }
            }

            // Column order here puts the unloading site before the dump count and the tour end;
            // rows are filled by name, so the order only shapes the sheet.
            if (config.ExportStart)
            {
                dt.Columns.Add(StartColumn);
            }
            if (config.ExportDump)
            {
                dt.Columns.Add(DumpColumn);
            }

            if (config.ExportNrOfDumps)
            {
                dt.Columns.Add(NrOfDumpsColumn);
            }
            if (config.ExportEnd)
            {
                dt.Columns.Add(EndColumn);
            }

            if (config.ExportCollectionPerformance)
            {
                dt.Columns.Add(CollectionPerformanceColumn);
            }
            if (config.ExportWholeDayPerformance)
            {
                dt.Columns.Add(WholeDayPerformanceColumn);
            }
            if (config.ExportAvgCollectionSpeed)
            {
                dt.Columns.Add(CollectionSpeedColumn);
            }
            if (config.ExportAvgDrivingSpeed)
            {
                dt.Columns.Add(DrivingSpeedColumn);
            }
            if (config.ExportEmissionsCO)
            {
                dt.Columns.Add(EmissionsCOColumn);
            }
            if (config.ExportEmissionsNOx)
            {
                dt.Columns.Add(EmissionsNOxColumn);
            }
            if (config.ExportEmissionsPM)
            {
                dt.Columns.Add(EmissionsPMColumn);
            }
            // The quota column goes last, after the emissions columns, so it is the rightmost
            // column whenever it is enabled.
            if (config.ExportProvisionQuota)
            {
                dt.Columns.Add(ProvisionQuotaColumn);
            }

            // An empty results sequence still yields a table with headers, one blank row, an
            // optional cost total row of 0 and no per-site rows.
            foreach (var result in results)
            {
                var dr = dt.NewRow();
                // The row is added to the table before its cells are filled; DataRow cells can
                // still be set after adding.
                dt.Rows.Add(dr);

                if(config.ExportSequence)
                {
                    // Each per-result value is looked up through the cluster, tracking or analysis
                    // result on every access. A null in any intermediate object raises a
                    // NullReferenceException for that flag's column only.
                    dr[SequenceColumn] = result.Simulation.Cluster.SequenceNumber;
                }
                if (config.ExportTour)
                {
                    dr[TourColumn] = result.Tracking.Tour.Name;
                }
                if (config.ExportGroup)
                {
                    dr[GroupColumn] = result.Simulation.Cluster.GroupName;
                }
                if (config.ExportComment)
                {
                    dr[CommentColumn] = result.Simulation.Cluster.Comment;
                }
                if (config.ExportTripsPerYear)
                {
                    dr[TripsPerYearColumn] = result.Tracking.Tour.TripsPerYear;
                }
                if (config.ExportVehicle)
                {
                    dr[VehicleColumn] = result.Tracking.Vehicle.Name;
                }
                if (config.ExportNrOfLoaders)
                {
                    // Cast to int before formatting, so the cell shows a whole number.
                    dr[NrOfLoadersColumn] = ((int)result.Tracking.NrOfLoaders).ToString();
                }
                // Computed even when its column is off because the cost column below also needs
                // it. Example: vehicle 50 + driver 30 + 2 loaders at 25 gives 130 per hour. The
                // loader count comes from the cluster, while the loader column above shows the
                // tracking's count.
                var costPerHour = result.Tracking.Vehicle.CostsVehiclePerHour + result.Tracking.Vehicle.CostsDriverPerHour + result.Tracking.Vehicle.CostsLoaderPerHour * (int)result.Simulation.Cluster.NrOfLoaders;
                if (config.ExportCostsPerHour)
                {
                    dr[CostsPerHoursColumn] = costPerHour;
                }
                if (config.ExportTotalDistance)
                {
                    // Math.Round without a MidpointRounding argument rounds halves to even. For
                    // example, 0.125 becomes 0.12, not 0.13. This applies to every rounding in
                    // this method.
                    dr[TotalDistanceColumn] = Math.Round(result.Result.Distances.Total, 
2);
                }
                if (config.ExportTotalDistanceDeviation)
                {
                    // Relative deviations are stored as fractions and shown as percent: 0.0523
                    // becomes 5.23.
                    dr[TotalDistanceRelativeDeviationColumn] = Math.Round(result.Result.Benchmark.TotalDistanceRelativeDeviation * 100, 2);
                    dr[TotalDistanceAbsoluteDeviationColumn] = Math.Round(result.Result.Benchmark.TotalDistanceAbsoluteDeviation, 
2);
                }
                if (config.ExportTotalDuration)
                {
                    dr[TotalTimeColumn] = Math.Round(result.Result.Durations.Total, 
2);
                }
                if (config.ExportTotalDurationDeviation)
                {
                    dr[TotalTimeRelativDeviationColumn] = Math.Round(result.Result.Benchmark.TotalDurationRelativeDeviation * 100, 2);
                    dr[TotalTimeAbsoluteDeviationColumn] = Math.Round(result.Result.Benchmark.TotalDurationAbsoluteDeviation, 
2);
                }
                if (config.ExportBreaks)
                {
                    dr[BreakTimeColumn] = Math.Round(result.Result.Durations.Break, 
2);
                }
                if (config.ExportWorkingDuration)
                {
                    // Working time is total time minus breaks, e.g. 8.5 h − 0.75 h = 7.75 h.
                    dr[WorkingTimeColumn] = Math.Round(result.Result.Durations.Total - result.Result.Durations.Break, 
2);
                }
                if (config.ExportASVRDuration)
                {
                    // Sum of approach, collection, connection and return durations. For example,
                    // 0.5 + 4.0 + 1.2 + 0.4 = 6.1 h.
                    dr[TimeASVRColumn] = Math.Round(result.Result.Durations.Approach + result.Result.Durations.Collection + result.Result.Durations.Connection + result.Result.Durations.Return, 
2);
                }
                if (config.ExportEEDuration)
                {
                    // Sum of driving to the unloading site and the unloading itself. For example,
                    // 0.8 + 0.3 = 1.1 h.
                    dr[TimeEEColumn] = Math.Round(result.Result.Durations.DumpDriving + result.Result.Durations.Dump, 
2);
                }
                if (config.ExportCosts)
                {
                    // Costs per trip use the rounded value, and the yearly total multiplies that
                    // rounded value by trips per year: 6.2 h at 130 per hour gives 806, and with
                    // 52 trips 41912. The yearly total only accumulates when the cost column is
                    // exported.
                    var c = Math.Round(result.Result.Durations.Total * costPerHour, 2);
                    dr[CostsColumn] = c;
                    totalCosts += c * result.Tracking.Tour.TripsPerYear;
                }
                if (config.ExportTotalWeight)
                {
                    // Rounded to whole kilograms. The yearly tally further below uses the
                    // unrounded TotalWeight.
                    dr[WeightColumn] = Math.Round(result.Result.TotalWeight, 
0);
                }
                if (config.ExportNrOfBags)
                {
                    dr[BagCountColumn] = result.Result.NrOfBagCollections.ToString();
                }
                if (config.ExportNrOfSmallVats)
                {
                    // Small, large and total vat counts refer to the cluster's first fraction
                    // only.
                    dr[SmallVatCountColumn] = result.Simulation.Cluster.FirstFractionSmallVatCount.ToString();
                    if (config.ExportProvisionQuota)
                    {
                        // The scaled counts are written as their raw values, while the base counts
                        // above are turned into strings first.
                        dr[ScaledSmallVatCountColumn] = result.Simulation.Cluster.FirstFractionProvidedSmallVatCount;
                    }
                }
                if (config.ExportNrOfLargeVats)
                {
                    dr[LargeVatCountColumn] = result.Simulation.Cluster.FirstFractionLargeVatCount.ToString();
                    if (config.ExportProvisionQuota)
                    {
                        dr[ScaledLargeVatCountColumn] = result.Simulation.Cluster.FirstFractionProvidedLargeVatCount;
                    }
                }
                if (config.ExportNrOfVats)
                {
                    dr[VatCountColumn] = result.Simulation.Cluster.FirstFractionVatCount.ToString();
                    if (config.ExportProvisionQuota)
                    {
                        dr[ScaledVatCountColumn] = result.Simulation.Cluster.FirstFractionProvidedVatCount;
                    }
                }
                if (config.ExportNrOfCollectionEvents)
                {
                    // The count comes from the analysis result, not from the cluster. It can
                    // therefore differ from the vat count columns.
                    dr[CollectionEventCountColumn] = result.Result.NrOfCollectionEvents;
                    if (config.ExportProvisionQuota)
                    {
                        dr[ScaledCollectionEventCountColumn] = result.Result.NrOfCollectionEventsWithProvisionQuota;
                    }
                }
                if (config.ExportNrOfVatsPerHour)
                {
                    // Vats per hour divide by connection plus collection time only: 120 vats over
                    // 1.5 h + 2.5 h gives 30. If both durations are zero the double division gives
                    // infinity or NaN instead of throwing.
                    var vatsPerHour = Math.Round((double)result.Simulation.Cluster.FirstFractionVatCount / (result.Result.Durations.Connection + result.Result.Durations.Collection), 2);
                    dr[VatsPerHourColumn] = vatsPerHour;
                    if (config.ExportProvisionQuota)
                    {
                        // ProvisionQuota is a percentage, so 30 vats per hour at 80 gives 24. The
                        // scaled value starts from the already rounded figure.
                        dr[ScaledVatsPerHourColumn] = 
Math.Round(vatsPerHour * result.Simulation.Cluster.ProvisionQuota / 100, 2);
                    }
                }
                if (config.ExportNrOfCollectionEventsPerHour)
                {
                    // Same basis as vats per hour, but counting collection events from the
                    // analysis result instead of vats of the cluster.
                    var collectionEventsPerHour = Math.Round((double)result.Result.NrOfCollectionEvents / (result.Result.Durations.Connection + result.Result.Durations.Collection), 2);
                    dr[CollectionEventsPerHourColumn] = collectionEventsPerHour;
                    if (config.ExportProvisionQuota)
                    {
                        dr[ScaledCollectionEventsPerHourColumn] = 
Math.Round(collectionEventsPerHour * result.Simulation.Cluster.ProvisionQuota / 100, 2);
                    }
                }
                if (config.ExportStart)
                {
                    // Start, unloading site and end cells show only the Name of each cluster
                    // location.
                    dr[StartColumn] = result.Simulation.Cluster.Begin.Name;
                }
                if (config.ExportDump)
                {
                    dr[DumpColumn] = result.Simulation.Cluster.DumpLocation.Name;
                }
                if (config.ExportEnd)
                {
                    dr[EndColumn] = result.Simulation.Cluster.End.Name;
                }
                if (config.ExportNrOfDumps)
                {
                    dr[NrOfDumpsColumn] = result.Result.NrOfDumps;
                }    
                if (config.ExportCollectionPerformance)
                {
                    // Performance figures are rounded to whole kg/h. The speed and emission
                    // figures below are rounded to one decimal.
                    dr[CollectionPerformanceColumn] = Math.Round(result.Result.CollectionPerformance, 
0);
                }
                if (config.ExportWholeDayPerformance)
                {
                    dr[WholeDayPerformanceColumn] = Math.Round(result.Result.TotalPerformance, 
0);
                }
                if (config.ExportAvgCollectionSpeed)
                {
                    dr[CollectionSpeedColumn] = Math.Round(result.Result.AvgSpeedCollection, 
1);
                }
                if (config.ExportAvgDrivingSpeed)
                {
                    // Average speed while not collecting, as opposed to the collection speed
                    // above.
                    dr[DrivingSpeedColumn] = Math.Round(result.Result.AvgSpeedNoCollection, 
1);
                }
                if (config.ExportEmissionsCO)
                {
                    dr[EmissionsCOColumn] = Math.Round(result.Result.CO, 
1);
                }
                if (config.ExportEmissionsNOx)
                {
                    // The NOx column is filled from the result's NO property.
                    dr[EmissionsNOxColumn] = Math.Round(result.Result.NO, 
1);
                }
                if (config.ExportEmissionsPM)
                {
                    dr[EmissionsPMColumn] = Math.Round(result.Result.PM, 
1);
                }
                if (config.ExportProvisionQuota)
                {
                    // Written unrounded as the analysis result holds it.
                    dr[ProvisionQuotaColumn] = result.Result.ProvisionQuota;
                }

                // Yearly weight is tallied for every result regardless of the export flags, so the
                // unloading-site summary always appears.
                if (!weightPerDumpDict.ContainsKey(result.Simulation.Cluster.DumpLocation))
                {
                    // Each new site starts at 0 so the += below always finds its key. Keys are
                    // matched by DumpLocation's own equality. A cluster without a DumpLocation
                    // would make ContainsKey throw, since Dictionary rejects a null key.
                    weightPerDumpDict.Add(result.Simulation.Cluster.DumpLocation, 0d);
                }
                // Yearly weight is the trip weight times trips per year, e.g. 9000 kg × 52 =
                // 468000 kg.
                var weight = result.Result.TotalWeight * result.Tracking.Tour.TripsPerYear;
                weightPerDumpDict[result.Simulation.Cluster.DumpLocation] += weight;
                // The overall total uses the same yearly weight as the per-site sums. This keeps
                // the site shares below adding up to about 100%.
                totalWeight += weight;
            }
            // An empty row separates the per-cluster rows from the totals below.
            dt.Rows.Add(dt.NewRow());
            if (config.ExportCosts)
            {
                // The yearly cost total sits in the cost column of its own row, followed by
                // another empty row.
                var costsRow = dt.NewRow();
                // The summed total is written without rounding, although each per-trip cost was
                // rounded.
                costsRow[CostsColumn] = totalCosts;
                dt.Rows.Add(costsRow);
                // This blank row keeps the cost total apart from the per-site rows.
                dt.Rows.Add(dt.NewRow());
            }
            // From here weights are in tonnes: 468000 kg becomes 468.
            totalWeight /= 1000;
            // Each unloading site gets one row, written by position into the first three columns
            // regardless of which columns those are. Fewer than three columns makes the index
            // access throw.
            foreach (var d in weightPerDumpDict.Keys)
            {
                // Site rows follow the summary rows in the order the dictionary yields its keys.
                // Only the first three cells are set, and the rest stay empty.
                var r = dt.NewRow();
                dt.Rows.Add(r);
                r[0] = d.Name;
                // Divided by 1000 here as well, so the site weight and the overall weight are both
                // in tonnes before the share is taken.
                var weight = weightPerDumpDict[d] / 1000;
                // The site's yearly weight in tonnes, rounded to two decimals.
                r[1] = Math.Round(weight, 
2);
                // Share of the site in the overall yearly weight: 468 t of 1200 t gives 39.0%. If
                // the overall weight is zero the division gives NaN rather than throwing.
                var weightPercent = weight / totalWeight * 100;
                // Stored as text with a percent sign, so the sheet holds a string, not a number,
                // in this cell.
                r[2] = Math.Round(weightPercent, 
1).ToString() + "%";
            }

            // The serializer turns the finished table into the output file at filename, with the
            // column names as headings.
            var serializer = new DataTableExcelSerializer();
            // All rows, including the summary rows, go to a single sheet named "Simulation".
            serializer.Write(dt, filename, sheetName: "Simulation");
        }
    }
}
