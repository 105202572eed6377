/*
 * Builds a disposition plan for one calendar year and writes it to Excel. For each cluster it
 * lists every date its tour runs, with weekday, tour, vehicle and, if simulated, the total
 * duration. The dates come from each tour's start date, stepped by its rhythm in weeks. The
 * written file is then opened.
 */
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterSetDispositionPlanExporter
    {
        public void Export(string filename, IReadOnlyCollection<Cluster> clusters)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Datum");
            dataTable.Columns.Add("Wochentag");
            dataTable.Columns.Add("Tour");
            dataTable.Columns.Add("Fahrzeug");
            dataTable.Columns.Add("Fahrzeit");

            var tourDates = new Dictionary<Tour, List<DateTime>>();
            // The year is that of the earliest tour start. An empty cluster collection makes Min
            // throw.
            DateTime planningStart = new DateTime(
                clusters.Select(c => c.Tour.StartDate).Min().Year, 1, 1);
            DateTime planningEnd = new DateTime(planningStart.Year, 12, 31);


            // tourDates is keyed by tour, so two clusters on the same tour make Add throw.
            foreach (var tour in clusters.Select(c => c.Tour))
            {
                int rhythm = tour.Rhythms.ToInt();
                DateTime next = tour.StartDate;
                tourDates.Add(tour, new List<DateTime>());
                while (next <= planningEnd)
                {
                    tourDates[tour].Add(next);
                    // Rhythm counts weeks: with rhythm 2, a tour runs every 14 days from its start
                    // date until the last day of the year.
                    next = next.AddDays(7 * rhythm);
                }
            }


            // Days step from midnight and tourDate == day is an exact comparison, so a start date
            // with a time of day never matches. Rows come out by date, then in cluster order.
            for (DateTime day = planningStart; day <= planningEnd; day = day.AddDays(1))
            {
                foreach (var cluster in clusters)
                {
                    foreach (var tourDate in tourDates[cluster.Tour])
                    {
                        if (tourDate == day)
                        {
                            var row = dataTable.NewRow();
                            row["Datum"] = day;
                            row["Wochentag"] = Zalnetec.Library.Data.DayOfWeekHelper.ToString(day.DayOfWeek);
                            row["Tour"] = cluster.Tour.Name;
                            row["Fahrzeug"] = cluster.Vehicle.Name;

                            if (cluster.SimulationResult != null)
                            {
                                row["Fahrzeit"] = cluster.SimulationResult.Durations.Total.ToInvariantString(2);
                            }

                            dataTable.Rows.Add(row);
                        }
                    }
                }
            }

            var serializer = new DataTableExcelSerializer();
            serializer.Write(dataTable, filename, 0, "Dispositionsplan");
            // Opens the written file with the application registered for its type.
            Process.Start(filename);
        }
    }
}
