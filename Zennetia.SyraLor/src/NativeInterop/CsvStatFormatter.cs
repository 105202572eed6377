/*
 * Turns a list of stat views and a list of stat blocks into CSV text. The first row is "Date"
 * followed by one column name per view. Each block then gives one row: its timestamp followed by
 * every view's value for that block. Rows are joined with CRLF and fields with commas, and only
 * the header names go through quoting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal class CsvStatFormatter : IStatBuilder
    {
        public string BuildStatReport(List<StatView> views, List<StatBlock> blocks)
        {
            List<string> lines = new List<string> { BuildHeaderLine(views) };
            lines.AddRange(BuildDataLines(views, blocks));
            // No line break follows the last row, and an empty block list yields only the header
            // line.
            return String.Join("\r\n", lines.ToArray());
        }

        string BuildHeaderLine(List<StatView> views)
        {
            List<string> fields = new List<string> { "Date" };
            fields.AddRange(views.ConvertAll(FormatHeader));
            return JoinFields(fields);
        }

        List<string> BuildDataLines(List<StatView> views, List<StatBlock> blocks)
        {
            List<string> lines = new List<string>();
            foreach (StatBlock block in blocks)
            {
                // The K specifier appends the time's offset or a "Z" marker, depending on the
                // time's kind.
                List<string> fields = new List<string> { block.Time.ToString("yyyy-MM-ddTHH:mm:ssK") };
                fields.AddRange(
                    views.ConvertAll(view =>
                        view.GetValue(block).ToString("0.###", CultureInfo.InvariantCulture)));
                lines.Add(JoinFields(fields));
            }
            return lines;
        }

        string JoinFields(List<string> fields)
        {
            return String.Join(",", fields.ToArray());
        }

        string EscapeField(string field)
        {
            // A field with a quote, comma, CR or LF is wrapped in quotes and its inner quotes are
            // doubled, so a"b becomes "a""b".
            bool needsQuotes = field.Contains("\"") ||
                field.Contains(",") || field.Contains("\n") ||
                    field.Contains("\r");
            if (needsQuotes)
            {
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            return field;
        }

        string FormatHeader(StatView view)
        {
            return EscapeField(view.HeaderName);
        }
    }
}
