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
    /// Rewrites the fortnightly collections of the given points from a spreadsheet with the
    /// columns Straße, Hausnummer, PLZ, Ort and Tour: a point with that address gets the named
    /// tour, and its other current assignments to tours of the same fraction end now. Rows without
    /// a matching point or tour are skipped; the points are saved with the next save.
    /// </summary>
    public class Sytato14tgUmschreibenHack
    {
        public void Execute(string filename, List<CollectionPoint> points)
        {
            List<Tour> tours = Impl.Instance.Resources.GetAll<Tour>();

            DataTable table = new DataTableExcelSerializer().Read(filename, 0, true);
            foreach (DataRow row in table.Rows)
            {
                string street = row["Straße"].ToStringIfNotNull().Trim();
                string housenumber = row["Hausnummer"].ToStringIfNotNull().Trim();
                string zipcode = row["PLZ"].ToStringIfNotNull().Trim();
                string city = row["Ort"].ToStringIfNotNull().Trim();
                string tourName = row["Tour"].ToStringIfNotNull().Trim();

                var tour = tours.FirstOrDefault(x => x.Name == tourName);
                if (tour == null)
                {
                    continue;
                }

                foreach (var point in points.Where(x => x.Address.Street == street && x.Address.Housenumber == housenumber && x.Address.Zipcode == zipcode && x.Address.City == city))
                {
                    foreach (var oldTour in point.TourList.Where(t => t != tour && t.FirstFraction == tour.FirstFraction))
                    {
                        point.RemoveTour(oldTour);
                    }
                    point.AddTour(tour);
                }
            }
        }
    }
}
