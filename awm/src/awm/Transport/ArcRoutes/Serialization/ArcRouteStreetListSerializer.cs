using Zalnetec.Library.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace zalnetec.awm.Transport.ArcRoutes.Serialization
{
    /// <summary>
    /// Writes the streets of an arc route in driving order, one row each time the street changes;
    /// an .xlsx file name gives an Excel file, any other a semicolon-separated CSV file.
    /// </summary>
    public class ArcRouteStreetListSerializer
    {
        public void Write(ArcRoute route, string filename)
        {
            var table = new DataTable("Straßenliste");
            table.Columns.Add("Nr.", typeof(int));
            table.Columns.Add("Ort", typeof(string));
            table.Columns.Add("Straße", typeof(string));
            table.Columns.Add("Sammeln", typeof(string));

            string lastKey = null;
            foreach (var section in route.Sections)
            {
                var address = section.Arc.Address;
                string key = $"{address?.City}|{address?.Street}|{section.Demand}";
                if (key == lastKey) continue;
                lastKey = key;
                table.Rows.Add(table.Rows.Count + 1, address?.City, address?.Street, section.Demand ? "ja" : "nein");
            }

            if (string.Equals(Path.GetExtension(filename), ".xlsx", StringComparison.OrdinalIgnoreCase))
                new DataTableExcelSerializer().Write(table, filename, 0, "Straßenliste");
            else
                new DataTableCsvSerializer().Write(table, filename, ";");
        }
    }
}
