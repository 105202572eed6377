/*
 * Builds a collection calendar sheet with one row per collection point found in the given
 * clusters. Each row holds the point's address plus the weekday, region and start date of up to
 * two tours. Write first maps every point to the tours of all clusters that contain it. It then
 * sorts the points by city, street and house number without subnumber. Finally it places the tours
 * in the fortnightly or four-weekly columns according to how many tours the point has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library.Data;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class WasteCalendarListingExporter
    {
        /// <summary>
        /// Schreibt einen Abfuhrkalender für die angegebene Serie von Touren in Excel.
        /// </summary>
        public void Write(string filename, IEnumerable<Cluster> clusters)
        {
            //Abfuhrtermine der Tourencluster ermitteln
            var tours = new Dictionary<CollectionPoint, List<Tour>>();
            foreach (var item in clusters)
            {
                foreach (var cp in item.CollectionPoints)
                {
                    if (!tours.ContainsKey(cp))
                        tours.Add(cp, new List<Tour>());

                    // A point that appears in n clusters ends up with n tour entries, repeated
                    // tours included.
                    tours[cp].Add(item.Tour);
                }
            }

            var data = new DataTable();
            data.Columns.Add("Straße");
            data.Columns.Add("Hausnummer");
            data.Columns.Add("PLZ");
            data.Columns.Add("Ort");
            data.Columns.Add("Ortsteil");
            data.Columns.Add("Wochentag 14-tägig");
            data.Columns.Add("Startwoche 14-tägig");
            data.Columns.Add("Starttermin 14-tägig");
            data.Columns.Add("Wochentag 4-wöchig");
            data.Columns.Add("Startwoche 4-wöchig");
            data.Columns.Add("Starttermin 4-wöchig");

            //Sortierung der Output-Datei nach Ort, Straße und Hausnummer
            foreach (var item in tours.Keys.OrderBy(x => x.Address.City).ThenBy(x => x.Address.Street).ThenBy(x => x.Address.HousenumberWithoutSubnumber))
            {
                var row = data.NewRow();
                row["Straße"] = item.Address.Street;
                row["Hausnummer"] = item.Address.Housenumber;
                row["PLZ"] = item.Address.Zipcode;
                row["Ort"] = item.Address.City;
                row["Ortsteil"] = item.Address.District;

                // With exactly two tours, the one with the earliest start date fills the
                // fortnightly columns. The later one fills the four-weekly columns only when
                // CollectionsPerYearInfo contains a comma.
                if (tours[item].Count == 2)
                {
                    //Erster Jahrestermin wird errechnet
                    var tour = tours[item].OrderBy(t => t.StartDate).First();
                    row["Wochentag 14-tägig"] = DayOfWeekHelper.ToString(tour.Weekday);
                    row["Startwoche 14-tägig"] = tour.Region;
                    row["Starttermin 14-tägig"] = tour.StartDate.ToString("dd.MM.yyyy");

                    if (item.CollectionsPerYearInfo.Contains(","))
                    { //Zu diesem Sammelpunkt gehört zusätzliche Vierwochenleerungen
                        // ElementAt(1) is the later of the two tours by StartDate; when both dates
                        // are equal, the stable OrderBy keeps insertion order.
                        tour = tours[item].OrderBy(t => t.StartDate).ElementAt(1);
                        row["Wochentag 4-wöchig"] = DayOfWeekHelper.ToString(tour.Weekday);
                        row["Startwoche 4-wöchig"] = tour.Region;
                        row["Starttermin 4-wöchig"] = tour.StartDate.ToString("dd.MM.yyyy");
                    }
                }

                // A single tour always goes to the four-weekly columns. With three or more tours,
                // neither branch runs, so only the address columns are filled.
                if (tours[item].Count == 1)
                {
                    var tour = tours[item].First();
                    row["Wochentag 4-wöchig"] = DayOfWeekHelper.ToString(tour.Weekday);
                    row["Startwoche 4-wöchig"] = tour.Region;
                    row["Starttermin 4-wöchig"] = tour.StartDate.ToString("dd.MM.yyyy");
                }

                data.Rows.Add(row);
            }
            new DataTableExcelSerializer().Write(data, filename, 0, "");
        }
    }
}
