/*
 * Turns reverse-geocoding input into ReverseGeoCodeArgs, starting either from a ready
 * FacadeReverseGeoCodeRequest or from values read off an HttpContext request. Both public entry
 * points share one FacadeValidationException and funnel into a private overload that validates and
 * then converts. Parse failures from the URL path are recorded in that same exception before
 * validation, so one throw reports parse, missing and range errors together. Error keys are the
 * field name prefixed by the caller's path, for example "body." + "Lat" gives "body.Lat".
 */
using Zennetia.SyraLor.GeoStream.Server.Facade;
using System;

namespace Zennetia.SyraLor.GeoStream.Server.Facade {
    public class FacadeRequestParser {
        private static readonly string LAT_FIELD_NAME = "Lat";
        private static readonly string LON_FIELD_NAME = "Lon";
        private static readonly string HEADING_FIELD_NAME = "Heading";
        private static readonly string KPH_FIELD_NAME = "Kph";
        private static readonly string MPH_FIELD_NAME = "Mph";
        private static readonly string MAX_DISTANCE = "MaxDistance";
        private static readonly string SOURCE_FIELD_NAME = "Source";

        private static readonly string LONGITUDE_FIELD_NAME = "Longitude";
        private static readonly string LATITUDE_FIELD_NAME = "Latitude";

        private static readonly string SPEED_ERROR = "Only one of Mph and Kph can be included";
        private static readonly string MISSING_EXCEPTION =
            "The {0} field is required.";

        private static readonly string RANGE_EXCEPTION =
            "{0} must be within range {1} to {2}";

        private static readonly string INVALID_VALUE =
            "The value '{0}' is not valid for {1}.";


        /// <summary>
        /// The path becomes the prefix of every error key, so errors point at the field's place in
        /// the caller's payload.
        /// </summary>
        public static ReverseGeoCodeArgs CreateGeoCodeArgsFromFacadeRequest(FacadeReverseGeoCodeRequest request, string path) {
            var exception = new FacadeValidationException();

            return CreateGeoCodeArgsFromFacadeRequest(request, path, exception );
        }

        /// <summary>
        /// Reads values through HttpRequest's indexer, which searches the query string, form,
        /// cookies and server variables. The prefix is empty, so error keys are bare names such as
        /// "Lat".
        /// </summary>
        public static ReverseGeoCodeArgs CreateGeoCodeArgsFromRequestUrl(System.Web.HttpContext context) {
            var exception = new FacadeValidationException();

            var request = CreatedFacadeRequestFromRequestUrl(context, ref exception);

            return CreateGeoCodeArgsFromFacadeRequest(request, string.Empty, exception);
        }


        /// <summary>
        /// Validation throws when it finds errors, and the check here also throws when only parse
        /// errors were recorded. Conversion is therefore reached only with Lat and Lon present and
        /// in range.
        /// </summary>
        private static ReverseGeoCodeArgs CreateGeoCodeArgsFromFacadeRequest(FacadeReverseGeoCodeRequest facadeRequest, string prefix, FacadeValidationException exception ) {
            ValidateFacadeRequest(facadeRequest, prefix, ref exception );

            if ( !exception.IsEmpty() ) {
                throw exception;
            }


            return CreateGeoCodeArgsFromFacadeRequest(facadeRequest);
        }


        /// <summary>
        /// Each field is parsed on its own, so one bad value does not stop the others from being
        /// checked. An absent or empty value leaves its property null. Text such as "abc" for Lat
        /// records "The value 'abc' is not valid for Latitude." under "Lat".
        /// </summary>
        private static FacadeReverseGeoCodeRequest CreatedFacadeRequestFromRequestUrl(System.Web.HttpContext context, ref FacadeValidationException exception  ) {

            var request = context.Request;

            var facadeRequest = new FacadeReverseGeoCodeRequest();

            string latString = request[LAT_FIELD_NAME];
            facadeRequest.Lat = ParseDouble(LAT_FIELD_NAME, LATITUDE_FIELD_NAME, latString,  ref exception);

            string lonString = request[LON_FIELD_NAME];
            facadeRequest.Lon = ParseDouble(LON_FIELD_NAME, LONGITUDE_FIELD_NAME, lonString,  ref exception);

            String headingString = request[HEADING_FIELD_NAME];
            facadeRequest.Heading = ParseDouble(HEADING_FIELD_NAME, HEADING_FIELD_NAME, headingString, ref exception);

            String kphString = request[KPH_FIELD_NAME];
            facadeRequest.Kph = ParseDouble(KPH_FIELD_NAME, KPH_FIELD_NAME, kphString, ref exception);

            String mphString = request[MPH_FIELD_NAME];
            facadeRequest.Mph = ParseDouble(MPH_FIELD_NAME, MPH_FIELD_NAME, mphString, ref exception);

            String maxDistanceString = request[MAX_DISTANCE];
            facadeRequest.MaxDistance = ParseInt(MAX_DISTANCE, MAX_DISTANCE, maxDistanceString, ref exception );

            String sourceString = request[SOURCE_FIELD_NAME];
            ParseReverseGeoCodingSource(SOURCE_FIELD_NAME, SOURCE_FIELD_NAME, sourceString, ref exception );

            return facadeRequest;
        }



        /// <summary>
        /// Missing checks run before range checks, and range checks skip null values. A missing Lat
        /// therefore produces only the "required" error, not a range error as well. All bounds are
        /// inclusive.
        /// </summary>
        private static void ValidateFacadeRequest(FacadeReverseGeoCodeRequest facadeRequest, string prefix, ref FacadeValidationException exception ) {
            // Check required fields are present
            ValidateParameterMissing( prefix + LAT_FIELD_NAME,LATITUDE_FIELD_NAME, facadeRequest.Lat, ref exception );
            ValidateParameterMissing( prefix + LON_FIELD_NAME,LONGITUDE_FIELD_NAME, facadeRequest.Lon, ref  exception );


            // 90 passes, while 90.5 records "Latitude must be within range -90 to 90".
            CheckParameterInRange( prefix + LAT_FIELD_NAME, LATITUDE_FIELD_NAME, facadeRequest.Lat, -90, 90, ref exception );
            CheckParameterInRange( prefix + LON_FIELD_NAME, LONGITUDE_FIELD_NAME, facadeRequest.Lon, -180, 180, ref  exception );

            // Parameter specific checks
            CheckParameterInRange( prefix + HEADING_FIELD_NAME, HEADING_FIELD_NAME, facadeRequest.Heading, 0,360, ref exception );


            var kph = facadeRequest.Kph;
            var mph = facadeRequest.Mph;
            // The conflict is reported under both keys. The range checks below still run, so an
            // out-of-range speed adds a second error under its own key.
            if (mph.HasValue && kph.HasValue) {
                exception.AddError(prefix + KPH_FIELD_NAME, SPEED_ERROR);
                exception.AddError(prefix + MPH_FIELD_NAME, SPEED_ERROR);
            }


            CheckParameterInRange( prefix + KPH_FIELD_NAME, KPH_FIELD_NAME, kph, 0, 1000, ref exception );
            CheckParameterInRange( prefix + MPH_FIELD_NAME, MPH_FIELD_NAME, mph, 0, 1000, ref exception );

                        
            // MaxDistance is an int? and widens implicitly to double? for the range check.
            CheckParameterInRange( prefix + MAX_DISTANCE, MAX_DISTANCE, facadeRequest.MaxDistance, 0, 200000, ref exception );

            if (!exception.IsEmpty()) {
                throw exception;
            }

        }

        private static ReverseGeoCodeArgs CreateGeoCodeArgsFromFacadeRequest(FacadeReverseGeoCodeRequest facadeRequest) {
            // convert from facade request
            if (!facadeRequest.Lat.HasValue || !facadeRequest.Lon.HasValue) {
                // The validating path has already thrown for a missing coordinate, so this guards
                // only direct use of the method.
                throw new ArgumentException("The request must include a Latitude and Longitude");
            }

            var latLon = new LatLon(facadeRequest.Lat.Value, facadeRequest.Lon.Value);

            var args = new ReverseGeoCodeArgs(latLon);

            if (facadeRequest.Heading.HasValue)
                args.Heading = facadeRequest.Heading.Value;

            if (facadeRequest.MaxDistance.HasValue)
                args.MaxDistance = MathUtil.ConvertUnits(facadeRequest.MaxDistance.Value, DistanceUnit.METERS, DistanceUnit.DEGREES);

            // Kph is checked first and converted, so Speed ends up in miles per hour from either
            // input. Validation has already rejected requests that carry both.
            if (facadeRequest.Kph.HasValue) {
                args.Speed = MathUtil.ConvertUnits(facadeRequest.Kph.Value, SpeedUnit.KilometersPerHour, SpeedUnit.MilesPerHour);
            } else if( facadeRequest.Mph.HasValue ) {
                args.Speed = facadeRequest.Mph.Value;
            }

            return args;
        }

        /// <summary>
        /// prefix is the error key and name is the display name used in the message. The text is
        /// parsed with double.TryParse using the current culture. On failure an error is recorded
        /// and 0 is still returned, which is harmless because the recorded error makes the caller
        /// throw before conversion.
        /// </summary>
        private static double? ParseDouble(string prefix, string name, string value, ref FacadeValidationException exception ) {
            if ( string.IsNullOrEmpty( value ) ) {
                return null;
            }

            double returnValue;
            if ( !double.TryParse( value, out returnValue ) ) {
                exception.AddError( prefix, string.Format(INVALID_VALUE, value, name ) );
            }
            return returnValue;
        }

        /// <summary>
        /// A value such as "12.5" fails int parsing, records an error, and returns 0.
        /// </summary>
        private static int? ParseInt(string prefix, string name, string value, ref FacadeValidationException exception) {
            if ( string.IsNullOrEmpty( value ) ) {
                return null;
            }

            int returnValue;
            if ( !int.TryParse( value, out returnValue ) ) {
                exception.AddError( prefix, string.Format(INVALID_VALUE, value, name ) );
            }
            return returnValue;
        }

        /// <summary>
        /// Matching ignores case, and Enum.TryParse also accepts numeric strings. On failure an
        /// error is recorded and the enum's default value is returned.
        /// </summary>
        private static FacadeReverseGeoCodingSource? ParseReverseGeoCodingSource(string prefix, string name, string value, ref FacadeValidationException exception) {
            if ( string.IsNullOrEmpty( value ) ) {
                return null;
            }

            FacadeReverseGeoCodingSource returnValue;
            if (!Enum.TryParse( value, true, out returnValue ) ) {
                exception.AddError(prefix, string.Format(INVALID_VALUE, value, name));
            }
            return returnValue;
        }

        /// <summary>
        /// Only nullness is tested, so a value that failed to parse and came back as 0 counts as
        /// present.
        /// </summary>
        private static void ValidateParameterMissing(string prefix, string name, double? parameter, ref FacadeValidationException exception ) {
            if ( !parameter.HasValue) {
                exception.AddError(prefix, string.Format(MISSING_EXCEPTION, name));
            }
        }

        /// <summary>
        /// Skips null values. Otherwise it records an error when the value lies outside low..high,
        /// with both ends inclusive.
        /// </summary>
        private static void CheckParameterInRange(string prefix, string name, double? parameter, double low, double high, ref FacadeValidationException exception ) {
            if (!parameter.HasValue) {
                // can't run check if value is missing
                return;
            }

            if ( parameter.Value < low || parameter.Value > high ) {
                exception.AddError( prefix, string.Format(RANGE_EXCEPTION, name, low, high ) );
            }
        }

    }
}
