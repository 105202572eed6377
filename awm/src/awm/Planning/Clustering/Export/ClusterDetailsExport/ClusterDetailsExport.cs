/*
 * Turns clusters into an Excel workbook that lists, for each collection point, the columns
 * switched on in a flag configuration. Write builds either one DataTable per cluster or a single
 * shared one. CreateColumns adds the base columns in a fixed order, Write then adds bin-volume
 * count columns, and FillRow writes the cells of each row by the same header names. Write adds one
 * row per collection point, or one row per qualifying bin when chip number or bin group is
 * requested. The finished tables go as sheets to DataTableExcelSerializer in a single call.
 * ClusterDetailsExportConfiguration holds the flags, can set all of its boolean ones at once and
 * can copy itself property by property.
 */
using System.Collections.Generic;
using zalnetec.awm.Waste.CollectionPoints;
using System.Data;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Data;
using zalnetec.awm.Waste;
using System.Linq;
using zalnetec.awm.Data;
using System.Reflection;

namespace zalnetec.awm.Planning.Clustering.Export.ClusterDetailsExport
{
    /// <summary>
    /// Options for the details export: each bool property is a switch read by CreateColumns, Write
    /// or FillRow, and BinVolumeFilter holds a text list of bin volumes.
    /// </summary>
    public class ClusterDetailsExportConfiguration
    {
        public void SelectAll()
        {
            SetSelected(true);
        }

        public void SelectNone()
        {
            SetSelected(false);
        }

        /// <summary>
        /// Reflection over the public properties sets every bool property, including layout
        /// switches such as ExportInOneSheet and UseOrderOfRoute; the string BinVolumeFilter is
        /// left unchanged. A new bool property is picked up here without any change to this method.
        /// </summary>
        private void SetSelected(bool selected)
        {
            var properties = GetType().GetProperties();
            foreach (var property in properties)
            {
                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(this, selected);
                }
            }
        }

        public bool ExportCollectionPointIndex { get; set; } = false;
        public bool ExportArcIndex { get; set; }

        public bool ExportCollectionPointStreet { get; set; }
        public bool ExportCollectionPointHousenumber { get; set; }
        public bool ExportCollectionPointZipcode { get; set; } = false;
        public bool ExportCollectionPointCity { get; set; } = false;
        public bool ExportCollectionPointDistrict { get; set; } = false;
        public bool ExportCollectionPointName { get; set; } = false;
        public bool ExportCollectionPointGroup { get; set; } = false;
        public bool ExportCollectionPointZone { get; set; } = false;
        public bool ExportArcStreet { get; set; }
        public bool ExportArcHousenumbers { get; set; }
        public bool ExportArcZipcode { get; set; }
        public bool ExportArcCity { get; set; }
        public bool ExportCurrentCluster { get; set; } = false;
        public bool ExportCollectionPointTours { get; set; } = false;
        public bool ExportCollectionsPerYear { get; set; } = false;
        /// <summary>
        /// Write and FillRow parse this with ToIntList. An empty string gives an empty list, which
        /// every volume check treats as accepting all volumes; a non-empty list lets only bins
        /// whose Volume it contains count.
        /// </summary>
        public string BinVolumeFilter { get; set; } = "";
        public bool SkipDuplicateFollowingArcAddresses { get; set; } = false;
        public bool SkipDuplicateFollowingCollectionPointAddresses { get; set; } = false;
        public bool ExportChipnumber { get; set; } = false;
        public bool ExportBinGroup { get; set; } = false;
        public bool UseOrderOfRoute { get; set; } = false;
        public bool ExportBinsCount { get; set; }
        public bool ExportTourStartDate { get; set; } = false;
        public bool ExportTourWeekday { get; set; } = false;
        public bool ExportTourExternalNumber { get; set; } = false;
        public bool ExportCollectionPointExternalId { get; set; } = false;
        public bool ExportCollectionPointCoordinates { get; set; } = false;
        public bool ExportScenarioLinkCoordinates { get; set; } = false;

        /// <summary>
        /// When true, all clusters share one sheet named Planungsdetails and their rows are
        /// appended cluster after cluster; otherwise each cluster gets its own sheet.
        /// </summary>
        public bool ExportInOneSheet { get; set; } = false;

        /// <summary>
        /// Reads every public property of this instance and writes it onto a new one. All
        /// properties are bool or string, so the copy shares no mutable state with the source.
        /// </summary>
        public ClusterDetailsExportConfiguration Clone()
        {
            var clone = new ClusterDetailsExportConfiguration();
            var properties = typeof(ClusterDetailsExportConfiguration).GetProperties();
            foreach (var property in properties)
            {
                var value = property.GetValue(this, null);
                property.SetValue(clone, value, null);
            }
            return clone;
        }
    }

    public class ClusterDetailsExporter
    {
        /// <summary>
        /// These header texts are also the DataTable column names that FillRow and Write use to
        /// address cells, so each must be unique: DataColumnCollection.Add throws
        /// DuplicateNameException for a repeated name. Bin-count columns use the bare volume number
        /// as their name.
        /// </summary>
        private static readonly string columnArcIndex = "# Streckenabschnitt";
        private static readonly string columnCollectionPointIndex = "# Sammelstelle";

        private static readonly string columnCollectionPointName = "Sammelstelle (Name/Objekt/LSNR)";
        private static readonly string columnCollectionPointStreet = "Sammelstelle Straße";
        private static readonly string columnCollectionPointHousenumber = "Sammelstelle Hausnummer";
        private static readonly string columnCollectionPointZipcode = "Sammelstelle PLZ";
        private static readonly string columnCollectionPointCity = "Sammelstelle Ort";
        private static readonly string columnCollectionPointDistrict = "Sammelstelle Ortsteil";
        private static readonly string columnCollectionPointGroup = "Sammelstelle Gruppe";
        private static readonly string columnArcStreet = "Strecke Straße";
        private static readonly string columnArcHousenumbers = "Strecke Hausnummern";
        private static readonly string columnArcZipcode = "Strecke PLZ";
        private static readonly string columnArcCity = "Strecke Ort";
        private static readonly string columnCurrentCluster = "Aktuelles Abfuhrgebiet";
        private static readonly string columnCollectionPointTours = "Zugeordnete Touren";
        private static readonly string columnCollectionPointZone = "Sammelstelle Zone";
        private static readonly string columnCollectionsPerYear = "Leerungen pro Jahr";
        private static readonly string columnBinChipnumber = "Chipnummer";
        private static readonly string columnBinGroup = "Behälter-Gruppe";
        private static readonly string columnTourStartDate = "Tour-Starttermin";
        private static readonly string columnTourWeekday = "Tour-Wochentag";
        private static readonly string columnTourExternalNumber = "Tour Externe Nummer";
        private static readonly string columnCollectionPointExternalId = "Sammelstelle Externe ID";
        private static readonly string columnCollectionPointLatitude = "Sammelstelle Latitude";
        private static readonly string columnCollectionPointLongitude = "Sammelstelle Longitude";
        private static readonly string columnScenarioLinkLatitude = "Abholpunkt Latitude";
        private static readonly string columnScenarioLinkLongitude = "Abholpunkt Longitude";

        private class StreetNameWithIntervals
        {
            public string StreetName { get; set; }
            public HashSet<int> Intervals { get; set; } = new HashSet<int>();
            /// <summary>
            /// Returns the largest interval, or 0 for an empty set, because Enumerable.Max throws
            /// on an empty int sequence.
            /// </summary>
            public int MaxInterval
            {
                get
                {
                    if (Intervals.Count > 0)
                    {
                        return Intervals.Max();
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Builds the sheet list cluster by cluster and writes the file once at the end. Any
        /// exception during filling, such as First() on a point without a linked arc, aborts before
        /// the serializer is called.
        /// </summary>
        public void Write(string filename, IEnumerable<Cluster> clusters, ClusterDetailsExportConfiguration configuration)
        {
            var dataSheetList = new List<ExcelSheetData>();

            var table = new DataTable();
            CreateColumns(configuration, table);
            var sheetData = new ExcelSheetData();
            // In one-sheet mode the single table is registered once up front. SheetIndex is its
            // position in the list, which is 0 here.
            if (configuration.ExportInOneSheet)
            {
                sheetData.DataTable = table;
                sheetData.SheetName = "Planungsdetails";
                sheetData.SheetIndex = dataSheetList.Count;
                dataSheetList.Add(sheetData);
            }

            foreach (var cluster in clusters)
            {
                if (!configuration.ExportInOneSheet)
                {
                    // Per-cluster mode starts a fresh table with the same base columns. Its sheet
                    // name comes from the cluster name via ToValidFilename, and SheetIndex follows
                    // the order of clusters.
                    table = new DataTable();
                    CreateColumns(configuration, table);
                    sheetData = new ExcelSheetData();
                    sheetData.DataTable = table;
                    sheetData.SheetName = cluster.Name.ToValidFilename();
                    sheetData.SheetIndex = dataSheetList.Count;
                    dataSheetList.Add(sheetData);
                }

                var volumeFilter = !string.IsNullOrEmpty(configuration.BinVolumeFilter) ? configuration.BinVolumeFilter.ToIntList() : new List<int>();
                // Adds one count column per distinct bin volume of the cluster at the set's
                // effective date, in ascending order, skipping names already present. In one-sheet
                // mode a later cluster adds only its new volumes: cluster A with 120 and 240, then
                // cluster B with 240 and 1100, gives columns 120, 240 and 1100. Rows written
                // before 1100 was added keep that cell empty.
                if (configuration.ExportBinsCount)
                {
                    foreach (var volume in (from v in cluster.GetBins(cluster.Set.EffectiveDate).ToList().Select(v => v.Volume).Distinct() where !table.Columns.Contains(v.ToString()) select v).OrderBy(v => v))
                    {
                        if (volumeFilter.Count == 0 || volumeFilter.Contains(volume))
                        {
                            table.Columns.Add(volume.ToString());
                        }
                    }
                }
                // By default the points are sorted with NaturalSortComparer on street plus house
                // number. If route order is requested and the cluster has a route, the route's own
                // sequence replaces that sort.
                var cpList = cluster.CollectionPoints.OrderBy(x => x.Address.Street + " " + x.Address.Housenumber, new NaturalSortComparer<string>(true)).ToList();
                if (configuration.UseOrderOfRoute && cluster.Route != null)
                {
                    cpList = cluster.Route.GetCollectionPoints(cluster.Set.Scenario, cluster).ToList();
                }
                foreach (var cp in cpList)
                {                    
                    var newRow = table.NewRow();
                    // This is the 1-based position in cpList. IndexOf finds the first occurrence,
                    // so a point listed twice gets the same index both times.
                    var index = cpList.IndexOf(cp) + 1;
                    var rowFilled = FillRow(newRow, configuration, cp, cluster, index);
                    // Writes one row per qualifying bin: its fraction must equal or lie under the
                    // cluster's first fraction, its collections per year must be among the
                    // cluster's, and its volume must pass the filter. FillRow's result is ignored
                    // in this branch. Three qualifying bins give three rows that differ only in
                    // chip number and group.
                    if (configuration.ExportChipnumber || configuration.ExportBinGroup)
                    {
                        foreach (var bin in cp.Vats)
                        {
                            if (bin.Fraction.IsEqualOrInHierarchy(cluster.FirstFraction) &&
                                cluster.GetCollectionsPerYear().Contains(bin.CollectionsPerYear))
                            {
                                if (volumeFilter.Count == 0 || volumeFilter.Contains(bin.Volume))
                                {
                                    if (configuration.ExportChipnumber)
                                    {
                                        newRow[columnBinChipnumber] = bin.Chipnumber;
                                    }
                                    if (configuration.ExportBinGroup)
                                    {
                                        newRow[columnBinGroup] = bin.Group;
                                    }
                                    table.Rows.Add(newRow);
                                    // A fresh row is filled again with the same point data for the
                                    // next bin. The last prepared row is never added, so a point
                                    // without any qualifying bin produces no row.
                                    newRow = table.NewRow();
                                    FillRow(newRow, configuration, cp, cluster, index);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (rowFilled)
                        {
                            table.Rows.Add(newRow);
                        }
                    }
                }
            }
            new DataTableExcelSerializer().Write(dataSheetList, filename, false);
        }

        /// <summary>
        /// The order of these checks is the column order in the sheet; FillRow writes by name, so
        /// its order does not matter. Each coordinate flag adds two columns, latitude before
        /// longitude, and bin-count columns follow later from Write.
        /// </summary>
        private void CreateColumns(ClusterDetailsExportConfiguration configuration, DataTable table)
        {
            if (configuration.ExportCollectionPointIndex)
            {
                table.Columns.Add(columnCollectionPointIndex);
            }
            if (configuration.ExportCollectionPointName)
            {
                table.Columns.Add(columnCollectionPointName);
            }
            if (configuration.ExportCollectionPointStreet)
            {
                table.Columns.Add(columnCollectionPointStreet);
            }
            if (configuration.ExportCollectionPointHousenumber)
            {
                table.Columns.Add(columnCollectionPointHousenumber);
            }
            if (configuration.ExportCollectionPointZipcode)
            {
                table.Columns.Add(columnCollectionPointZipcode);
            }
            if (configuration.ExportCollectionPointCity)
            {
                table.Columns.Add(columnCollectionPointCity);
            }
            if (configuration.ExportCollectionPointDistrict)
            {
                table.Columns.Add(columnCollectionPointDistrict);
            }            
            if (configuration.ExportCollectionPointGroup)
            {
                table.Columns.Add(columnCollectionPointGroup);
            }
            if (configuration.ExportArcIndex)
            {
                table.Columns.Add(columnArcIndex);
            }
            if (configuration.ExportArcStreet)
            {
                table.Columns.Add(columnArcStreet);
            }
            if (configuration.ExportArcHousenumbers)
            {
                table.Columns.Add(columnArcHousenumbers);
            }
            if (configuration.ExportArcZipcode)
            {
                table.Columns.Add(columnArcZipcode);
            }
            if (configuration.ExportArcCity)
            {
                table.Columns.Add(columnArcCity);
            }
            if (configuration.ExportCollectionPointZone)
            {
                table.Columns.Add(columnCollectionPointZone);
            }
            if (configuration.ExportCurrentCluster)
            {
                table.Columns.Add(columnCurrentCluster);
            }
            if (configuration.ExportCollectionPointTours)
            {
                table.Columns.Add(columnCollectionPointTours);
            }
            if (configuration.ExportCollectionsPerYear)
            {
                table.Columns.Add(columnCollectionsPerYear);
            }
            if (configuration.ExportChipnumber)
            {
                table.Columns.Add(columnBinChipnumber);
            }
            if (configuration.ExportBinGroup)
            {
                table.Columns.Add(columnBinGroup);
            }
            if (configuration.ExportTourStartDate)
            {
                table.Columns.Add(columnTourStartDate);
            }
            if (configuration.ExportTourWeekday)
            {
                table.Columns.Add(columnTourWeekday);
            }
            if (configuration.ExportTourExternalNumber)
            {
                table.Columns.Add(columnTourExternalNumber);
            }
            if (configuration.ExportCollectionPointExternalId)
            {
                table.Columns.Add(columnCollectionPointExternalId);
            }
            if (configuration.ExportCollectionPointCoordinates)
            {
                table.Columns.Add(columnCollectionPointLatitude);
                table.Columns.Add(columnCollectionPointLongitude);
            }
            if (configuration.ExportScenarioLinkCoordinates)
            {
                table.Columns.Add(columnScenarioLinkLatitude);
                table.Columns.Add(columnScenarioLinkLongitude);
            }
        }

        /// <summary>
        /// Fills the cells for one collection point of cluster c and reports whether the row is
        /// worth adding. Cells whose flag is off stay unset, and index is the 1-based position
        /// supplied by Write.
        /// </summary>
        private bool FillRow(DataRow row, ClusterDetailsExportConfiguration configuration, CollectionPoint cp, Cluster c, int index)
        {
            var volumeFilter = !string.IsNullOrEmpty(configuration.BinVolumeFilter) ? configuration.BinVolumeFilter.ToIntList() : new List<int>();
            if (configuration.ExportCollectionPointIndex)
            {
                row[columnCollectionPointIndex] = index;
            }
            if (configuration.ExportCollectionPointName)
            {
                row[columnCollectionPointName] = cp.Name;
            }
            if (configuration.ExportCollectionPointStreet)
            {
                row[columnCollectionPointStreet] = cp.Address.Street;
            }
            if (configuration.ExportCollectionPointHousenumber)
            {
                row[columnCollectionPointHousenumber] = cp.Address.Housenumber;
            }
            if (configuration.ExportCollectionPointZipcode)
            {
                row[columnCollectionPointZipcode] = cp.Address.Zipcode;
            }
            if (configuration.ExportCollectionPointCity)
            {
                row[columnCollectionPointCity] = cp.Address.City;
            }
            if (configuration.ExportCollectionPointDistrict)
            {
                row[columnCollectionPointDistrict] = cp.Address.District;
            }
            if (configuration.ExportCollectionPointGroup)
            {
                row[columnCollectionPointGroup] = cp.Group;
            }
            if (configuration.ExportCollectionPointZone)
            {
                row[columnCollectionPointZone] = cp.Zone;
            }
            // Without a route the column exists but stays empty. If the section is not in
            // Sections, IndexOf returns -1, so the cell shows 0.
            if (configuration.ExportArcIndex && c.Route != null)
            {
                var section = c.Route.GetSection(cp, c.Set.Scenario);
                row[columnArcIndex] = c.Route.Sections.IndexOf(section) + 1;
            }
            // Each arc field takes the first arc the scenario links to the point. First throws
            // InvalidOperationException when no arc is linked, which ends the whole export.
            if (configuration.ExportArcStreet)
            {
                row[columnArcStreet] = c.Set.Scenario.GetLinkedArcs(cp).First()
                    .Address.Street;
            }
            if (configuration.ExportArcHousenumbers)
            {
                row[columnArcHousenumbers] = c.Set.Scenario.GetLinkedArcs(cp).First()
                    .Address.Housenumber;
            }
            if (configuration.ExportArcZipcode)
            {
                row[columnArcZipcode] = c.Set.Scenario.GetLinkedArcs(cp).First()
                    .Address.Zipcode;
            }
            if (configuration.ExportArcCity)
            {
                row[columnArcCity] = c.Set.Scenario.GetLinkedArcs(cp).First()
                    .Address.City;
            }
            if (configuration.ExportCurrentCluster)
            {
                row[columnCurrentCluster] = c.Name;
            }
            if (configuration.ExportCollectionPointTours)
            {
                row[columnCollectionPointTours] = cp.TourNames;
            }
            // The tour fields read the cluster's Tour, so every row of one cluster carries the
            // same values.
            if (configuration.ExportTourWeekday)
            {
                row[columnTourWeekday] = DayOfWeekHelper.ToString(c.Tour.Weekday);
            }
            if (configuration.ExportCollectionPointExternalId)
            {
                row[columnCollectionPointExternalId] = cp.ExternalId.ToStringIfNotNull();
            }
            if (configuration.ExportTourStartDate)
            {
                // Formatted as a two-digit day and month followed by a four-digit year, separated
                // by dots.
                row[columnTourStartDate] = c.Tour.StartDate.ToString("dd.MM.yyyy");
            }            
            if (configuration.ExportTourExternalNumber)
            {
                row[columnTourExternalNumber] = c.Tour.ExternalNumber.ToStringIfNotNull();
            }
            if (configuration.ExportCollectionPointCoordinates)
            {
                row[columnCollectionPointLatitude] = cp.Latitude.ToGermanString();
                row[columnCollectionPointLongitude] = cp.Longitude.ToGermanString();
            }
            if (configuration.ExportScenarioLinkCoordinates)
            {
                // The written coordinates are the centre of the bounding box spanned by the
                // positions of all nodes the scenario links to this point.
                var bBox = new Zennetia.SyraLor.BoundingBox(c.Set.Scenario.GetLinkedNodes(cp).Select(x => x.Position).ToArray());
                row[columnScenarioLinkLatitude] = bBox.Center.Lat.ToGermanString();
                row[columnScenarioLinkLongitude] = bBox.Center.Lon.ToGermanString();
            }

            // Takes the cluster's bins at the effective date, narrowed to this point. Both the
            // collections-per-year output and the count output below use this list.
            var bins = c.GetBins(c.Set.EffectiveDate).Where(x => x.CollectionPoint == cp).ToList();
            if (configuration.ExportCollectionsPerYear)
            {
                var collectionsPerYear = bins.Select(v => v.CollectionsPerYear).ToList();
                // Distinct values in ascending order, joined with ';' by ToStringList: bins with
                // 52, 26 and 52 give 26 then 52.
                row[columnCollectionsPerYear] = collectionsPerYear.Distinct().OrderBy(k => k).ToStringList(';');
            }

            // With no count or bin-group output the row always counts as filled; with
            // bin counts it counts as filled only if at least one volume passes the filter.
            var rowFilled = !configuration.ExportBinsCount && !configuration.ExportBinGroup;
            if (configuration.ExportBinsCount)
            {
                // Only volumes present at this point that pass the filter get a count, e.g. three
                // 240 bins write "3" under column 240. Write created these columns from the same
                // cluster's bins with the same filter, so they exist.
                foreach (var volume in bins.Select(x => x.Volume).Distinct())
                {
                    if (volumeFilter.Count == 0 || volumeFilter.Contains(volume))
                    {
                        rowFilled = true;
                        row[volume.ToString()] = bins.Count(x => x.Volume == volume).ToString();
                    }
                }
            }            
            return rowFilled;
        }
    }
}
