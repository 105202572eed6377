/*
 * Reads tours from an Excel (.xlsx) or semicolon-separated CSV file into Tour objects, and writes
 * tours back in the same tabular layout. Read loads the file into a DataTable and looks up each
 * known German column header once. For every header present it queues a delegate that copies that
 * cell into a Tour property, and each row then runs all queued delegates on a fresh Tour.
 * Locations, fractions and vehicles are matched by name against the ResourceManager held by the
 * instance. Write builds a string-only DataTable with fixed headers and passes it to the
 * serializer chosen by the file extension.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Serialization.ValueConverters;
using zalnetec.awm.Data.Serialization;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace zalnetec.awm.Planning.Tours
{
    public class TourSerializer : Verbose
    {
        /// <summary>
        /// Holds the known vehicle locations, dump locations, fractions and vehicles that names
        /// read from the file are resolved against.
        /// </summary>
        private ResourceManager resources;

        /// <summary>
        /// Passed to every FractionConverter built in Read, so it decides how fraction names that
        /// match no existing Fraction are handled.
        /// </summary>
        private bool createFractionsIfNotFound;

        private char[] delimiters = new char[] { ';' };

        public TourSerializer(ResourceManager resources, bool createFractionsIfNotFound = false)
            : base(false)
        {
            this.resources = resources;
            this.createFractionsIfNotFound = createFractionsIfNotFound;
        }

        /// <summary>
        /// Uses the shared application resources and turns fraction creation on, while the other
        /// constructor leaves it off unless asked.
        /// </summary>
        public TourSerializer()
            : this(Impl.Instance.Resources, true)
        {
        }

        public List<Tour> Read(string file, int workSheetIndex = 0)
        {
            // Touren-Liste vorbereiten
            var tours = new List<Tour>();

            // Datei lesen und DataTable konvertieren
            var extension = Path.GetExtension(file).ToLower();
            DataTable table = null;
            // The extension is lower-cased first, so "Tours.XLSX" matches ".xlsx". Any other
            // extension throws before any Tour is created.
            if (extension.Equals(".xlsx"))
            {
                var serializer = new DataTableExcelSerializer();
                table = serializer.Read(file, workSheetIndex, true);
            }
            else if (extension.Equals(".csv"))
            {
                var serializer = new DataTableCsvSerializer();
                // CSV input is split on semicolons, and Write uses the same separator, so written
                // CSV files can be read back.
                table = serializer.Read(file, ';', true);
            }
            else
            {
                throw new NotSupportedException(String.Format("Dateien vom Typ {0} können nicht verarbeitet werden!", extension));
            }

            // A null table yields an empty list, and OnFinished is not raised in that case.
            if (table == null) return tours;

            // Holds one delegate per recognised column found in this file. When no column is
            // found, no delegate is added, so the matching Tour property keeps the value a new
            // Tour starts with.
            var actions = new List<Action<Tour, DataRow>>();

            var nameColumn = table.GetColumnName("Name");
            if (!String.IsNullOrEmpty(nameColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.Name = table.TryGetValue<string>(row, new StringConverter(), String.Empty, nameColumn);
                });
            }

            var descriptionColumn = table.GetColumnName("Beschreibung");
            if (!String.IsNullOrEmpty(descriptionColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.Description = table.TryGetValue<string>(row, new StringConverter(), String.Empty, descriptionColumn);
                });
            }

            var regionColumn = table.GetColumnName("Region");
            if (!String.IsNullOrEmpty(regionColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.Region = table.TryGetValue<string>(row, new StringConverter(), String.Empty, regionColumn);
                });
            }

            var weekdayColumn = table.GetColumnName("Wochentag");
            if (!String.IsNullOrEmpty(weekdayColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.Weekday = table.TryGetValue<DayOfWeek>(row, new DayOfWeekConverter(), DayOfWeek.Sunday, weekdayColumn);
                });
            }

            var rhythmsColumn = table.GetColumnName("Rhythmus");
            if (!String.IsNullOrEmpty(rhythmsColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.Rhythms = table.TryGetValue<string>(row, new StringConverter(), String.Empty, rhythmsColumn);
                });
            }

            // Several accepted header spellings are passed together, and the delegate captures
            // whichever column name is resolved from them.
            var startColumn = table.GetColumnName("Start", "Beginn");
            if (!String.IsNullOrEmpty(startColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    // The location list is fetched and a new converter is built on every row, not
                    // once per file. Null is the fallback value passed to TryGetValue.
                    t.Begin = table.TryGetValue<VehicleLocation>(row, new LocationConverter(resources.GetAll<VehicleLocation>()), null, startColumn);
                });
            }

            var endColumn = table.GetColumnName("Ende");
            if (!String.IsNullOrEmpty(endColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.End = table.TryGetValue<VehicleLocation>(row, new LocationConverter(resources.GetAll<VehicleLocation>()), null, endColumn);
                });
            }

            var dumpColumn = table.GetColumnName("Entladestelle");
            if (!String.IsNullOrEmpty(dumpColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.Dump = table.TryGetValue<DumpLocation>(row, new LocationConverter(resources.GetAll<DumpLocation>()), null, dumpColumn);
                });
            }

            var firstFractionColumn = table.GetColumnName("Fraktion", "Fraktion 1", "Erste Fraktion");
            if (!String.IsNullOrEmpty(firstFractionColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    // The FractionConverter is built with the create-fractions flag given to the
                    // constructor.
                    t.FirstFraction = table.TryGetValue<Fraction>(row, new FractionConverter(resources.GetAll<Fraction>(), createFractionsIfNotFound), null, firstFractionColumn);
                });
            }

            var secondFractionColumn = table.GetColumnName("Fraktion 2", "Zweite Fraktion");
            if (!String.IsNullOrEmpty(secondFractionColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    t.SecondFraction = table.TryGetValue<Fraction>(row, new FractionConverter(resources.GetAll<Fraction>(), createFractionsIfNotFound), null, secondFractionColumn);
                });
            }

            var defaultVehicleColumn = table.GetColumnName("Fahrzeug", "Standardfahrzeug");
            if (!String.IsNullOrEmpty(defaultVehicleColumn))
            {
                actions.Add((Tour t, DataRow row) =>
                {
                    // Null is the fallback here. The null-or-empty check that follows leaves
                    // DefaultVehicle untouched for blank cells, rather than looking up an empty
                    // name.
                    var defaultVehicleString = table.TryGetValue<string>(row, new StringConverter(), null, defaultVehicleColumn);
                    if (!String.IsNullOrEmpty(defaultVehicleString))
                    {
                        t.DefaultVehicle = resources.Get<Vehicle>(defaultVehicleString);
                    }
                });
            }

            // Rows are processed in order. The first failing row aborts the whole read, and the
            // tours built up to that point are not returned.
            for (var rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
            {
                try
                {
                    var row = table.Rows[rowIndex];
                    var tour = new Tour();
                    foreach (var action in actions) action(tour, row);
                    tours.Add(tour);
                }
                catch (Exception ex)
                {
                    // The message uses a one-based row number, so a failure at rowIndex 0 reads
                    // "Zeile 1". The caught exception stays attached as the inner exception.
                    throw new Exception(String.Format("Fehler in Zeile {0}:\r\n{1}", (rowIndex + 1).ToString(), ex.Message), ex);
                }

                // Progress is reported only after a row succeeds and receives the zero-based
                // index, so a three-row table reports 0, 1 and 2 against a total of 3.
                OnProgressChanged(rowIndex, table.Rows.Count, true);
            }

            OnFinished("{0} Touren wurden gelesen", tours.Count);
            return tours;
        }

        public void Write(string filename, IEnumerable<Tour> tours)
        {
            // The headers use names that Read recognises, so a written file can be read back.
            // Every column is typed as string.
            DataTable table = new DataTable("Tours")
            {
                Columns =
                {
                    { "Name", typeof(string) },
                    { "Beschreibung", typeof(string) },
                    { "Region", typeof(string) },
                    { "Wochentag", typeof(string) },
                    { "Rhythmus", typeof(string) },
                    { "Start", typeof(string) },
                    { "Ende", typeof(string) },
                    { "Entladestelle", typeof(string) },
                    { "Fraktion 1", typeof(string) },
                    { "Fraktion 2", typeof(string) },
                }
            };

            var items = new List<object>(table.Columns.Count);
            foreach (var tour in tours)
            {
                items.Clear();
                // Values are positional and must stay in the same order as the columns above,
                // because ItemArray assigns them by index.
                items.AddRange(new object[]{
                    tour.Name,
                    tour.Description,
                    tour.Region,
                    DayOfWeekHelper.ToString(tour.Weekday),
                    tour.Rhythms,
                    tour.Begin.ToStringIfNotNull(),
                    tour.End.ToStringIfNotNull(),
                    tour.Dump.ToStringIfNotNull(),
                    tour.FirstFraction.ToStringIfNotNull(),
                    tour.SecondFraction.ToStringIfNotNull()
                });

                var row = table.NewRow();
                row.ItemArray = items.ToArray();
                table.Rows.Add(row);
            }

            // The whole table is built before the extension is checked, so an unsupported
            // extension throws only after every tour has been converted.
            var extension = Path.GetExtension(filename).ToLower();
            if (extension.Equals(".xlsx"))
            {
                var serializer = new DataTableExcelSerializer();
                serializer.Write(table, filename, 0, String.Empty);
            }
            else if (extension.Equals(".csv"))
            {
                var serializer = new DataTableCsvSerializer();
                serializer.Write(table, filename, ";");
            }
            else
            {
                throw new NotSupportedException(String.Format("Dateien vom Typ {0} können nicht verarbeitet werden!", extension));
            }
        }
    }
}
