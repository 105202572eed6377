/*
 * Produces dispatch plans from clusters as Excel files. One is a four-week Monday-to-Friday grid
 * per vehicle; the other is a day-by-day plan with one column per vehicle. WriteWeekplan places
 * each cluster's tour name into its vehicle's grid by week index and weekday, then writes one file
 * per vehicle next to the given file name. WriteYearPlan expands each tour into dates, builds one
 * row per day and fills the cells through a date-to-row lookup.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Data.Calendar;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusteringDispatchPlanExporter
    {
        public void WriteWeekplan(string filename, string pattern, IEnumerable<Cluster> clusters)
        {
            Dictionary<Vehicle, DataTable> sheets = new Dictionary<Vehicle, DataTable>();
            foreach (var cluster in clusters)
            {
                if (!sheets.ContainsKey(cluster.Vehicle))
                {
                    // Four rows stand for weeks 1 to 4 of the cycle, with columns Monday through
                    // Friday.
                    var sheet = new DataTable();
                    sheet.Columns.Add("MO");
                    sheet.Columns.Add("DI");
                    sheet.Columns.Add("MI");
                    sheet.Columns.Add("DO");
                    sheet.Columns.Add("FR");
                    sheet.Rows.Add(sheet.NewRow());
                    sheet.Rows.Add(sheet.NewRow());
                    sheet.Rows.Add(sheet.NewRow());
                    sheet.Rows.Add(sheet.NewRow());

                    sheets.Add(cluster.Vehicle, sheet);
                }
                int index = GetCalendarWeekIndex(cluster.SequenceNumber, "");
                int weekday = GetWeekDayIndex(cluster.Tour.Weekday);
                sheets[cluster.Vehicle].Rows[index][weekday] = cluster.Tour.Name;
                // A weekly tour (52 trips) is copied into all four weeks. A fortnightly tour (26)
                // in week 1 or 2 is repeated two weeks later; for example, index 0 also fills row
                // 2.
                if (cluster.Tour.TripsPerYear == 52)
                {
                    sheets[cluster.Vehicle].Rows[0][weekday] = cluster.Tour.Name;
                    sheets[cluster.Vehicle].Rows[1][weekday] = cluster.Tour.Name;
                    sheets[cluster.Vehicle].Rows[2][weekday] = cluster.Tour.Name;
                    sheets[cluster.Vehicle].Rows[3][weekday] = cluster.Tour.Name;
                }
                else if (cluster.Tour.TripsPerYear == 26)
                {
                    if (index == 0)
                    {
                        sheets[cluster.Vehicle].Rows[2][weekday] = cluster.Tour.Name;
                    }
                    else if (index == 1)
                    {
                        sheets[cluster.Vehicle].Rows[3][weekday] = cluster.Tour.Name;
                    }
                }
            }

            string dir = Path.GetDirectoryName(filename);
            string onlyName = Path.GetFileNameWithoutExtension(filename);
            foreach (Vehicle vehicle in sheets.Keys)
            {
                DataTableExcelSerializer serializer = new DataTableExcelSerializer();
                // Each vehicle gets its own file: for example, plan.xlsx and vehicle "V1" give
                // plan_V1.xlsx in the same directory, passed through ToValidPath.
                serializer.Write(
                    sheets[vehicle],
                    Path.Combine(dir, onlyName + "_" + vehicle.Name + ".xlsx").ToValidPath(),
                    0);
            }
        }

        public void WriteYearPlan(string filename, DateTime start, DateTime end, IEnumerable<Cluster> clusters)
        {
            CalendarHelper helper = new CalendarHelper();

            Dictionary<Vehicle, List<DispatchItem>> map = new Dictionary<Vehicle, List<DispatchItem>>();
            foreach (Cluster cluster in clusters.OrderBy(x => x.Vehicle.Name))
            {
                if (!map.ContainsKey(cluster.Vehicle))
                {
                    map.Add(cluster.Vehicle, new List<DispatchItem>());
                }
                // The step passed to GenerateDates is 52 divided by trips per year in integer
                // arithmetic: 52 gives 1, 26 gives 2 and 13 gives 4.
                foreach (DateTime dt in helper.GenerateDates(helper.Max(start, cluster.Tour.StartDate), end, 52 / cluster.Tour.TripsPerYear))
                {
                    DispatchItem d = new DispatchItem();
                    d.Vehicle = cluster.Vehicle;
                    d.Date = dt;
                    d.Tour = cluster.Tour;
                    map[cluster.Vehicle].Add(d);
                }
            }

            var table = new DataTable();
            table.Columns.Add("Datum");
            table.Columns.Add("Wochentag");
            foreach (var vehicle in map.Keys)
            {
                table.Columns.Add(vehicle.Name);
            }

            Dictionary<DateTime, DataRow> rows = new Dictionary<DateTime, DataRow>();
            // One row per day from start up to but not including end. Every generated dispatch
            // date must match one of these keys for the lookup below to find its row.
            for (DateTime date = start; date < end; date = date.AddDays(1))
            {
                DataRow row = table.NewRow();
                row["Datum"] = date.ToString("dd.MM.yyyy");
                row["Wochentag"] = DayOfWeekHelper.ToString(date.DayOfWeek);
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                {
                    // Weekend rows get a filler in every vehicle column; columns 0 and 1 hold the
                    // date and weekday.
                    for (int i = 2; i < table.Columns.Count; i++)
                    {
                        row[i] = "*************************************";
                    }
                }
                table.Rows.Add(row);
                rows.Add(date, row);
            }

            foreach (Vehicle vehicle in map.Keys)
            {
                foreach (DispatchItem d in map[vehicle])
                {
                    // A later dispatch for the same date and vehicle overwrites the earlier tour
                    // name.
                    rows[d.Date][vehicle.Name] = d.Tour.Name;
                }
            }

            DataTableExcelSerializer serializer = new DataTableExcelSerializer();
            serializer.Write(table, filename, 0, "Abfuhrplan");
        }

        private int GetWeekDayIndex(DayOfWeek day)
        {
            // Monday maps to 0 and Friday to 4, matching the grid's column order.
            return (int)day - 1;
        }

        private int GetCalendarWeekIndex(int number, string pattern)
        {
            // A three-digit sequence number uses its middle digit as a 1-based week, so 235 gives
            // row 2; any other length gives row 1.
            string str = number.ToString();
            if (str.Length == 3)
            {
                return str[1].ToString().ToInt() - 1;
            }
            return 1;
        }

        /// <summary>
        /// One planned trip: the vehicle, the date and the tour driven.
        /// </summary>
        public class DispatchItem
        {
            public Vehicle Vehicle { get; set; }

            public DateTime Date { get; set; }

            public Tour Tour { get; set; }
        }
    }
}
