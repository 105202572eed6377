/*
 * A mutable latitude/longitude pair whose default and Empty value are -180, -180. IsReallyValid
 * rejects -180 or 0 in either field, so (0, 5) and (47, -180) both count as invalid.
 */
namespace zalnetec.awm.Gis
{
    public class LL
    {
        public LL()
        {
            this.Lat = -180;
            this.Lon = -180;
        }

        public LL(double lat, double lon)
        {
            this.Lat = lat;
            this.Lon = lon;
        }

        public double Lat { get; set; }
        public double Lon { get; set; }

        public bool IsReallyValid()
        {
            return this.Lat != -180 && this.Lat != 0 && this.Lon != -180 && this.Lon != 0;
        }

        public static readonly LL Empty = new LL(-180, -180);
    }
}
