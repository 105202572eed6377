/*
 * Converts vehicle lists between Vehicle objects and table files, picking a .csv or .xlsx table
 * serializer by the file extension. The column descriptors are built once per instance. Read
 * fetches each field of every table row through its descriptor. Write walks the ordered column
 * list to fill one row per vehicle, then hands the whole table to the serializer. A separate
 * method writes a reduced XML form that holds only the name, dimensions, axle count and weights.
 */
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Serialization.ValueConverters;
using zalnetec.awm.Validators;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// The descriptors are never changed after the constructor, and Write builds a fresh table on
    /// each call, so one instance can read and write repeatedly.
    /// </summary>
    public class VehicleSerializer
    {
        /// <summary>
        /// Ordered list used only by Write; the order set in the constructor is the column order of
        /// exported files, while Read addresses each descriptor field directly.
        /// </summary>
        List<DataTableColumn> columns = new List<DataTableColumn>();
        /// <summary>
        /// Each descriptor pairs a converter for the cell type with a value of that type and a set
        /// of names; Write reads a Vehicle through the descriptor's Property and labels the cell
        /// with the first entry of its ColumnNames.
        /// </summary>
        DataTableColumn plateColumn = new DataTableColumn(new StringConverter(), "", "Plate", "Kennzeichen", "KFZ");
        DataTableColumn chassisNumberColumn = new DataTableColumn(new StringConverter(), "", "ChassisNumber", "Fahrgestellnummer", "Fahrgestell", "Fahrgestell-Nr");
        DataTableColumn nameColumn = new DataTableColumn(new StringConverter(), "", "Name", "Name");
        /// <summary>
        /// BodyType and Euroclass are read as enum values; Read then turns the euroclass enum into
        /// a Euroclass object with Euroclass.Get.
        /// </summary>
        DataTableColumn bodyTypeColumn = new DataTableColumn(new EnumConverter<CollectorType>(), CollectorType.Hecklader, "BodyType", "Aufbauart");
        DataTableColumn euroclassColumn = new DataTableColumn(new EnumConverter<EuroclassName>(), EuroclassName.Euro0, "Euroclass", "Euroklasse");
        DataTableColumn filterColumn = new DataTableColumn(new BooleanConverter(), false, "Filter", "Partikelfilter");
        DataTableColumn emptyWeightColumn = new DataTableColumn(new IntConverter(), 0, "EmptyWeight", "Leergewicht");
        DataTableColumn maxWeightColumn = new DataTableColumn(new IntConverter(), 0, "MaxWeight", "Max. Gewicht", "Maximalgewicht");
        DataTableColumn nrOfAxlesColumn = new DataTableColumn(new IntConverter(), 0, "NumberOfAxles", "Anzahl Achsen");
        DataTableColumn maxAxleWeightColumn = new DataTableColumn(new IntConverter(), 0, "MaxAxleWeight", "Max. Achslast");
        DataTableColumn firstCompartmentColumn = new DataTableColumn(new DoubleConverter(), 0.0, "FirstCompartment", "Kammervolumen 1");
        DataTableColumn secondCompartmentColumn = new DataTableColumn(new DoubleConverter(), 0.0, "SecondCompartment", "Kammervolumen 2");
        DataTableColumn lengthColumn = new DataTableColumn(new IntConverter(), 0, "Length", "Länge");
        DataTableColumn widthColumn = new DataTableColumn(new IntConverter(), 0, "Width", "Breite");
        DataTableColumn heightColumn = new DataTableColumn(new IntConverter(), 0, "Height", "Höhe");
        DataTableColumn groupColumn = new DataTableColumn(new StringConverter(), "", "Group", "Gruppe");
        DataTableColumn categoryColumn = new DataTableColumn(new StringConverter(), "", "Category", "Kategorie");
        DataTableColumn consumptionColumn = new DataTableColumn(new DoubleConverter(), 0.0, "Consumption", "Verbrauch");
        DataTableColumn costsVehicleColumn = new DataTableColumn(new DoubleConverter(), 0.0, "CostsVehiclePerHour", "Fahrzeugkosten");
        DataTableColumn costsDriverColumn = new DataTableColumn(new DoubleConverter(), 0.0, "CostsDriverPerHour", "Fahrerkosten");
        DataTableColumn costsLoaderColumn = new DataTableColumn(new DoubleConverter(), 0.0, "CostsLoaderPerHour", "Laderkosten");
        DataTableColumn hasDividedCollectorColumn = new DataTableColumn(new BooleanConverter(), false, "HasDividedCollector", "Geteilte Schüttung");
        DataTableColumn descriptionColumn = new DataTableColumn(new StringConverter(), "", "Description", "Beschreibung");
        /// <summary>
        /// Separator used only when writing CSV; Read passes ';' itself.
        /// </summary>
        string delimiter = ";";

        VehicleValidator validator = new VehicleValidator();

        /// <summary>
        /// Adds all 23 descriptors in export order: plate, name and chassis number first, then
        /// type, weights, compartments, dimensions, grouping, consumption and costs, with
        /// description and the divided-collector flag last. Reordering these lines changes the
        /// column layout of written files.
        /// </summary>
        public VehicleSerializer()
        {
            columns.Add(plateColumn);
            columns.Add(nameColumn);
            columns.Add(chassisNumberColumn);
            columns.Add(bodyTypeColumn);
            columns.Add(euroclassColumn);
            columns.Add(filterColumn);
            columns.Add(emptyWeightColumn);
            columns.Add(maxWeightColumn);
            columns.Add(nrOfAxlesColumn);
            columns.Add(maxAxleWeightColumn);
            columns.Add(firstCompartmentColumn);
            columns.Add(secondCompartmentColumn);
            columns.Add(lengthColumn);
            columns.Add(widthColumn);
            columns.Add(heightColumn);
            columns.Add(groupColumn);
            columns.Add(categoryColumn);
            columns.Add(consumptionColumn);
            columns.Add(costsVehicleColumn);
            columns.Add(costsDriverColumn);
            columns.Add(costsLoaderColumn);
            columns.Add(descriptionColumn);
            columns.Add(hasDividedCollectorColumn);
        }

        /// <summary>
        /// Loads the file into a DataTable and maps every row to a new Vehicle; a table without
        /// rows gives an empty list.
        /// </summary>
        public List<Vehicle> Read(string filename)
        {
            List<Vehicle> vehicles = new List<Vehicle>();
            DataTable dataTable = null;
            // The extension match is exact and case-sensitive, so a file ending in .CSV reaches
            // the NotSupportedException branch.
            if (System.IO.Path.GetExtension(filename).Equals(".csv"))
            {
                DataTableCsvSerializer tableSerializer = new DataTableCsvSerializer();
                dataTable = tableSerializer.Read(filename, ';', true);
            }
            else if (System.IO.Path.GetExtension(filename).Equals(".xlsx"))
            {
                DataTableExcelSerializer tableSerializer = new DataTableExcelSerializer();
                dataTable = tableSerializer.Read(filename, 0, true);
            }
            else
            {
                // The German message names the rejected extension; nothing is read before this
                // throw.
                throw new NotSupportedException("Der Import von Fahrzeuglisten kann nicht für Dateien vom Typ " + System.IO.Path.GetExtension(filename) + " durchgeführt werden");
            }
            foreach (DataRow dataRow in dataTable.Rows)
            {
                Vehicle vehicle = new Vehicle();
                // The field mapping lives in this block and not in the columns list, so a new
                // column has to be added both here and in the constructor to round-trip.
                vehicle.Name = dataTable.TryGetValue<string>(dataRow, nameColumn);
                vehicle.BodyType = dataTable.TryGetValue<CollectorType>(dataRow, bodyTypeColumn);
                // The enum read from the cell is mapped to its Euroclass object; Write reverses
                // this by writing the object's Name.
                vehicle.Euroclass = Euroclass.Get(dataTable.TryGetValue<EuroclassName>(dataRow, euroclassColumn));
                vehicle.Filter = dataTable.TryGetValue<bool>(dataRow, filterColumn);
                vehicle.EmptyWeight = dataTable.TryGetValue<int>(dataRow, emptyWeightColumn);
                vehicle.MaxWeight = dataTable.TryGetValue<int>(dataRow, maxWeightColumn);
                vehicle.NumberOfAxles = dataTable.TryGetValue<int>(dataRow, nrOfAxlesColumn);
                vehicle.MaxAxleWeight = dataTable.TryGetValue<int>(dataRow, maxAxleWeightColumn);
                vehicle.FirstCompartment = dataTable.TryGetValue<double>(dataRow, firstCompartmentColumn);
                vehicle.SecondCompartment = dataTable.TryGetValue<double>(dataRow, secondCompartmentColumn);
                vehicle.Length = dataTable.TryGetValue<int>(dataRow, lengthColumn);
                vehicle.Width = dataTable.TryGetValue<int>(dataRow, widthColumn);
                vehicle.Height = dataTable.TryGetValue<int>(dataRow, heightColumn);
                vehicle.Group = dataTable.TryGetValue<string>(dataRow, groupColumn);
                vehicle.Category = dataTable.TryGetValue<string>(dataRow, categoryColumn);
                vehicle.Consumption = dataTable.TryGetValue<double>(dataRow, consumptionColumn);
                vehicle.CostsVehiclePerHour = dataTable.TryGetValue<double>(dataRow, costsVehicleColumn);
                vehicle.CostsDriverPerHour = dataTable.TryGetValue<double>(dataRow, costsDriverColumn);
                vehicle.CostsLoaderPerHour = dataTable.TryGetValue<double>(dataRow, costsLoaderColumn);
                vehicle.Description = dataTable.TryGetValue<string>(dataRow, descriptionColumn);
                vehicle.HasDividedCollector = dataTable.TryGetValue<bool>(dataRow, hasDividedCollectorColumn);
                vehicle.ChassisNumber = dataTable.TryGetValue<string>(dataRow, chassisNumberColumn);
                vehicle.Plate = dataTable.TryGetValue<string>(dataRow, plateColumn);
                vehicles.Add(vehicle);
            }
            return vehicles;
        }

        /// <summary>
        /// Builds a DataTable named "Fahrzeuge" with one row per vehicle, then saves it as CSV or
        /// XLSX depending on the extension. The table is filled completely before the extension is
        /// checked, so an unsupported extension throws only after that work has been done.
        /// </summary>
        public void Write(string filename, IEnumerable<Vehicle> vehicles)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable("Fahrzeuge");
            dataTable.CreateColumns(columns);
            foreach (Vehicle vehicle in vehicles)
            {
                System.Data.DataRow row = dataTable.NewRow();
                // The row is attached first and then filled; each cell is addressed by the
                // descriptor's first column name, which must be one of the columns that
                // CreateColumns created, or the indexer throws.
                dataTable.Rows.Add(row);
                foreach (DataTableColumn column in columns)
                {
                    // Euroclass is the one property held as an object, so its Name is written
                    // instead of the object itself.
                    if (column.Property.Equals("Euroclass") == true)
                    {
                        row[column.ColumnNames.First()] = ((Euroclass)column.GetValue(vehicle)).Name;
                    }
                    else
                    {
                        row[column.ColumnNames.First()] = column.GetValue(vehicle);
                    }
                }
            }
            string extension = System.IO.Path.GetExtension(filename);
            if (extension.Equals(".csv"))
            {
                DataTableCsvSerializer serializer = new DataTableCsvSerializer();
                // CSV output is split with the delimiter field.
                serializer.Write(dataTable, filename, delimiter);
            }
            else if (extension.Equals(".xlsx"))
            {
                DataTableExcelSerializer serializer = new DataTableExcelSerializer();
                serializer.Write(dataTable, filename, 0, "");
            }
            else
            {
                throw new NotSupportedException("Das Exportieren in eine Datei mit der Endung " + extension + " ist nicht möglich!");
            }
        }

        /// <summary>
        /// Writes a Vehicles root with one Vehicle element per item. Each element carries only the
        /// name, the three dimensions, the axle count and the three weights as string attributes;
        /// all other vehicle data is dropped.
        /// </summary>
        [Obsolete("This method is only used for PRISATRA touch 2.9 and should be removed")]
        public void WriteXml(string filename, IEnumerable<Vehicle> vehicles)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("Vehicles");
            foreach (Vehicle vehicle in vehicles)
            {
                XmlElement vehicleElement = doc.CreateElement("Vehicle");
                // Numbers go through ToString() under the current culture, and the name is written
                // as given.
                vehicleElement.SetAttribute("name", vehicle.Name);
                vehicleElement.SetAttribute("length", vehicle.Length.ToString());
                vehicleElement.SetAttribute("width", vehicle.Width.ToString());
                vehicleElement.SetAttribute("height", vehicle.Height.ToString());
                vehicleElement.SetAttribute("nrofaxles",vehicle.NumberOfAxles.ToString());
                vehicleElement.SetAttribute("emptyweight", vehicle.EmptyWeight.ToString());
                vehicleElement.SetAttribute("maxweight", vehicle.MaxWeight.ToString());
                vehicleElement.SetAttribute("maxaxleweight", vehicle.MaxAxleWeight.ToString());
                element.AppendChild(vehicleElement);
            }
            // The root is attached only after every child has been built; Save then writes to
            // filename, replacing an existing file.
            doc.AppendChild(element);
            doc.Save(filename);
        }
    }
}
