/*
 * Fixed suffix strings that tag an arc's external id by its source; RoadNetwork checks arcs for
 * them to report which external updates it can run.
 */
namespace zalnetec.awm.Transport.RoadNetworks
{
    public static class RoadNetworkExternalIdPostfix
    {
        public static string Osm
        {
            get
            {
                return "@osm;";
            }
        }

        public static string Gip2
        {
            get
            {
                return "@gip2;";
            }
        }

        public static string MunichLaneModel
        {
            get
            {
                return "@lane-model;";
            }
        }
    }
}
