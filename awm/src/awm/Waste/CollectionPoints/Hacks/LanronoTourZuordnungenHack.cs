using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Planning.Tours;

namespace zalnetec.awm.Waste.CollectionPoints.Hacks
{
    /// <summary>
    /// Imports tour assignments from a spreadsheet with the columns Straße, Hausnummer, PLZ, Ort,
    /// Tour and optionally Reihenfolge. Each row assigns the named tour to the collection point
    /// with exactly that address. Rows without a matching point or tour are skipped; the points
    /// are changed in memory and saved with the next save.
    /// </summary>
    public class LanronoTourZuordnungenHack
    {
        public void Execute(string filename)
        {
            List<CollectionPoint> points = Impl.Instance.Resources.GetAll<CollectionPoint>();
            List<Tour> tours = Impl.Instance.Resources.GetAll<Tour>();

            DataTable table = new DataTableExcelSerializer().Read(filename, 0, true);
            bool hasSequence = table.Columns.Contains("Reihenfolge");
            foreach (DataRow row in table.Rows)
            {
                string street = row["Straße"].ToStringIfNotNull().Trim();
                string housenumber = row["Hausnummer"].ToStringIfNotNull().Trim();
                string zipcode = row["PLZ"].ToStringIfNotNull().Trim();
                string city = row["Ort"].ToStringIfNotNull().Trim();
                string tourName = row["Tour"].ToStringIfNotNull().Trim();

                var point = points.FirstOrDefault(x => x.Address.Street == street && x.Address.Housenumber == housenumber && x.Address.Zipcode == zipcode && x.Address.City == city);
                var tour = tours.FirstOrDefault(x => x.Name == tourName);
                if (point == null || tour == null)
                {
                    continue;
                }

                int sequence = hasSequence ? (int)row["Reihenfolge"].ToStringIfNotNull().ToDouble(0) : 0;
                var tourSequence = point.AddTour(tour);
                tourSequence.Sequence = sequence;
            }
        }
    }
}
