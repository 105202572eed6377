extern alias ElevationStandIn;
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using zalnetec.awm.Transport.Trackings;
using Zennetia.SyraLor;

namespace awm.Tests
{
    public class AnalysisElevationTests
    {
        /// <summary>
        /// The tracking's elevations (TrackingHelper.CalculateElevation through ZalnetecAltitudeApi at the
        /// ElevationApiUrl setting) from the elevation stand-in there on a 2 x 2 grid.
        /// </summary>
        [Fact]
        public async Task TheWaypointsOfATrackingGetTheHeightsOfTheGrid()
        {
            var url = ConfigurationManager.AppSettings["ElevationApiUrl"].Replace("elevation/json", "");
            var grid = ElevationStandIn::ElevationService.ElevationGrid.Parse("ncols 2 nrows 2 xllcenter 16 yllcenter 48 cellsize 1 100 200 300 400");
            using (var server = new ElevationStandIn::ElevationService.ElevationServer(url, grid))
            {
                server.Start();
                var tracking = new Tracking { new TrackingWaypoint(new LatLon(48, 16), DateTime.Today), new TrackingWaypoint(new LatLon(48.5, 16.5), DateTime.Today) };

                await new TrackingHelper().CalculateElevation(tracking);

                Assert.Equal(new double?[] { 300, 250 }, tracking.Select(wp => wp.Altitude));
            }
        }
    }
}
