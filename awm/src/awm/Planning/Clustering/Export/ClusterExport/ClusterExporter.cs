using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using zalnetec.awm.Analysis;
using zalnetec.awm.Configuration;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;

namespace zalnetec.awm.Planning.Clustering.Export.ClusterExport
{
    /// <summary>
    /// Schreibt die Planungsdaten der Abfuhrgebiete in eine Excel-Datei: je Gebiet eine Zeile, je
    /// in der Konfiguration gewähltem Wert eine Spalte, auf Wunsch mit einer Summenzeile.
    /// </summary>
    public class ClusterExporter
    {
        private class Column
        {
            public string Header;
            public Func<Cluster, object> Value;
            public bool Summable;
        }

        public void Write(string filename, IEnumerable<Cluster> clusters, ClusterExportConfiguration configuration)
        {
            var clusterList = clusters.ToList();
            var columns = CreateColumns(configuration, clusterList);

            var table = new DataTable();
            foreach (var column in columns)
            {
                table.Columns.Add(column.Header, typeof(object));
            }

            foreach (var cluster in clusterList)
            {
                var row = table.NewRow();
                for (int i = 0; i < columns.Count; i++)
                {
                    row[i] = columns[i].Value(cluster) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }

            if (configuration.ExportSumValues && table.Rows.Count > 0)
            {
                var sumRow = table.NewRow();
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].Summable)
                    {
                        sumRow[i] = clusterList.Sum(c => Convert.ToDouble(columns[i].Value(c) ?? 0));
                    }
                }
                if (columns.Count > 0 && !columns[0].Summable)
                {
                    sumRow[0] = "Summe";
                }
                table.Rows.Add(sumRow);
            }

            var sheet = new ExcelSheetData { DataTable = table, SheetName = "Planungsdaten", SheetIndex = 0 };
            new DataTableExcelSerializer().Write(new List<ExcelSheetData> { sheet }, filename, false);
        }

        private static List<Column> CreateColumns(ClusterExportConfiguration c, List<Cluster> clusters)
        {
            var columns = new List<Column>();
            void Add(bool selected, string header, Func<Cluster, object> value, bool summable = false)
            {
                if (selected)
                {
                    columns.Add(new Column { Header = header, Value = value, Summable = summable });
                }
            }
            Func<CollectionVat, bool> isSmall = b => b.Volume <= PrisatraLibraryConfiguration.Instance.CollectionVats.SmallVatVolumeThreshold;
            Func<Cluster, List<CollectionVat>> bins = cl => cl.GetBins(cl.Set?.EffectiveDate);

            Add(c.ExportTourName, "Tour", cl => cl.Name);
            Add(c.ExportDayOfWeek, "Wochentag", cl => cl.Tour != null ? Zalnetec.Library.Data.DayOfWeekHelper.ToString(cl.Tour.Weekday) : null);
            Add(c.ExportGroup, "Gruppe", cl => cl.GroupName);
            Add(c.ExportComment, "Kommentar", cl => cl.Comment);
            Add(c.ExportFractionName, "Fraktion", cl => cl.FirstFraction.ToStringIfNotNull());
            Add(c.ExportCollectionsPerYear, "Leerungen pro Jahr", cl => cl.CollectionsPerYear);
            Add(c.ExportTripsPerYear, "Fahrten pro Jahr", cl => cl.TripsPerYear, true);
            Add(c.ExportStartDate, "Startdatum", cl => cl.Tour?.StartDate);
            Add(c.ExportWeightModel, "Abfallmengenberechnung", cl => cl.FirstFractionWeightCalculationType.ToString());
            Add(c.ExportStartWeight, "Startgewicht (kg)", cl => cl.StartWeight, true);
            Add(c.ExportBinGroups, "Behältergruppen", cl => cl.BinGroupFilter);
            Add(c.ExportWeight, "Gewicht (t)", cl => Math.Round(cl.FirstFractionWeight / 1000, 2), true);
            Add(c.ExportVolume, "Volumen (m³)", cl => Math.Round(cl.FirstFractionVolume / 1000, 2), true);
            Add(c.ExportTotalWorkload, "Leerungsaufwand", cl => Math.Round(cl.NormalizedWorkloadPerLoader * Math.Max(1, (int)cl.NrOfLoaders), 2), true);
            Add(c.ExportNormalizedWorkload, "Leerungsaufwand pro Lader", cl => Math.Round(cl.NormalizedWorkloadPerLoader, 2), true);
            Add(c.ExportSimulatedDuration, "Simulierte Dauer (h)", cl => cl.SimulationResult != null ? Math.Round(cl.SimulationResult.Durations.Total, 2) : (object)null, true);
            Add(c.ExportSimulatedDistance, "Simulierte Strecke (km)", cl => cl.SimulationResult != null ? Math.Round(cl.SimulationResult.Distances.Total, 2) : (object)null, true);
            foreach (var (name, selector) in new (string, Func<DistanceDurationValues, double>)[]
            {
                ("Anfahrt", v => v.Approach), ("Sammlung", v => v.Collection), ("Verbindung", v => v.Connection),
                ("Fahrt Entladestelle", v => v.DumpDriving), ("Entladung", v => v.Dump), ("Rückfahrt", v => v.Return), ("Pause", v => v.Break),
            })
            {
                Add(c.ExportSimulatedDurationDetails, $"Dauer {name} (h)", cl => cl.SimulationResult != null ? Math.Round(selector(cl.SimulationResult.Durations), 2) : (object)null, true);
                Add(c.ExportSimulatedDistanceDetails, $"Strecke {name} (km)", cl => cl.SimulationResult != null ? Math.Round(selector(cl.SimulationResult.Distances), 2) : (object)null, true);
            }
            Add(c.ExportVehicleName, "Fahrzeug", cl => cl.Vehicle.ToStringIfNotNull());
            Add(c.ExportFillLevel, "Beladung (%)", cl => cl.LoadingPercentage);
            Add(c.ExportProvisionQuota, "Bereitstellungsquote (%)", cl => cl.ProvisionQuota);
            Add(c.ExportAllowOverload, "Überladung erlaubt", cl => cl.AllowOverloadVehicle ? "Ja" : "Nein");
            Add(c.ExportCategory, "Kategorie", cl => string.IsNullOrEmpty(cl.HardCategoryFilter) ? cl.Vehicle?.Category : cl.HardCategoryFilter);
            Add(c.ExportNrOfLoaders, "Lader", cl => (int)cl.NrOfLoaders);
            Add(c.ExportTourStart, "Tourbeginn", cl => cl.Begin.ToStringIfNotNull());
            Add(c.ExportTourEnd, "Tourende", cl => cl.End.ToStringIfNotNull());
            Add(c.ExportCoDriverDropOff, "Absetzpunkt Lader", cl => cl.StaffDropOffLocation.ToStringIfNotNull());
            Add(c.ExportBreakDuration, "Pause (min)", cl => cl.BreakDuration1, true);
            Add(c.ExportDump, "Entladestelle", cl => cl.DumpLocation.ToStringIfNotNull());
            Add(c.ExportDumpDuration, "Entladedauer (min)", cl => cl.DumpDuration, true);
            Add(c.ExportDumpAtEnd, "Entladung am Ende", cl => cl.DumpAtEnd ? "Ja" : "Nein");
            Add(c.ExportNrOfDumps, "Entladungen", cl => cl.SimulationResult?.NrOfDumps, true);
            Add(c.ExportSpeeds, "Geschwindigkeiten (km/h)", cl => string.Join(" / ", new[] { cl.AvgSpeedApproach, cl.AvgSpeedCollection, cl.AvgSpeedConnection, cl.AvgSpeedDumpDriving, cl.AvgSpeedDump, cl.AvgSpeedReturn }.Select(s => s.ToInvariantString(1))));
            Add(c.ExportSmallBinCount, "Kleine Behälter", cl => cl.FirstFractionSmallVatCount, true);
            Add(c.ExportLargeBinCount, "Große Behälter", cl => cl.FirstFractionLargeVatCount, true);
            Add(c.ExportTotalBinCount, "Behälter", cl => cl.FirstFractionVatCount, true);
            var volumes = clusters.SelectMany(bins).Select(b => b.Volume).Distinct().OrderBy(v => v).ToList();
            foreach (var volume in volumes)
            {
                Add(c.ExportBinCountsPerVolume, $"Anzahl {volume} l", cl => bins(cl).Count(b => b.Volume == volume), true);
                Add(c.ExportBinVolumesPerVolume, $"Volumen {volume} l (m³)", cl => bins(cl).Where(b => b.Volume == volume).Sum(b => b.Volume) / 1000.0, true);
            }
            Add(c.ExportSmallBinVolume, "Volumen kleine Behälter (m³)", cl => bins(cl).Where(isSmall).Sum(b => b.Volume) / 1000.0, true);
            Add(c.ExportLargeBinVolume, "Volumen große Behälter (m³)", cl => bins(cl).Where(b => !isSmall(b)).Sum(b => b.Volume) / 1000.0, true);
            Add(c.ExportTotalBinVolume, "Volumen Behälter (m³)", cl => cl.FirstFractionVatVolume / 1000.0, true);
            Add(c.ExportSmallBinServiceTime, "Servicezeit kleine Behälter (h)", cl => Math.Round(cl.FirstFractionSmallVatServiceTime.TotalHours, 2), true);
            Add(c.ExportLargeBinServiceTime, "Servicezeit große Behälter (h)", cl => Math.Round(cl.FirstFractionLargeVatServiceTime.TotalHours, 2), true);
            Add(c.ExportTotalBinServiceTime, "Servicezeit Behälter (h)", cl => Math.Round((cl.FirstFractionSmallVatServiceTime + cl.FirstFractionLargeVatServiceTime).TotalHours, 2), true);
            Add(c.ExportSmallBinAlternativeServiceTime, "Alt. Servicezeit kleine Behälter (h)", cl => Math.Round(cl.FirstFractionSmallVatAlternativeServiceTime.TotalHours, 2), true);
            Add(c.ExportLargeBinAlternativeServiceTime, "Alt. Servicezeit große Behälter (h)", cl => Math.Round(cl.FirstFractionLargeVatAlternativeServiceTime.TotalHours, 2), true);
            Add(c.ExportTotalBinAlternativeServiceTime, "Alt. Servicezeit Behälter (h)", cl => Math.Round((cl.FirstFractionSmallVatAlternativeServiceTime + cl.FirstFractionLargeVatAlternativeServiceTime).TotalHours, 2), true);
            Add(c.ExportSmallBinCollectionTime, "Leerungszeit kleine Behälter (h)", cl => Math.Round(cl.FirstFractionSmallVatCollectionTime.TotalHours, 2), true);
            Add(c.ExportLargeBinCollectionTime, "Leerungszeit große Behälter (h)", cl => Math.Round(cl.FirstFractionLargeVatCollectionTime.TotalHours, 2), true);
            Add(c.ExportTotalBinCollectionTime, "Leerungszeit Behälter (h)", cl => Math.Round((cl.FirstFractionSmallVatCollectionTime + cl.FirstFractionLargeVatCollectionTime).TotalHours, 2), true);
            Add(c.ExportCollectionPointCount, "Sammelstellen", cl => cl.NrOfCollectionPoints, true);
            Add(c.ExportInhabitants, "Einwohner", cl => cl.Inhabitants, true);
            Add(c.ExportCollectionPointTypes, "Sammelstellentypen", cl => string.Join(", ", cl.CollectionPointTypes.Select(t => t.Name)));
            Add(c.ExportCollectionPointServiceTime, "Servicezeit Sammelstellen (h)", cl => Math.Round(cl.CollectionPoints.Sum(p => p.ServiceTime) / 3600, 2), true);
            Add(c.ExportCities, "Orte", cl => string.Join(", ", cl.CollectionPoints.Select(p => p.Address?.City).Where(city => !string.IsNullOrEmpty(city)).Distinct().OrderBy(city => city)));
            return columns;
        }
    }
}
