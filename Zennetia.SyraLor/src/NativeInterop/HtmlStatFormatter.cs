/*
 * Renders the same views and blocks as an HTML fragment. The fragment holds a stats table with a
 * header row and one row per block, then an empty table with id "stats-fixedHeader", then a
 * "Column Data Key" section. In that section each view's name and description sit under an anchor.
 * Each header cell links to its anchor and each key entry links back to the table. Every piece is
 * built from a String.Format template and concatenated with no separator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal class HtmlStatFormatter : IStatBuilder
    {
        private const string RowFormat = "<tr>{0}</tr>";
        /// <summary>
        /// {0} appears twice, so the header name is both the link target and the link text, which
        /// pairs it with the anchor that KeyEntryFormat creates.
        /// </summary>
        private const string HeaderCellFormat = "<th><a href=\"#{0}\">{0}</a></th>";
        private const string CellFormat = "<td>{0}</td>";
        /// <summary>
        /// The "#stats" link returns to the table that ReportFormat gives the id "stats".
        /// </summary>
        private const string KeyEntryFormat = "<a name=\"{0}\"><b>{0}</b></a> | <a href=\"#stats\">Back</a><br>{1}<br><br><br>";
        private const string ReportFormat = "<table id=\"stats\">{0}{1}</table><table id=\"stats-fixedHeader\"></table><br><br><h3>Column Data Key</h3>{2}";
        public string BuildStatReport(List<StatView> views, List<StatBlock> blocks)
        { 
            return String.Format(ReportFormat, BuildHeaderRow(views), 
                BuildDataRows(views, blocks), 
                BuildColumnKey(views));
        }

        string BuildHeaderRow(List<StatView> views)
        {
            List<string> cells = new List<string> { "<th>Date Time</th>"};
            cells.AddRange(views.ConvertAll(view => 
                String.Format(HeaderCellFormat, view.HeaderName)));
            return String.Format(RowFormat, Concat(cells));
        }

        string BuildDataRows(List<StatView> views, List<StatBlock> blocks)
        {
            StringBuilder builder = new StringBuilder();
            foreach (StatBlock block in blocks)
            {
                // Each block becomes one <tr>, in the order of the list.
                builder.AppendFormat(RowFormat, BuildDataCells(views, block));
            }
            return builder.ToString();
        }

        string BuildDataCells(List<StatView> views, StatBlock block)
        {
            // Unlike the CSV formatter, the time here gets its type's default string conversion,
            // and each value comes from GetFormattedValue.
            List<string> cells = new List<string> { String.Format(CellFormat, block.Time) };
            cells.AddRange(views.ConvertAll(view =>
                String.Format(CellFormat, view.GetFormattedValue(block))));
            return Concat(cells);
}

        string BuildColumnKey(List<StatView> views)
        {
            return Concat(
                views.ConvertAll(view =>
                    String.Format(KeyEntryFormat, view.HeaderName, view.HeaderDescription)));
        }

        /// <summary>
        /// Joins with an empty separator, so an empty list gives an empty string.
        /// </summary>
        static string Concat(List<string> parts)
        {
            return string.Join(string.Empty, parts.ToArray());
        }
    }
}
