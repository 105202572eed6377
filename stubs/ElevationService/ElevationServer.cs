// Stand-in of the elevation web service: answers GET {prefix}elevation/json?locations=lat,lng|lat,lng&key=…
// with {"results":[{"elevation","location":{"lat","lng"},"resolution"}],"status":"OK"}, the heights
// interpolated from the grid. A position outside the grid or without data, or unreadable locations,
// answer 400 with status INVALID_REQUEST. The key is not checked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace ElevationService
{
    public sealed class ElevationServer : StandIns.LoopbackServer
    {
        private readonly string _path;
        private readonly ElevationGrid _grid;

        /// <param name="prefix">e.g. http://127.0.0.1:5083/</param>
        public ElevationServer(string prefix, ElevationGrid grid) : base(prefix)
        {
            _path = new Uri(prefix).AbsolutePath.TrimEnd('/') + "/elevation/json";
            _grid = grid;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "GET" || request.Url.AbsolutePath.TrimEnd('/') != _path)
            {
                Write(context.Response, 404, new { results = new object[0], status = "NOT_FOUND" });
                return;
            }

            var results = new List<object>();
            foreach (var location in (request.QueryString["locations"] ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = location.Split(',');
                double? elevation = null;
                if (parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                {
                    elevation = _grid.GetElevation(lat, lng);
                    results.Add(new { elevation, location = new { lat, lng }, resolution = _grid.ResolutionInMeters });
                }

                if (elevation == null)
                {
                    Write(context.Response, 400, new { results = new object[0], status = "INVALID_REQUEST", error_message = $"No elevation for '{location}'." });
                    return;
                }
            }

            Write(context.Response, results.Count == 0 ? 400 : 200, new { results, status = results.Count == 0 ? "INVALID_REQUEST" : "OK" });
        }

    }
}
