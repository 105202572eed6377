/*
 * Serializes statistics to JSON as a single "rows" array with one row per block, in block order.
 * Each row holds the block's time under "Date" plus one value per view, keyed by the view's header
 * name. Keys are written in ascending order.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
    internal class StatsTableExporter
        : IStatBuilder
    {
        public StatsTableExporter()
        {
        }

        public string BuildStatReport(System.Collections.Generic.List<global::Zennetia.SyraLor.GeoStream.Server.StatView> views, System.Collections.Generic.List<global::Zennetia.SyraLor.GeoStream.Server.StatBlock> blocks)
        {
            var rows = new List<JSONObject>(blocks.ConvertAll(block => this.BuildRow(block, views)));
            return new JSONObject(new Dictionary<string, object> { { "rows", new JsonArray(rows) } }).ToString(SortOrderKind.Ascending);
        }

        private global::Zennetia.SyraLor.Nii.JSON.JSONObject BuildRow(global::Zennetia.SyraLor.GeoStream.Server.StatBlock block, System.Collections.Generic.List<global::Zennetia.SyraLor.GeoStream.Server.StatView> views)
        {
            var row = new Dictionary<string, object> { { "Date", block.Time.ToString("yyyy-MM-ddTHH:mm:ssK") } };
            foreach (var statView in views)
            {
                // Add throws if two views share a header name or a view is named "Date".
                row.Add(statView.HeaderName, statView.GetValue(block));
            }

            return new JSONObject(row);
        }
    }
}
