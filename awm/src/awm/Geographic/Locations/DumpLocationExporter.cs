/*
 * Builds a spreadsheet of dump locations and hands it to an Excel serializer. Each location gets
 * one row with its name and address columns. Every distinct fraction found across all locations
 * adds one more column, and a location's cell in that column holds "x" when it accepts the
 * fraction.
 */
using Zalnetec.Library.Serialization;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace zalnetec.awm.Geographic.Locations
{
    public class DumpLocationExporter
    {
        public void Write(IReadOnlyCollection<DumpLocation> dumpLocations, string filename)
        {
            var excelSerializer = new DataTableExcelSerializer();
            var dataTable = new DataTable();
            dataTable.Columns.Add("Bezeichnung");
            dataTable.Columns.Add("Straße");
            dataTable.Columns.Add("Hausnummer");
            dataTable.Columns.Add("PLZ");
            dataTable.Columns.Add("Ort");

            // Column names in a DataTable must be unique, so two fractions that compare unequal
            // but share a Name make Columns.Add throw. So does a fraction named like one of the
            // five address columns.
            var distinctFractions = dumpLocations.SelectMany(x => x.Fractions.Select(y => y.Fraction))
                                    .Distinct();

            foreach (var fraction in distinctFractions)
            {
                dataTable.Columns.Add(fraction.Name);
            }

            foreach (var location in dumpLocations)
            {
                var row = dataTable.NewRow();
                row["Bezeichnung"] = location.Name;
                row["Straße"] = location.Address.Street;
                row["Hausnummer"] = location.Address.Housenumber;
                row["PLZ"] = location.Address.Zipcode;
                row["Ort"] = location.Address.City;

                // Any amount other than NOT_ACCEPTED counts as accepted. A fraction the location
                // lists as NOT_ACCEPTED, or doesn't list at all, leaves its cell DBNull, so it is
                // empty in the sheet.
                var acceptedFractions = location.Fractions.Where(x => x.AcceptedAmount != DumpAmount.NOT_ACCEPTED).Select(y => y.Fraction);
                foreach (var fraction in acceptedFractions)
                {
                    row[fraction.Name] = "x";
                }
                dataTable.Rows.Add(row);
            }

            excelSerializer.Write(dataTable, filename, 0, "");
        }
    }
}
