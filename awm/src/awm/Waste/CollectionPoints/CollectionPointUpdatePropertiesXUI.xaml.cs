/*
 * Matches rows of a spreadsheet to existing collection points by address and applies new service
 * and pickup info to the points the user picks. On load, the sheet's headers are searched for
 * known German spellings to build an input configuration for street, house number, zip code and
 * city, and an output configuration for service and pickup info. The play button walks each row,
 * takes the first point whose address matches and records a ChangeResult with the new values. The
 * save button then copies those values onto the points of the selected results. Play needs all
 * four input columns, and save works on whatever play last produced.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionPoints
{
    public partial class CollectionPointUpdatePropertiesXUI : Window
    {
        /// <summary>
        /// Links one spreadsheet header to the collection point property it fills or is matched
        /// against; IsSelected is set true for every detected column.
        /// </summary>
        public class ColumnConfiguration
        {
            public string ExcelColumnName { get; set; }
            public CollectionPointProperty Property { get; set; }
            public bool IsSelected { get; set; }
        }

        public class InputConfiguration
        {
            public ColumnConfiguration StreetColumn { get; set; }
            public ColumnConfiguration HousenumberColumn { get; set; }
            public ColumnConfiguration ZipcodeColumn { get; set; }
            public ColumnConfiguration CityColumn { get; set; }

            /// <summary>
            /// Builds a new list on each read, in the order street, house number, zip code, city,
            /// leaving out columns that were not detected; if no headers were found it is empty.
            /// </summary>
            public List<ColumnConfiguration> Columns
            {
                get
                {
                    var result = new List<ColumnConfiguration>();
                    if (StreetColumn != null)
                    {
                        result.Add(StreetColumn);
                    }
                    if (HousenumberColumn != null)
                    {
                        result.Add(HousenumberColumn);
                    }
                    if (ZipcodeColumn != null)
                    {
                        result.Add(ZipcodeColumn);
                    }
                    if (CityColumn != null)
                    {
                        result.Add(CityColumn);
                    }
                    return result;
                }
            }
        }

        public class OutputConfiguration
        {
            public List<ColumnConfiguration> Columns { get; set; } = new List<ColumnConfiguration>();
        }

        /// <summary>
        /// Holds one spreadsheet row after matching: the address as read from the row, the matched
        /// point or null when none matched, and the values to apply.
        /// </summary>
        public class ChangeResult
        {
            public string Street { get; set; }
            public string Housenumber { get; set; }
            public string Zipcode { get; set; }
            public string City { get; set; }
            public CollectionPoint Point { get; set; }
            public CollectionService NewService { get; set; }
            public string NewPickupPointDescription { get; set; }
        }

        /// <summary>
        /// These are the candidate points searched for each row; the sequence is enumerated once
        /// per row, so a lazily computed sequence is evaluated again for every row.
        /// </summary>
        private IEnumerable<CollectionPoint> allPoints;
        private DataTable excel;
        private List<ChangeResult> results;
        private InputConfiguration input;
        private OutputConfiguration output;


        public CollectionPointUpdatePropertiesXUI(IEnumerable<CollectionPoint> allPoints, DataTable excelSheet)
        {
            this.InitializeComponent();

            this.excel = excelSheet;
            this.allPoints = allPoints;

            results = new List<ChangeResult>();
        }

        public enum CollectionPointProperty
        {
            Straße, Hausnummer, PLZ, Ort, Servicegrad, Abholinfo
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.input = new InputConfiguration();
                // A column is configured only when the helper returns a non-empty header name for
                // one of the given spellings; otherwise that property stays null and play refuses
                // to run.
                var streetColumn = DataTableHelper.GetColumnName(excel, "Straße", "Strasse", "Str.", "Str", "STRASSE");
                if (!string.IsNullOrEmpty(streetColumn))
                {
                    input.StreetColumn = new ColumnConfiguration() { ExcelColumnName = streetColumn, IsSelected = true, Property = CollectionPointProperty.Straße };
                }
                var housenumberColumn = DataTableHelper.GetColumnName(excel, "Hausnummer", "HNr", "HNr.", "H-Nr", "Haus-Nr.", "Haus-Nr");
                if (!string.IsNullOrEmpty(housenumberColumn))
                {
                    input.HousenumberColumn = new ColumnConfiguration() { ExcelColumnName = housenumberColumn, IsSelected = true, Property = CollectionPointProperty.Hausnummer };
                }
                var zipcodeColumn = DataTableHelper.GetColumnName(excel, "PLZ", "Postleitzahl");
                if (!string.IsNullOrEmpty(zipcodeColumn))
                {
                    input.ZipcodeColumn = new ColumnConfiguration() { ExcelColumnName = zipcodeColumn, IsSelected = true, Property = CollectionPointProperty.PLZ };
                }
                var cityColumn = DataTableHelper.GetColumnName(excel, "Ort", "Gemeinde", "Stadt");
                if (!string.IsNullOrEmpty(cityColumn))
                {
                    input.CityColumn = new ColumnConfiguration() { ExcelColumnName = cityColumn, IsSelected = true, Property = CollectionPointProperty.Ort };
                }
                // Binds to a snapshot list, but the ColumnConfiguration objects in it are the same
                // ones held by input, so edits to them are shared.
                this.listInput.ItemsSource = input.Columns;

                // Output columns are optional; if neither is found, play still matches addresses
                // but sets no new values.
                this.output = new OutputConfiguration();
                var serviceColumn = DataTableHelper.GetColumnName(excel, "Service", "Servicegrad");
                if (!string.IsNullOrEmpty(serviceColumn))
                {
                    output.Columns.Add(new ColumnConfiguration() { ExcelColumnName = serviceColumn, IsSelected = true, Property = CollectionPointProperty.Servicegrad });
                }
                var pickupPointDescriptionColumn = DataTableHelper.GetColumnName(excel, "Abholinfo", "Hinweis", "Infos", "Zusatzinfo");
                if (!string.IsNullOrEmpty(pickupPointDescriptionColumn))
                {
                    output.Columns.Add(new ColumnConfiguration() { ExcelColumnName = pickupPointDescriptionColumn, IsSelected = true, Property = CollectionPointProperty.Abholinfo });
                }
                this.listOutput.ItemsSource = output.Columns;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void buttonPlay_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // All four address columns are required because matching compares every part of
                // the address.
                if (this.input.StreetColumn == null || this.input.HousenumberColumn == null || this.input.ZipcodeColumn == null || this.input.CityColumn == null)
                {
                    MessageBox.Show("Die Spalten für Straße, Hausnummer, PLZ und Ort konnten nicht alle erkannt werden");
                    return;
                }
                results = new List<ChangeResult>();
                // Counts the rows that matched a point, for the summary message; unmatched rows
                // still get a result.
                var i = 0;
                foreach (DataRow row in excel.Rows)
                {
                    var street = row[this.input.StreetColumn.ExcelColumnName].ToStringIfNotNull();
                    var housenumber = row[this.input.HousenumberColumn.ExcelColumnName].ToStringIfNotNull();
                    var zipcode = row[this.input.ZipcodeColumn.ExcelColumnName].ToStringIfNotNull();
                    var city = row[this.input.CityColumn.ExcelColumnName].ToStringIfNotNull();

                    CollectionPoint point = null;
                    // Only the first matching point is taken; later points with the same address
                    // are ignored for this row.
                    foreach (var c in allPoints)
                    {
                        // Street, zip code and city must be equal as strings, so differences in
                        // case or spacing prevent a match.
                        bool isStreetMatching = c.Address.Street == street;
                        bool isZipcodeMatching = c.Address.Zipcode == zipcode;
                        bool isCityMatching = c.Address.City == city;
                        // The sheet may hold a range or list of numbers. For example, "12-14"
                        // splits into "12" and "14", so points numbered 12 or 14 match and 13 does
                        // not. A point whose number is exactly "12-14" matches through the
                        // equality check.
                        var excelHousenumbers = housenumber.Split(',', '+', '-', '/');
                        bool isHousenumberMatching = c.Address.Housenumber == housenumber || excelHousenumbers.Contains(c.Address.Housenumber);

                        if (isStreetMatching && isHousenumberMatching && isZipcodeMatching && isCityMatching)
                        {
                            point = c;
                            i++;
                            break;
                        }
                    }

                    var result = new ChangeResult() { Point = point, Street = street, Housenumber = housenumber, Zipcode = zipcode, City = city };
                    results.Add(result);

                    // Reads the new value from each detected output column; a property whose
                    // column was not detected stays null in the result.
                    foreach (var column in output.Columns)
                    {
                        switch (column.Property)
                        {
                            case CollectionPointProperty.Servicegrad:
                                // The service is looked up through the resources by the cell text;
                                // what comes back for text that names no service depends on that
                                // lookup.
                                result.NewService = Impl.Instance.Resources.Get<CollectionService>(row[column.ExcelColumnName].ToStringIfNotNull());
                                break;
                            case CollectionPointProperty.Abholinfo:
                                result.NewPickupPointDescription = row[column.ExcelColumnName].ToStringIfNotNull();
                                break;
                        }
                    }
                }
                this.listResults.ItemsSource = results;

                // For example, 40 rows of which 35 matched give "35 von 40".
                MessageBox.Show(string.Format("{0} von {1} Adressen konnten erkannt und zugeordnet werden", i, excel.Rows.Count));
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only results selected in the list are applied, and rows with no matched point
                // are skipped.
                foreach (var result in this.listResults.SelectedItems.Cast<ChangeResult>())
                {
                    if (result.Point != null)
                    {
                        // Both properties are overwritten together, so a null NewService or
                        // description clears the point's current value; the change is made on the
                        // in-memory point objects.
                        result.Point.Service = result.NewService;
                        result.Point.PickupPointDescription = result.NewPickupPointDescription;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
