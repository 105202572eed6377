/*
 * Turns tracking analyses into one semicolon-separated table where each row is a metric and each
 * column is a tracking. The three public methods differ only in whether rows get a label, sum or
 * average cell, and all of them call the private Write. Write creates every row object first. It
 * then walks parameters and results together by index, adding one cell per tracking to each metric
 * row. Finally it appends the rows to the table in a fixed order and hands the file name to the
 * table's Write. Optional simulation items and a simulation fraction add extra rows below the
 * metrics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Planning;
using zalnetec.awm.Simulations;
using zalnetec.awm.Simulations.CollectionVats;
using zalnetec.awm.Simulations.WeightDistribution;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Protocols.PrisatraExcel
{
    /// <summary>
    /// Has no fields, so each call builds its own table and rows and nothing carries over between
    /// exports on one instance.
    /// </summary>
    public class PrisatraExcelExporter
    {
        /// <summary>
        /// Writes one tracking as a single value column with labels but no sum or average cells. No
        /// aggregate name is passed, and Write reads that name only when averaging or summing.
        /// </summary>
        public void WriteValues(Tracking parameters, TrackingAnalysisResult result, string filename)
        {
            // Wrapping the single tracking and result in one-element lists lets the shared batch
            // path treat them as a one-column export.
            Write(new List<Tracking> { parameters }, new List<TrackingAnalysisResult> { result }, true, false, false, filename, null);
        }

        /// <summary>
        /// Writes labels plus an average cell per row. tourName becomes the aggregate name stored
        /// on the first row. parameters and results must line up index by index, because Write
        /// reads both with the same counter.
        /// </summary>
        public void WriteAverage(IList<Tracking> parameters, IList<TrackingAnalysisResult> results, string filename, string tourName)
        {
            Write(parameters, results, true, true, false, filename, tourName);
        }

        /// <summary>
        /// Writes labels plus a sum cell per row. If simulationItems is given, it needs an entry
        /// for every index of parameters. If simulationFraction is given, it adds one block of
        /// settings that hold a single value each.
        /// </summary>
        public void WriteSum(IList<Tracking> parameters, IList<TrackingAnalysisResult> results, string filename, string tourName, List<SimulationItem> simulationItems = null, SimulationFraction simulationFraction = null)
        {
            Write(parameters, results, true, false, true, filename, tourName, simulationItems, simulationFraction);
        }

        /// <summary>
        /// Each per-tracking row gets exactly one cell per loop pass, so column i of every such row
        /// belongs to parameters[i] and results[i]. A results list shorter than parameters makes
        /// the indexer throw, and extra results are never read.
        /// </summary>
        private void Write(IList<Tracking> parameters, IList<TrackingAnalysisResult> results, bool addLabels, bool addAverage, bool addSum, string filename, string aggregateColumnName, 
                List<SimulationItem> simulationItems = null, SimulationFraction simulationFraction = null)
        {
            // PrisatraExcelDataTable is not shown here; these three behaviours are handed to it
            // for every row it serializes.
            var excelDataTable = new PrisatraExcelDataTable();
            // The three flags are mapped independently. In Serialize, Fill emits the label, Sum()
            // or Average() for that position, while Skip has no case and emits nothing at all.
            if (addLabels)
                excelDataTable.LabelBehavior = PrisatraExcelRow.CellFillBehavior.Fill;
            else
                excelDataTable.LabelBehavior = PrisatraExcelRow.CellFillBehavior.Skip;
            if (addAverage)
                excelDataTable.AverageBehavior = PrisatraExcelRow.CellFillBehavior.Fill;
            else
                excelDataTable.AverageBehavior = PrisatraExcelRow.CellFillBehavior.Skip;
            if (addSum)
                excelDataTable.SumBehavior = PrisatraExcelRow.CellFillBehavior.Fill;
            else
                excelDataTable.SumBehavior = PrisatraExcelRow.CellFillBehavior.Skip;

            // Numeric rows keep doubles and compute real sums and averages. Text rows return an
            // empty string for both, so a Fill sum or average on them comes out blank.
            var durationRow = new PrisatraExcelTextRow("Aufzeichnung");
            var tripsPerYearRow = new PrisatraExcelNumericRow("Fahrten pro Jahr");
            var vehicleRow = new PrisatraExcelTextRow("Fahrzeug");
            // Compartment volumes are stored as text through ToString, so unlike the distance and
            // time rows they never produce a numeric sum or average.
            var volume1FirstCompartment = new PrisatraExcelTextRow("Kammervolumen 1 [m³]");
            var volume1SecondCompartment = new PrisatraExcelTextRow("Kammervolumen 2 [m³]");
            var lengthTotalRow = new PrisatraExcelNumericRow("Strecke [km]");
            var lengthApproachRow = new PrisatraExcelNumericRow("Anfahrt [km]");
            var lengthCollectionRow = new PrisatraExcelNumericRow("Sammlung [km]");
            var lengthConnectionRow = new PrisatraExcelNumericRow("Verbindung [km]");
            var lengthDumpDrivingRow = new PrisatraExcelNumericRow("Entleerfahrt [km]");
            var lengthDumpRow = new PrisatraExcelNumericRow("Entladestelle [km]");
            var lengthReturnRow = new PrisatraExcelNumericRow("Rückfahrt [km]");
            var lengthBreaksRow = new PrisatraExcelNumericRow("Pausen [km]");

            var timeTotalRow = new PrisatraExcelNumericRow("Fahrzeit [h]");
            var timeApproachRow = new PrisatraExcelNumericRow("Anfahrt [h]");
            var timeCollectionRow = new PrisatraExcelNumericRow("Sammlung [h]");
            var timeConnectionRow = new PrisatraExcelNumericRow("Verbindung [h]");
            var timeDumpDrivingRow = new PrisatraExcelNumericRow("Entleerfahrt [h]");
            var timeDumpRow = new PrisatraExcelNumericRow("Entladestelle [h]");
            var timeReturnRow = new PrisatraExcelNumericRow("Rückfahrt [h]");
            var timeBreaksRow = new PrisatraExcelNumericRow("Pausen [h]");
            var timeWorkRow = new PrisatraExcelNumericRow("Arbeitszeit Fahrer [h]");
            var timeTourInterruptionRow = new PrisatraExcelNumericRow("Unterbrechung [h]");
            var averageApproachRow = new PrisatraExcelNumericRow("Durchschn. Anfahrtsgeschwindigkeit [km/h]");
            var averageCollectionRow = new PrisatraExcelNumericRow("Durchschn. Sammelgeschwindigkeit [km/h]");
            var averageConnectionRow = new PrisatraExcelNumericRow("Durchschn. Verbindungsgeschwindigkeit [km/h]");
            var averageDumpDrivingRow = new PrisatraExcelNumericRow("Durchschn. Entleerweggeschwindigkeit [km/h]");
            var averageDumpRow = new PrisatraExcelNumericRow("Durchschn. Entladestellengeschwindigkeit [km/h]");
            var averageReturnRow = new PrisatraExcelNumericRow("Durchschn. Rückfahrtsgeschwindigkeit [km/h]");
            var averageNoCollectionRow = new PrisatraExcelNumericRow("Durchschn. Nicht-Sammelgeschwindigkeit [km/h]");
            
            var minimalConnectionLengthRow = new PrisatraExcelNumericRow("Min. Verbindungsstreckenlänge [m]");
            var dumpZoneRow = new PrisatraExcelNumericRow("Entladezone [m]");

            var weightFraction1Row = new PrisatraExcelNumericRow("Gewicht (Fraktion 1) [kg]");
            var weightFraction2Row = new PrisatraExcelNumericRow("Gewicht (Fraktion 2) [kg]");

            var amountDumpsRow = new PrisatraExcelNumericRow("Entleerungen");
            var weightPerDumpFirstFractionRow = new PrisatraExcelNumericRow("Durchschn. Entleergewicht (Fraktion 1) [kg]");
            var weightPerDumpSecondFractionRow = new PrisatraExcelNumericRow("Durchschn. Entleergewicht (Fraktion 2) [kg]");
            var collectionPerformanceRow = new PrisatraExcelNumericRow("Sammelleistung [kg/h]");
            var dayPerformanceRow = new PrisatraExcelNumericRow("Tagesleistung [kg/h]");
            var kilometersPerTonRow = new PrisatraExcelNumericRow("km/to");
            var emissionCORow = new PrisatraExcelNumericRow("CO [kg]");
            var emissionNORow = new PrisatraExcelNumericRow("NO [kg]");
            var emissionPMRow = new PrisatraExcelNumericRow("PM [kg]");
            var costPerTonRow = new PrisatraExcelNumericRow("Kosten/to [EUR/to]");
            var costTotalRow = new PrisatraExcelNumericRow("Gesamtkosten [EUR]");

            // One instance serves as a spacer row. It gets a blank cell per tracking in the loop
            // and is appended eight times further down.
            var emptyRow = new PrisatraExcelTextRow("");

            // Works as a heading line for the simulation block and receives one blank cell per
            // tracking, so its width matches the data rows.
            var simulationProtocolNoteRow = new PrisatraExcelTextRow("Simulations Parameter:");
            var simFirstWeekRow = new PrisatraExcelTextRow("Erste KW");
            var simLastWeekRow = new PrisatraExcelTextRow("Letzte KW");
            var simTrafficFactorRow = new PrisatraExcelTextRow("Staufaktor");
            var simDumpZoneRow = new PrisatraExcelTextRow("Entladezonen Reichweite");
            var simDumpDurationRow = new PrisatraExcelTextRow("Entleerdauer");
            var simNoDumpingRow = new PrisatraExcelTextRow("Am Ende der Route entleeren");
            var simCollectionAccelerationRow = new PrisatraExcelTextRow("Beschleunigungsfaktor Sammlung");
            var simNoCollectionAccelerationRow = new PrisatraExcelTextRow("Beschleunigungsfaktor Nicht-Sammlung");
            var simIgnoreMaximumWeightRow = new PrisatraExcelTextRow("Maximalgewicht ignorieren");
            var simMinimumConnectionLength = new PrisatraExcelTextRow("Minimale Verbindungslänge");
            var simUseSmartRoutingRow = new PrisatraExcelTextRow("Intelligentes Routing verwenden");
            var simUseAlgorithmCalculationRow = new PrisatraExcelTextRow("AlgorithicDistanceTimeCalculation verwenden");
            // The fraction rows take a single cell each, filled only on the first loop pass,
            // because one fraction's settings apply to the whole export.
            var simFraction1NameRow = new PrisatraExcelTextRow("Fraktion 1 - Name");
            var simFraction1VatStrategyRow = new PrisatraExcelTextRow("Fraktion 1 - Behälterfüllstrategie");
            var simFraction1WeightCalculationRow = new PrisatraExcelTextRow("Fraktion 1 - Abfallmengenberechnung");
            var simFraction1StaticWeightRow = new PrisatraExcelTextRow("Fraktion 1 - Statische Abfallmenge pro Jahr");
            var simFraction1ExposeThresholdRow = new PrisatraExcelTextRow("Fraktion 1 - Füllgrad");
            var simFraction1UseSmallVatRow = new PrisatraExcelTextRow("Fraktion 1 - Kleinbehälter verwenden");
            var simFraction1UseAsBagRow = new PrisatraExcelTextRow("Fraktion 1 - Abfallsack als Kleinbehälter verwenden");
            var simFraction1VatVolumeRow = new PrisatraExcelTextRow("Fraktion 1 - Kleinbehälter Volumen");
            var simFraction1VatLoadingTimeRow = new PrisatraExcelTextRow("Fraktion 1 - Kleinbehälter Ladezeit");
            var simFraction1UseLargeVatRow = new PrisatraExcelTextRow("Fraktion 1 - Großbehälter verwenden");
            var simFraction1LargeVatVolumeRow = new PrisatraExcelTextRow("Fraktion 1 - Großbehälter Volumen");
            var simFraction1LargeVatLoadingTimeRow = new PrisatraExcelTextRow("Fraktion 1 - Großbehälter Ladezeit");
            var simFraction1LargeVatThresholdRow = new PrisatraExcelTextRow("Fraktion 1 - Großbehälter ab Einwohnerzahl größer als");
            var simFraction1LargeVatVolumeThreshold = new PrisatraExcelTextRow("Fraktion 1 - Großbehälter ab Volumen größer als");

            //Small grouptexts
            var simItemNrRow = new PrisatraExcelTextRow("Simulationselement Nr.");
            // These rows get one cell per tracking, read from simulationItems at the same index,
            // and are added to the table only when simulationItems is not null.
            var simGroupRow = new PrisatraExcelTextRow("Guppenname");
            var simRouteRow = new PrisatraExcelTextRow("Routename");
            var simWeekDayRow = new PrisatraExcelTextRow("Wochentag");
            var simRhythmsRow = new PrisatraExcelTextRow("Rhythmus");
            var simForcedRhythmsRow = new PrisatraExcelTextRow("Erzwunger Rhythmus");
            var simFirstWeekRowWeek = new PrisatraExcelTextRow("Erste KW");
            var simLastWeekRowWeek = new PrisatraExcelTextRow("Letzte KW");
            var simVehicleRow = new PrisatraExcelTextRow("Fahrzeug");
            var simLoadersRow = new PrisatraExcelTextRow("Anzahl Lader");
            var simStartRow = new PrisatraExcelTextRow("Start");
            var simEndRow = new PrisatraExcelTextRow("Ende");
            var simDumpRow = new PrisatraExcelTextRow("Entladestelle");
            var simWeightRow = new PrisatraExcelTextRow("Gewicht");
            var simWeightDistributionRow = new PrisatraExcelTextRow("Gewichtverteilungsmodell");

            // GetFileNameWithoutExtension drops the directory and the last extension, so
            // "tours/north.csv" gives "north". A null name stays null.
            if (addAverage || addSum)
                durationRow.VariableValue = Path.GetFileNameWithoutExtension(aggregateColumnName);

            // The count of parameters sets the number of value columns. With an empty list every
            // row keeps only its label and the loop body never runs.
            for (int counter = 0; counter < parameters.Count; counter++)
            {
                var tracking = parameters[counter];
                var result = results[counter];

                // Without a tour the column still gets the tracking name, and trips per year falls
                // back to 0 so this row stays as long as the others.
                if (tracking.Tour != null)
                {
                    durationRow.Add(tracking.Name);
                    tripsPerYearRow.Add(tracking.Tour.TripsPerYear);
                }
                else
                {
                    durationRow.Add(tracking.Name);
                    tripsPerYearRow.Add(0);
                }

                // Vehicle and its compartments are used without a null check, so every tracking
                // needs a vehicle or a NullReferenceException ends the export before anything is
                // written.
                vehicleRow.Add(tracking.Vehicle.Name);
                volume1FirstCompartment.Add(tracking.Vehicle.FirstCompartment.ToString());
                volume1SecondCompartment.Add(tracking.Vehicle.SecondCompartment.ToString());
                
                // Distances, durations and speeds are rounded to two decimals with Math.Round's
                // default midpoint-to-even rule, so 0.125 becomes 0.12 rather than 0.13.
                lengthTotalRow.Add(Math.Round(result.Distances.Total, 2));
                lengthApproachRow.Add(Math.Round(result.Distances.Approach, 2));
                lengthCollectionRow.Add(Math.Round(result.Distances.Collection, 2));
                lengthConnectionRow.Add(Math.Round(result.Distances.Connection, 2));
                lengthDumpDrivingRow.Add(Math.Round(result.Distances.DumpDriving, 2));
                lengthDumpRow.Add(Math.Round(result.Distances.Dump, 2));
                lengthReturnRow.Add(Math.Round(result.Distances.Return, 2));
                lengthBreaksRow.Add(Math.Round(result.Distances.Break, 2));

                timeTotalRow.Add(Math.Round(result.Durations.Total, 2));
                timeApproachRow.Add(Math.Round(result.Durations.Approach, 2));
                timeCollectionRow.Add(Math.Round(result.Durations.Collection, 2));
                timeConnectionRow.Add(Math.Round(result.Durations.Connection, 2));
                timeDumpDrivingRow.Add(Math.Round(result.Durations.DumpDriving, 2));
                timeDumpRow.Add(Math.Round(result.Durations.Dump, 2));
                timeReturnRow.Add(Math.Round(result.Durations.Return, 2));
                timeBreaksRow.Add(Math.Round(result.Durations.Break, 2));
                timeWorkRow.Add(Math.Round(result.Durations.Working, 2));
                timeTourInterruptionRow.Add(Math.Round(result.Durations.TourInterruption, 2));
                averageApproachRow.Add(Math.Round(result.AvgSpeedApproach, 2));
                averageCollectionRow.Add(Math.Round(result.AvgSpeedCollection, 2));
                averageConnectionRow.Add(Math.Round(result.AvgSpeedConnection, 2));
                averageDumpDrivingRow.Add(Math.Round(result.AvgSpeedDumpDriving, 2));
                averageDumpRow.Add(Math.Round(result.AvgSpeedDump, 2));
                averageReturnRow.Add(Math.Round(result.AvgSpeedReturn, 2));
                averageNoCollectionRow.Add(Math.Round(result.AvgSpeedNoCollection, 2));

                // These two values come from the tracking attached to the result, not from
                // parameters[counter], and are written without rounding.
                minimalConnectionLengthRow.Add(result.Tracking.MinimumConnectionLength);
                dumpZoneRow.Add(result.Tracking.DumpZone);
                
                // Weights are rounded to whole kilograms with midpoint-to-even, so 1234.5 becomes
                // 1234. The cost-per-ton line below uses the unrounded weights.
                weightFraction1Row.Add(Math.Round(tracking.FirstFractionWeight, 0));
                weightFraction2Row.Add(Math.Round(tracking.SecondFractionWeight, 0));

                amountDumpsRow.Add(result.NrOfDumps);
                weightPerDumpFirstFractionRow.Add(Math.Round(result.AvgWeightPerDumpFirstFraction, 0));
                weightPerDumpSecondFractionRow.Add(Math.Round(result.AvgWeightPerDumpSecondFraction, 0));
                // The order of Add calls inside the loop does not decide anything. The Rows.Add
                // sequence below fixes the table order, and there collection performance comes
                // before day performance.
                dayPerformanceRow.Add(Math.Round(result.TotalPerformance, 2));
                collectionPerformanceRow.Add(Math.Round(result.CollectionPerformance, 2));
                kilometersPerTonRow.Add(Math.Round(result.KilometersPerTon, 2));
                // Emissions keep five decimals instead of two, so 0.001237 is written as 0.00124.
                emissionCORow.Add(Math.Round(result.CO, 5));
                emissionNORow.Add(Math.Round(result.NO, 5));
                emissionPMRow.Add(Math.Round(result.PM, 5));
                // Total cost is divided by the combined weight converted from kilograms to tonnes.
                // For example, 450 over (6000 + 3000) / 1000 = 9 gives 50. With a zero total
                // weight the double division yields infinity, or NaN if the cost is also zero,
                // instead of throwing.
                costPerTonRow.Add(Math.Round(result.TotalCosts / ((tracking.FirstFractionWeight + tracking.SecondFractionWeight) / 1000d), 2));
                costTotalRow.Add(Math.Round(result.TotalCosts, 2));

                // Both spacer rows get one blank cell per tracking so they span as many columns as
                // the data rows.
                simulationProtocolNoteRow.Add("");
                emptyRow.Add("");

                // simulationItems is indexed with the same counter, so it must hold at least as
                // many entries as parameters. Its Route, Vehicle, Start and End are used without
                // null checks.
                if (simulationItems != null)
                {
                    var simulationItem = simulationItems[counter];
                    simItemNrRow.Add(simulationItem.Number.ToString());
                    simGroupRow.Add(simulationItem.GroupName);
                    simRouteRow.Add(simulationItem.Route.Name);
                    // Enum.GetName returns the member name, or null when the value matches no
                    // DayOfWeek member, and then the cell holds no text.
                    simWeekDayRow.Add(Enum.GetName(typeof(DayOfWeek), simulationItem.Weekday));
                    simRhythmsRow.Add(simulationItem.Rhythms);
                    simForcedRhythmsRow.Add(simulationItem.ForcedRhythm.ToString());
                    simFirstWeekRowWeek.Add(simulationItem.FirstWeek.ToString());
                    simLastWeekRowWeek.Add(simulationItem.LastWeek.ToString());
                    simVehicleRow.Add(simulationItem.Vehicle.Name);
                    // The loader count is cast to int before formatting, so the cell always shows
                    // a whole number.
                    simLoadersRow.Add(((int)simulationItem.NrOfLoaders).ToString());
                    simStartRow.Add(simulationItem.Start.Name);
                    simEndRow.Add(simulationItem.End.Name);
                    simWeightRow.Add(simulationItem.Weight.ToString());
                    simWeightDistributionRow.Add(Enum.GetName(typeof(WeightDistributionType), simulationItem.WeightDistribution));
                }

                // Settings that hold one value are written once, into the first column only. An
                // empty parameters list therefore leaves these rows without any cell.
                if (counter == 0)
                {
                    // Both week rows receive the fixed text "0" whatever the inputs are.
                    simFirstWeekRow.Add("0");
                    simLastWeekRow.Add("0");

                    if (simulationFraction != null)
                    {
                        simFraction1NameRow.Add(simulationFraction.ToString());
                        simFraction1VatStrategyRow.Add(Enum.GetName(typeof(VatFillStrategy), simulationFraction.VatFillStrategy));
                        simFraction1WeightCalculationRow.Add(Enum.GetName(typeof(WeightCalculationType), simulationFraction.WeightCalculationType));
                        simFraction1StaticWeightRow.Add(simulationFraction.StaticWeightPerPersonAndYear.ToString());
                        simFraction1ExposeThresholdRow.Add(simulationFraction.ExposeThreshold.ToString());
                        // The booleans are written as lowercase literals, because bool.ToString
                        // would give "True" and "False".
                        simFraction1UseSmallVatRow.Add(simulationFraction.UseSmallVats ? "true" : "false");
                        simFraction1UseAsBagRow.Add(simulationFraction.UseSmallVatsAsBags ? "true" : "false");
                        // These ToString calls format with the current culture, so any decimal
                        // separator follows the machine's culture settings.
                        simFraction1VatVolumeRow.Add(simulationFraction.SmallVatVolume.ToString());
                        simFraction1VatLoadingTimeRow.Add(simulationFraction.SmallVatLoadingTime.ToString());
                        simFraction1UseLargeVatRow.Add(simulationFraction.UseLargeVats ? "true" : "false");
                        simFraction1LargeVatVolumeRow.Add(simulationFraction.LargeVatVolume.ToString());
                        simFraction1LargeVatLoadingTimeRow.Add(simulationFraction.LargeVatLoadingTime.ToString());
                        simFraction1LargeVatThresholdRow.Add(simulationFraction.LargeVatInhabitantsThreshold.ToString());
                        simFraction1LargeVatVolumeThreshold.Add(simulationFraction.LargeVatVolumeThreshold.ToString());
                    }
                }
            }

            // Rows reach the table in this order, independent of the order in which they were
            // filled. Each row in this block carries one value per tracking.
            excelDataTable.Rows.Add(durationRow);
            excelDataTable.Rows.Add(tripsPerYearRow);
            excelDataTable.Rows.Add(vehicleRow);
            excelDataTable.Rows.Add(volume1FirstCompartment);
            excelDataTable.Rows.Add(volume1SecondCompartment);

            excelDataTable.Rows.Add(lengthTotalRow);
            excelDataTable.Rows.Add(lengthApproachRow);
            excelDataTable.Rows.Add(lengthCollectionRow);
            excelDataTable.Rows.Add(lengthConnectionRow);
            excelDataTable.Rows.Add(lengthDumpDrivingRow);
            excelDataTable.Rows.Add(lengthDumpRow);
            excelDataTable.Rows.Add(lengthReturnRow);
            excelDataTable.Rows.Add(lengthBreaksRow);

            excelDataTable.Rows.Add(timeTotalRow);
            excelDataTable.Rows.Add(timeApproachRow);
            excelDataTable.Rows.Add(timeCollectionRow);
            excelDataTable.Rows.Add(timeConnectionRow);
            excelDataTable.Rows.Add(timeDumpDrivingRow);
            excelDataTable.Rows.Add(timeDumpRow);
            excelDataTable.Rows.Add(timeReturnRow);
            excelDataTable.Rows.Add(timeBreaksRow);
            excelDataTable.Rows.Add(timeWorkRow);
            excelDataTable.Rows.Add(timeTourInterruptionRow);

            excelDataTable.Rows.Add(averageApproachRow);
            excelDataTable.Rows.Add(averageCollectionRow);
            excelDataTable.Rows.Add(averageConnectionRow);
            excelDataTable.Rows.Add(averageDumpDrivingRow);
            excelDataTable.Rows.Add(averageDumpRow);
            excelDataTable.Rows.Add(averageReturnRow);
            excelDataTable.Rows.Add(averageNoCollectionRow);

            excelDataTable.Rows.Add(minimalConnectionLengthRow);
            excelDataTable.Rows.Add(dumpZoneRow);
            
            excelDataTable.Rows.Add(weightFraction1Row);
            excelDataTable.Rows.Add(weightFraction2Row);

            excelDataTable.Rows.Add(amountDumpsRow);
            excelDataTable.Rows.Add(weightPerDumpFirstFractionRow);
            excelDataTable.Rows.Add(weightPerDumpSecondFractionRow);
            excelDataTable.Rows.Add(collectionPerformanceRow);
            excelDataTable.Rows.Add(dayPerformanceRow);
            excelDataTable.Rows.Add(kilometersPerTonRow);
            excelDataTable.Rows.Add(emissionCORow);
            excelDataTable.Rows.Add(emissionNORow);
            excelDataTable.Rows.Add(emissionPMRow);
            excelDataTable.Rows.Add(costPerTonRow);
            excelDataTable.Rows.Add(costTotalRow);

            // The simulation rows are appended only when simulationItems is supplied, after eight
            // references to the same spacer row.
            if (simulationItems != null)
            {
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(emptyRow);
                excelDataTable.Rows.Add(simulationProtocolNoteRow);
                excelDataTable.Rows.Add(simFirstWeekRow);
                excelDataTable.Rows.Add(simLastWeekRow);
                excelDataTable.Rows.Add(simTrafficFactorRow);
                excelDataTable.Rows.Add(simDumpZoneRow);
                excelDataTable.Rows.Add(simDumpDurationRow);
                excelDataTable.Rows.Add(simNoDumpingRow);
                excelDataTable.Rows.Add(simFraction1ExposeThresholdRow);
                excelDataTable.Rows.Add(simCollectionAccelerationRow);
                excelDataTable.Rows.Add(simNoCollectionAccelerationRow);
                excelDataTable.Rows.Add(simIgnoreMaximumWeightRow);
                excelDataTable.Rows.Add(simMinimumConnectionLength);
                excelDataTable.Rows.Add(simUseSmartRoutingRow);
                excelDataTable.Rows.Add(simUseAlgorithmCalculationRow);
                excelDataTable.Rows.Add(simItemNrRow);
                excelDataTable.Rows.Add(simGroupRow);
                excelDataTable.Rows.Add(simRouteRow);
                excelDataTable.Rows.Add(simWeekDayRow);
                excelDataTable.Rows.Add(simRhythmsRow);
                excelDataTable.Rows.Add(simForcedRhythmsRow);
                excelDataTable.Rows.Add(simFirstWeekRowWeek);
                excelDataTable.Rows.Add(simLastWeekRowWeek);
                excelDataTable.Rows.Add(simVehicleRow);
                excelDataTable.Rows.Add(simLoadersRow);
                excelDataTable.Rows.Add(simStartRow);
                excelDataTable.Rows.Add(simEndRow);
                excelDataTable.Rows.Add(simDumpRow);
                excelDataTable.Rows.Add(simWeightRow);
                excelDataTable.Rows.Add(simWeightDistributionRow);
            }

            // This block depends only on simulationFraction, so it can appear without the
            // simulation item rows. Each of its rows holds a single cell from the first loop pass.
            if (simulationFraction != null)
            {
                excelDataTable.Rows.Add(simFraction1NameRow);
                excelDataTable.Rows.Add(simFraction1VatStrategyRow);
                excelDataTable.Rows.Add(simFraction1WeightCalculationRow);
                excelDataTable.Rows.Add(simFraction1StaticWeightRow);
                excelDataTable.Rows.Add(simFraction1ExposeThresholdRow);
                excelDataTable.Rows.Add(simFraction1UseSmallVatRow);
                excelDataTable.Rows.Add(simFraction1UseAsBagRow);
                excelDataTable.Rows.Add(simFraction1VatVolumeRow);
                excelDataTable.Rows.Add(simFraction1VatLoadingTimeRow);
                excelDataTable.Rows.Add(simFraction1UseLargeVatRow);
                excelDataTable.Rows.Add(simFraction1LargeVatVolumeRow);
                excelDataTable.Rows.Add(simFraction1LargeVatLoadingTimeRow);
                excelDataTable.Rows.Add(simFraction1LargeVatThresholdRow);
                excelDataTable.Rows.Add(simFraction1LargeVatVolumeThreshold);
            }

            // The whole table is built in memory first, and filename is not touched until this
            // call.
            excelDataTable.Write(filename);
        }

    }
}
