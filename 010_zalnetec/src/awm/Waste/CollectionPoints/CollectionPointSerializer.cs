using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Zennetia.SyraLor;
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
        /// Liest eine Sammelstelle je Zeile. A negative sheet index reads the first sheet.
        /// </summary>
        public void Read(string filename, int sheetIndex)
        {
            try
            {
                DataTable table = ReadTable(filename, sheetIndex);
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
                return new DataTableExcelSerializer().Read(filename, Math.Max(0, sheetIndex), true);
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

            cp.MarkAsNotDirty();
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
