/*
 * Serves speed limit tiles for one vehicle described by the query string. DoRequest builds a
 * VehicleSpec from the query, stores it in a field and hands a SpeedLimitTileSource with a stats
 * recorder to ServiceTile. GetSuperTile later builds the super tile from that stored spec, so the
 * field must be set first. Bad parameters come out of the parsing helpers as ArgumentException,
 * which DoRequest turns into a 400 response carrying the exception message.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using NativeInterop;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Routing;

#endregion

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Serves vector speed limit tiles for a vehicle described by the request parameters.
    /// </summary>
    public class SpeedLimitsPage : Tile
    {
        /// <summary>
        /// Written on each request by DoRequest and read by GetSuperTile; it holds only the spec of
        /// the latest request.
        /// </summary>
        VehicleSpec vehicleSpec;
        readonly MapStyle speedLimitStyle = MapStyleCache.LookupStyle("vectorspeed");

        public SpeedLimitsPage()
        {
        }

        protected override void DoRequest(AuthenticatedUser user, TileParams tileParams, bool debug)
        {
            NameValueCollection queryParams = RequestParams;

            try
            {
                // Assigned before the tile is serviced because GetSuperTile reads this field, not
                // a parameter.
                vehicleSpec = ExtractVehicleSpec(queryParams);
                var localSuperTile = new SpeedLimitTileSource(this, tileParams, Logger, speedLimitStyle, vehicleSpec);
                var stats = RequestStatsRecorder.CreateRecorderByTileType(tileParams.TileType);

                localSuperTile.StatsRecorder = stats;
                ServiceTile(localSuperTile);
            }
            catch (ArgumentException e)
            {
                // Any ArgumentException raised in the try block ends up here, including one thrown
                // while building the tile source, and it is returned as 400 with its message.
                RespondErrorMessage(e.Message, System.Net.HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Extracts a vehicle spec from the given query parameters.
        /// </summary>
        private VehicleSpec ExtractVehicleSpec(NameValueCollection queryParams)
        {
            // Arguments match field names in VehicleSpec
            var specFields = typeof(VehicleSpec).GetFields();

            // ReSharper disable once BoxingAllocation
            object tSpecObject = new VehicleSpec { VehicleType = VehicleType.Unknown };
            // Each public field of VehicleSpec is matched by name to a query key; keys with no
            // matching field are ignored, and absent or empty values leave the field at its
            // default.
            foreach (var specField in specFields)
            {
                var specArg = queryParams.Get(specField.Name);

                // Only do more if the argument exists
                if (!String.IsNullOrEmpty(specArg))
                {
                    // Vehicle type is an enum and needs special parsing
                    if (specField.Name == "VehicleType")
                    {
                        VehicleType type;
                        // An unparsable vehicle type stops the whole request with an
                        // ArgumentException rather than falling back to Unknown.
                        if (EnumParser<Enum>.TryParse(specArg, out type))
                            specField.SetValue(tSpecObject, type);
                        else
                        {
                            const string vehicleParameterError = "Vehicle Type parameter doesn't match a vehicle type";
                            throw new ArgumentException(vehicleParameterError);
                        }
                    }
                    else
                    {
                        int integralValue;
                        // Any non-empty value for a field other than VehicleType must belong to an
                        // int field and parse as an int; otherwise the request fails with an error
                        // naming the field.
                        if(specField.FieldType == typeof(int) && int.TryParse(specArg, out integralValue))
                            specField.SetValue(tSpecObject, integralValue);
                        else
                        {
                            var integralParameterError = String.Format("{0} must be a integer", specField.Name);
                            throw new ArgumentException(integralParameterError);
                        }
                    }
                }
            }

            // Unbox
            var spec = (VehicleSpec)tSpecObject;
            // SetValue wrote into the single object held across the loop, so the cast back returns
            // all of the assigned fields.
            return ApplyLoadType(queryParams, spec);
        }

        /// <summary>
        /// Reads LoadType as a comma list of type:weight entries. The position of an entry in the
        /// list becomes the slot index given to SetLoadInfo, so "a:5,b:7" fills slot 0 and then
        /// slot 1.
        /// </summary>
        private VehicleSpec ApplyLoadType(NameValueCollection queryParams, VehicleSpec spec)
        {
            // Special case where there can be multiple operators
            var loadTypes = queryParams.Get("LoadType");
            // No LoadType key leaves the spec unchanged. An empty value is not null and splits
            // into one empty entry, which fails to parse and throws.
            if (loadTypes == null)
                return spec;

            var loadTypeAndWeights = loadTypes.Split(',');
            for (int i = 0; i < loadTypeAndWeights.Length; i++)
            {
                LoadType type;
                uint weight;
                // A single bad entry rejects the whole request, even if earlier entries were
                // already applied.
                if (TryParseLoadTypeAndWeight(loadTypeAndWeights[i], out type, out weight))
                {
                    spec.SetLoadInfo(i, type, weight);
                }
                else
                {
                    const string parseError = "Could not parse load type and load weight";
                    throw new ArgumentException(parseError);
                }
            }

            return spec;
        }

        /// <summary>
        /// Splits at the last colon: the text after it must be a uint weight and the text before it
        /// an enum name. For "a:b:5" the type text is "a:b" and the weight is 5. Input without a
        /// colon returns false, with the outputs set to None and 0.
        /// </summary>
        private bool TryParseLoadTypeAndWeight(string rawValue, out LoadType type, out uint weight)
        {
            const char seperator = ':';
            var parts = rawValue.Split(seperator);
            type = LoadType.None;
            weight = 0;
            if (parts.Length >= 2)
            {
                var weightStr = parts[parts.Length - 1];
                var typeStr = rawValue.Substring(0, rawValue.LastIndexOf(seperator));
                if (EnumParser<Enum>.TryParse(typeStr, out type) &&
                    uint.TryParse(weightStr, out weight))
                {
                    return true;
                }
            }

            return false;
        }

        protected override SuperTile GetSuperTile(TileRequestType reqT, SuperTileParams superParams, string wmsLayer, IMapRenderer renderer, MapType mapType, TileCacheSettings cacheSettings, bool ignoreCache)
        {
            return new LocalMapSpeedLimitVectorSuperTile(superParams, mapType, renderer, cacheSettings, vehicleSpec);
        }
    }
}
