using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Configuration;
using zalnetec.awm.Gis;
using zalnetec.awm.Gis.Transformations.Coordinates;
using zalnetec.awm.Syralor;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Liest Sammelstellen (und Behälter) aus .xlsx- oder .csv-Dateien (Trennzeichen ';', erste
    /// Zeile mit Spaltenüberschriften) und schreibt Sammelstellen in diesem Format.
    /// </summary>
    public class CollectionPointSerializer : Verbose
    {
        private const string COLUMN_NAME = "Name";
        private const string COLUMN_STREET = "Straße";
        private const string COLUMN_HOUSENUMBER = "Hausnummer";
        private const string COLUMN_TOPNUMBER = "Stiege/Tür";
        private const string COLUMN_ZIPCODE = "PLZ";
        private const string COLUMN_CITY = "Ort";
        private const string COLUMN_DISTRICT = "Ortsteil";
        private const string COLUMN_LATITUDE = "Breitengrad";
        private const string COLUMN_LONGITUDE = "Längengrad";
        private const string COLUMN_TYPE = "Typ";
        private const string COLUMN_GROUP = "Gruppe";
        private const string COLUMN_OWNER = "Besitzer";
        private const string COLUMN_COMMENT = "Kommentar";
        private const string COLUMN_INHABITANTS = "Einwohner";
        private const string COLUMN_SERVICETIME = "Servicezeit";
        private const string COLUMN_EXTERNAL_ID = "Externe ID";
        private const string COLUMN_BIN_NAME = "Behälter";
        private const string COLUMN_BIN_CHIPNUMBER = "Chipnummer";
        private const string COLUMN_BIN_VOLUME = "Volumen";
        private const string COLUMN_BIN_FRACTION = "Fraktion";
        private const string COLUMN_BIN_COUNT = "Anzahl Behälter";
        private const string COLUMN_BIN_COLLECTIONS_PER_YEAR = "Leerungen pro Jahr";
        private const string COLUMN_ID = "ID";
        private const string COLUMN_COUNTRY = "Land";
        private const string COLUMN_LV95_EAST = "LV95 E";
        private const string COLUMN_LV95_NORTH = "LV95 N";
        private const string COLUMN_WEEKPARITY = "Kalenderwoche";
        private const string COLUMN_WEEKDAYS = "Wochentage";
        private const string COLUMN_TOURS = "Touren";
        private const string COLUMN_CREATED = "Erstellt";
        private const string COLUMN_PICKUP_DESCRIPTION = "Abholpunkt";
        private const string COLUMN_PICKUP_LATITUDE = "Abholpunkt Breitengrad";
        private const string COLUMN_PICKUP_LONGITUDE = "Abholpunkt Längengrad";
        private const string COLUMN_HEADING = "Richtung";
        private const string COLUMN_SIDE = "Seite";
        private const string COLUMN_SERVICE = "Service";
        private const string COLUMN_ZONE = "Zone";
        private const string COLUMN_TARIFFS = "Tarife";
        private const string COLUMN_LOCATION_INFORMATION = "Standortinformation";
        private const string COLUMN_SEQUENCE = "Reihenfolge";

        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

        private static readonly string[] Columns =
        {
            COLUMN_NAME, COLUMN_STREET, COLUMN_HOUSENUMBER, COLUMN_TOPNUMBER, COLUMN_ZIPCODE, COLUMN_CITY, COLUMN_DISTRICT,
            COLUMN_LATITUDE, COLUMN_LONGITUDE, COLUMN_TYPE, COLUMN_GROUP, COLUMN_OWNER, COLUMN_COMMENT, COLUMN_INHABITANTS,
            COLUMN_SERVICETIME, COLUMN_EXTERNAL_ID
        };

        private readonly ResourceManager resources;
        private readonly Dictionary<string, CollectionPointType> newTypes = new Dictionary<string, CollectionPointType>();

        public CollectionPointSerializer(ResourceManager resources) : base(false)
        {
            this.resources = resources;
        }

        /// <summary>
        /// Die zuletzt eingelesenen Sammelstellen (neue und bestehende, die ergänzt wurden).
        /// </summary>
        public List<CollectionPoint> ImportedPoints { get; } = new List<CollectionPoint>();

        /// <summary>
        /// Die zuletzt eingelesenen Behälter; sie sind ihren Sammelstellen schon zugeordnet.
        /// </summary>
        public List<CollectionVat> ImportedBins { get; } = new List<CollectionVat>();

        /// <summary>
        /// Liest eine Sammelstelle je Zeile. Sheets count from 1; 0 or a negative number reads the first sheet.
        /// </summary>
        public void Read(string filename, int sheetIndex)
        {
            try
            {
                DataTable table = ReadTable(filename, sheetIndex);
                ImportedPoints.Clear();
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    ImportedPoints.Add(CreatePoint(table, table.Rows[i]));
                    OnProgressChanged(i + 1, table.Rows.Count);
                }
                OnFinished("{0} Sammelstellen eingelesen", ImportedPoints.Count);
            }
            catch (Exception ex)
            {
                OnAborted(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads one bin per row. Rows whose points give the same match key share one point; an
        /// existing point with that key gets the bins, otherwise a new point is created from the
        /// row. Each bin is moved to its point, which records a movement.
        /// </summary>
        public void ReadBinsAndPoints(string filename, Func<CollectionPoint, string> matchFunction, int sheetIndex)
        {
            try
            {
                DataTable table = ReadTable(filename, sheetIndex);
                var pointsByKey = new Dictionary<string, CollectionPoint>();
                foreach (var existing in resources.GetAll<CollectionPoint>())
                {
                    var key = matchFunction(existing);
                    if (!pointsByKey.ContainsKey(key))
                    {
                        pointsByKey.Add(key, existing);
                    }
                }

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    CollectionPoint rowPoint = CreatePoint(table, row);
                    string key = matchFunction(rowPoint);
                    if (!pointsByKey.TryGetValue(key, out CollectionPoint point))
                    {
                        point = rowPoint;
                        pointsByKey.Add(key, point);
                    }
                    if (!ImportedPoints.Contains(point))
                    {
                        ImportedPoints.Add(point);
                    }

                    var bin = CreateBin(table, row);
                    if (bin != null)
                    {
                        bin.Movements.Add(CollectionVatHelper.Move(bin, null, point));
                        ImportedBins.Add(bin);
                    }
                    OnProgressChanged(i + 1, table.Rows.Count);
                }
                OnFinished("{0} Sammelstellen mit {1} Behältern eingelesen", ImportedPoints.Count, ImportedBins.Count);
            }
            catch (Exception ex)
            {
                OnAborted(ex);
                throw;
            }
        }

        /// <summary>
        /// Schreibt die Sammelstellen als .xlsx oder .csv, je nach Dateiendung.
        /// </summary>
        public void Write(IEnumerable<CollectionPoint> points, string filename)
        {
            var table = new DataTable();
            foreach (var column in Columns)
            {
                table.Columns.Add(new DataColumn(column, typeof(string)));
            }

            foreach (var cp in points)
            {
                var row = table.NewRow();
                row[COLUMN_NAME] = cp.Name;
                row[COLUMN_STREET] = cp.Address.Street;
                row[COLUMN_HOUSENUMBER] = cp.Address.Housenumber;
                row[COLUMN_TOPNUMBER] = cp.Address.Topnumber;
                row[COLUMN_ZIPCODE] = cp.Address.Zipcode;
                row[COLUMN_CITY] = cp.Address.City;
                row[COLUMN_DISTRICT] = cp.Address.District;
                row[COLUMN_LATITUDE] = cp.Position.Lat.ToString(CultureInfo.InvariantCulture);
                row[COLUMN_LONGITUDE] = cp.Position.Lon.ToString(CultureInfo.InvariantCulture);
                row[COLUMN_TYPE] = cp.Type != null ? cp.Type.Name : string.Empty;
                row[COLUMN_GROUP] = cp.Group;
                row[COLUMN_OWNER] = cp.OwnerName;
                row[COLUMN_COMMENT] = cp.Comment;
                row[COLUMN_INHABITANTS] = cp.Inhabitants.ToString(CultureInfo.InvariantCulture);
                row[COLUMN_SERVICETIME] = cp.ServiceTime.ToString(CultureInfo.InvariantCulture);
                row[COLUMN_EXTERNAL_ID] = cp.ExternalId;
                table.Rows.Add(row);
            }

            WriteTable(table, filename);
        }

        /// <summary>
        /// Schreibt die Sammelstellen mit den Spalten, die die Exportoptionen wählen (ohne Optionen
        /// die Standardauswahl). Die Behälter der gewählten Fraktionen (ohne Auswahl: alle) stehen
        /// je nach FractionExportType in einer Spalte je Fraktion oder in einer Zeile je Fraktion.
        /// Sammelstellen mit Behältern, aber keinem der gewählten Fraktionen, werden ausgelassen;
        /// Sammelstellen ganz ohne Behälter nur mit ShowCollectionPointWithNoVat.
        /// </summary>
        public void Write(IEnumerable<CollectionPoint> points, string filename, IEnumerable<Fraction> fractions, CollectionPointExportOptions options)
        {
            options = options ?? new CollectionPointExportOptions();
            var pointList = points.ToList();
            var fractionList = (fractions ?? Enumerable.Empty<Fraction>()).Where(f => f != null).Distinct().OrderBy(f => f.Name).ToList();
            if (fractionList.Count == 0)
            {
                fractionList = pointList.SelectMany(p => p.Vats).Select(v => v.Fraction).Where(f => f != null).Distinct().OrderBy(f => f.Name).ToList();
            }
            bool columnPerFraction = options.FractionExportType == FractionExportType.ColumnPerFraction;

            var table = new DataTable();
            var columns = new List<KeyValuePair<string, Func<CollectionPoint, string>>>();
            void Add(bool show, string column, Func<CollectionPoint, string> value)
            {
                if (show) columns.Add(new KeyValuePair<string, Func<CollectionPoint, string>>(column, value));
            }

            Add(options.ShowId, COLUMN_ID, cp => cp.Id.ToString(CultureInfo.InvariantCulture));
            Add(options.ShowExternalId, COLUMN_EXTERNAL_ID, cp => cp.ExternalId);
            Add(options.ShowName, COLUMN_NAME, cp => cp.Name);
            Add(options.ShowStreet, COLUMN_STREET, cp => cp.Address.Street);
            Add(options.ShowHousenumber, COLUMN_HOUSENUMBER, cp => cp.Address.Housenumber);
            Add(options.ShowHousenumber, COLUMN_TOPNUMBER, cp => cp.Address.Topnumber);
            Add(options.ShowZipcode, COLUMN_ZIPCODE, cp => cp.Address.Zipcode);
            Add(options.ShowCity, COLUMN_CITY, cp => cp.Address.City);
            Add(options.ShowDistrict, COLUMN_DISTRICT, cp => cp.Address.District);
            Add(options.ShowCountry, COLUMN_COUNTRY, cp => cp.Address.CountryCode);
            if (options.ShowCoordinate && options.CoordinateSystem == CoordinateSystem.LV95)
            {
                // LV95 comes from the geocoding web service, one request per point: the east and
                // north columns of a row are filled one after the other from the same answer.
                var geocoding = new ZalnetecGeoCodingService();
                CollectionPoint lastPoint = null;
                Coordinate lastCoordinate = null;
                Func<CollectionPoint, Coordinate> convert = cp =>
                {
                    if (!ReferenceEquals(cp, lastPoint))
                    {
                        lastCoordinate = geocoding.ConvertWGS84ToLV95(cp.Position);
                        lastPoint = cp;
                    }
                    return lastCoordinate;
                };
                Add(true, COLUMN_LV95_EAST, cp => convert(cp)?.X.ToString(CultureInfo.InvariantCulture));
                Add(true, COLUMN_LV95_NORTH, cp => convert(cp)?.Y.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                Add(options.ShowCoordinate, COLUMN_LATITUDE, cp => cp.Position.Lat.ToString(CultureInfo.InvariantCulture));
                Add(options.ShowCoordinate, COLUMN_LONGITUDE, cp => cp.Position.Lon.ToString(CultureInfo.InvariantCulture));
            }
            Add(options.ShowType, COLUMN_TYPE, cp => cp.Type != null ? cp.Type.Name : string.Empty);
            Add(options.ShowGroup, COLUMN_GROUP, cp => cp.Group);
            Add(options.ShowOwnername, COLUMN_OWNER, cp => cp.OwnerName);
            Add(options.ShowComment, COLUMN_COMMENT, cp => cp.Comment);
            Add(options.ShowInhabitants, COLUMN_INHABITANTS, cp => cp.Inhabitants.ToString(CultureInfo.InvariantCulture));
            Add(options.ShowServicetime, COLUMN_SERVICETIME, cp => cp.ServiceTime.ToString(CultureInfo.InvariantCulture));
            Add(options.ShowWeekParity, COLUMN_WEEKPARITY, cp => cp.WeekParity.GetDescription());
            Add(options.ShowWeekdays, COLUMN_WEEKDAYS, cp => string.Join(", ", cp.Weekdays.Select(d => German.DateTimeFormat.GetAbbreviatedDayName(d))));
            Add(options.ShowTourNames, COLUMN_TOURS, cp => (options.UseFractionFilterForTours
                ? cp.TourList.Where(t => fractionList.Any(t.HasFraction))
                : cp.TourList).Select(t => t.Name).ToStringList());
            Add(options.ShowCreationDate, COLUMN_CREATED, cp => cp.Created.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            Add(options.ShowPickupPointDescription, COLUMN_PICKUP_DESCRIPTION, cp => cp.PickupPointDescription);
            Add(options.ShowPickupAddress, COLUMN_PICKUP_LATITUDE, cp => !cp.PickupPoint.IsReallyValid() ? string.Empty : cp.PickupPoint.Lat.ToString(CultureInfo.InvariantCulture));
            Add(options.ShowPickupAddress, COLUMN_PICKUP_LONGITUDE, cp => !cp.PickupPoint.IsReallyValid() ? string.Empty : cp.PickupPoint.Lon.ToString(CultureInfo.InvariantCulture));
            Add(options.ShowHeading, COLUMN_HEADING, cp => cp.Heading.ToString(CultureInfo.InvariantCulture));
            Add(options.ShowSide, COLUMN_SIDE, cp => cp.Side.ToString());
            Add(options.ShowService, COLUMN_SERVICE, cp => cp.Service != null ? cp.Service.Name : string.Empty);
            Add(options.ShowZone, COLUMN_ZONE, cp => cp.Zone);
            Add(options.ShowTariffs, COLUMN_TARIFFS, cp => cp.TariffNames);
            Add(options.ShowLocationInformation, COLUMN_LOCATION_INFORMATION, cp => cp.LocationInformation);

            foreach (var column in columns)
            {
                table.Columns.Add(new DataColumn(column.Key, typeof(string)));
            }
            if (columnPerFraction)
            {
                foreach (var fraction in fractionList)
                {
                    table.Columns.Add(new DataColumn(fraction.Name, typeof(string)));
                }
            }
            else
            {
                table.Columns.Add(new DataColumn(COLUMN_BIN_FRACTION, typeof(string)));
                table.Columns.Add(new DataColumn(COLUMN_BIN_COUNT, typeof(string)));
                table.Columns.Add(new DataColumn(COLUMN_BIN_VOLUME, typeof(string)));
                if (options.ExportBinsWithCollectionPerYears)
                {
                    table.Columns.Add(new DataColumn(COLUMN_BIN_COLLECTIONS_PER_YEAR, typeof(string)));
                }
            }

            for (int i = 0; i < pointList.Count; i++)
            {
                var cp = pointList[i];
                var bins = cp.Vats.Where(v => fractionList.Contains(v.Fraction)).ToList();
                if (bins.Count > 0 || (cp.Vats.Count == 0 && options.ShowCollectionPointWithNoVat))
                {
                    var rowValues = columns.Select(c => c.Value(cp) ?? string.Empty).ToList();
                    if (columnPerFraction)
                    {
                        var row = NewRow(table, rowValues);
                        foreach (var fraction in fractionList)
                        {
                            row[fraction.Name] = string.Join(", ", bins.Where(b => b.Fraction == fraction)
                                .GroupBy(b => new { b.Volume, b.CollectionsPerYear })
                                .OrderBy(g => g.Key.Volume)
                                .Select(g => string.Format(CultureInfo.InvariantCulture, "{0}x{1}l", g.Count(), g.Key.Volume)
                                    + (options.ExportBinsWithCollectionPerYears ? string.Format(CultureInfo.InvariantCulture, " ({0}/Jahr)", g.Key.CollectionsPerYear) : string.Empty)));
                        }
                        table.Rows.Add(row);
                    }
                    else if (bins.Count == 0)
                    {
                        table.Rows.Add(NewRow(table, rowValues));
                    }
                    else
                    {
                        foreach (var group in bins.GroupBy(b => b.Fraction).OrderBy(g => g.Key.Name))
                        {
                            var row = NewRow(table, rowValues);
                            row[COLUMN_BIN_FRACTION] = group.Key.Name;
                            row[COLUMN_BIN_COUNT] = group.Count().ToString(CultureInfo.InvariantCulture);
                            row[COLUMN_BIN_VOLUME] = group.Sum(b => b.Volume).ToString(CultureInfo.InvariantCulture);
                            if (options.ExportBinsWithCollectionPerYears)
                            {
                                row[COLUMN_BIN_COLLECTIONS_PER_YEAR] = string.Join(", ", group.Select(b => b.CollectionsPerYear).Distinct().OrderBy(x => x));
                            }
                            table.Rows.Add(row);
                        }
                    }
                }
                OnProgressChanged(i + 1, pointList.Count);
            }

            WriteTable(table, filename);
        }

        /// <summary>
        /// Schreibt die Sammelstellenmarker der Route: eine Zeile je Sammelstelle an einem Routenpunkt,
        /// in der Reihenfolge der Route, mit der Position des Routenpunkts.
        /// </summary>
        public void Write(PointRoute route, string filename)
        {
            var table = new DataTable();
            foreach (var column in new[] { COLUMN_SEQUENCE, COLUMN_NAME, COLUMN_STREET, COLUMN_HOUSENUMBER, COLUMN_ZIPCODE, COLUMN_CITY, COLUMN_EXTERNAL_ID, COLUMN_LATITUDE, COLUMN_LONGITUDE })
            {
                table.Columns.Add(new DataColumn(column, typeof(string)));
            }

            foreach (PointRoutePoint routePoint in route)
            {
                foreach (var cp in routePoint.CollectionPoints)
                {
                    table.Rows.Add(NewRow(table, new List<string>
                    {
                        routePoint.Sequence.ToString(CultureInfo.InvariantCulture), cp.Name, cp.Address.Street, cp.Address.Housenumber,
                        cp.Address.Zipcode, cp.Address.City, cp.ExternalId,
                        routePoint.Position.Lat.ToString(CultureInfo.InvariantCulture), routePoint.Position.Lon.ToString(CultureInfo.InvariantCulture)
                    }));
                }
            }

            WriteTable(table, filename);
        }

        private static DataRow NewRow(DataTable table, List<string> values)
        {
            var row = table.NewRow();
            for (int i = 0; i < values.Count; i++)
            {
                row[i] = values[i];
            }
            return row;
        }

        private static void WriteTable(DataTable table, string filename)
        {
            var extension = Path.GetExtension(filename).ToLower();
            if (extension == ".xlsx")
            {
                new DataTableExcelSerializer().Write(table, filename, 0, "Sammelstellen");
            }
            else if (extension == ".csv")
            {
                new DataTableCsvSerializer().Write(table, filename, ";");
            }
            else
            {
                throw new UserErrorException($"Dateien mit der Endung {extension} werden nicht unterstützt. Bitte wählen Sie ein anderes Dateiformat aus!");
            }
        }

        private static DataTable ReadTable(string filename, int sheetIndex)
        {
            var extension = Path.GetExtension(filename).ToLower();
            if (extension == ".xlsx")
            {
                return new DataTableExcelSerializer().Read(filename, Math.Max(0, sheetIndex - 1), true);
            }
            if (extension == ".csv")
            {
                return new DataTableCsvSerializer().Read(filename, ';', true);
            }
            throw new NotSupportedException(string.Format("Dateien vom Typ {0} können nicht verarbeitet werden!", extension));
        }

        /// <summary>
        /// The cell text of the first of the given columns that the table has; empty if none.
        /// </summary>
        private static string GetText(DataTable table, DataRow row, params string[] columnNames)
        {
            var column = table.GetColumnName(columnNames);
            return string.IsNullOrEmpty(column) ? string.Empty : row[column].ToStringIfNotNull().Trim();
        }

        private CollectionPoint CreatePoint(DataTable table, DataRow row)
        {
            var cp = CollectionPointHelper.Create();
            cp.Name = GetText(table, row, COLUMN_NAME);
            cp.Address.Street = GetText(table, row, COLUMN_STREET);
            cp.Address.Housenumber = GetText(table, row, COLUMN_HOUSENUMBER, "HNr.");
            cp.Address.Topnumber = GetText(table, row, COLUMN_TOPNUMBER);
            cp.Address.Zipcode = GetText(table, row, COLUMN_ZIPCODE);
            cp.Address.City = GetText(table, row, COLUMN_CITY);
            cp.Address.District = GetText(table, row, COLUMN_DISTRICT);
            cp.Group = GetText(table, row, COLUMN_GROUP);
            cp.OwnerName = GetText(table, row, COLUMN_OWNER);
            cp.Comment = GetText(table, row, COLUMN_COMMENT);
            cp.ExternalId = GetText(table, row, COLUMN_EXTERNAL_ID);
            cp.Inhabitants = GetText(table, row, COLUMN_INHABITANTS).ToDouble(0);
            cp.ServiceTime = GetText(table, row, COLUMN_SERVICETIME).ToDouble(0);

            // Without both coordinates the point keeps an empty position and can be geocoded.
            var latitude = GetText(table, row, COLUMN_LATITUDE);
            var longitude = GetText(table, row, COLUMN_LONGITUDE);
            if (latitude.Length > 0 && longitude.Length > 0)
            {
                cp.Position = new LatLon(latitude.ToDouble(), longitude.ToDouble());
            }

            // A type that does not exist yet is created once per name; it is saved with the points.
            var typeName = GetText(table, row, COLUMN_TYPE);
            if (typeName.Length > 0)
            {
                var type = resources.GetAll<CollectionPointType>(t => string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (type == null && !newTypes.TryGetValue(typeName.ToLower(), out type))
                {
                    type = new CollectionPointType { Name = typeName };
                    newTypes.Add(typeName.ToLower(), type);
                }
                cp.Type = type;
            }

            return cp;
        }

        /// <summary>
        /// A row without bin name, chip number and volume holds no bin.
        /// </summary>
        private CollectionVat CreateBin(DataTable table, DataRow row)
        {
            var name = GetText(table, row, COLUMN_BIN_NAME);
            var chipnumber = GetText(table, row, COLUMN_BIN_CHIPNUMBER);
            var volume = GetText(table, row, COLUMN_BIN_VOLUME);
            if (name.Length == 0 && chipnumber.Length == 0 && volume.Length == 0)
            {
                return null;
            }

            var bin = CollectionVatHelper.Create(name);
            bin.Chipnumber = chipnumber;
            bin.Volume = (int)volume.ToDouble(0);
            var fractionName = GetText(table, row, COLUMN_BIN_FRACTION);
            if (fractionName.Length > 0)
            {
                bin.Fraction = resources.GetAll<Fraction>(f => string.Equals(f.Name, fractionName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }
            return bin;
        }
    }
}
