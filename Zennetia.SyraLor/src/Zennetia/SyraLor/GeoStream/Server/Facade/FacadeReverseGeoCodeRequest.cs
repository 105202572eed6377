/*
 * Holds reverse-geocoding inputs before validation, with every field nullable so an absent value
 * stays distinct from zero. FacadeRequestParser fills it from request values or receives it
 * ready-made, checks ranges and conflicts, and converts it into ReverseGeoCodeArgs.
 */
using Zennetia.SyraLor.GeoStream.Server.Facade;
using System;

namespace Zennetia.SyraLor.GeoStream.Server.Facade {
    public class FacadeReverseGeoCodeRequest {

        private double? lat;
        private double? lon;
        /// <summary>
        /// Mph and Kph are mutually exclusive, because the parser rejects a request that sets both.
        /// </summary>
        private double? mph;
        private double? kph;
        private double? heading;
        /// <summary>
        /// The distance is in whole meters. The parser accepts 0 to 200000 and converts it to
        /// degrees.
        /// </summary>
        private Int32? maxDistance;

        public FacadeReverseGeoCodeRequest() {

        }


        public double? Lat {
            get { return lat; }
            set { lat = value; }
        }

        public double? Lon {
            get { return lon; }
            set { lon = value; }
        }

        public double? Mph {
            get { return mph; }
            set { mph = value; }
        }

        public double? Kph {
            get { return kph; }
            set { kph = value; }
        }

        public double? Heading {
            get { return heading; }
            set { heading = value; }
        }

        public Int32? MaxDistance {
            get { return maxDistance; }
            set { maxDistance = value; }
        }
    }
}
