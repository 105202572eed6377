using System.Linq;
using Zalnetec.Library.Configuration;
using Zalnetec.Library.Data;
using Zennetia.SyraLor;
using zalnetec.awm.Gis.Geocoding.Services;
using RestSharp;

namespace zalnetec.awm.Configuration
{
	/// <summary>
	/// Konfiguration für Kartendarstellung und Kartenverhalten
	/// </summary>
	public class MapConfiguration : ConfigurationBase
    {
        /// <summary>
        /// Settings for the map and for geocoding.
        /// </summary>
        private bool ignoreSubnumbersOnGeocoding = false;
        private int screenshotContrastDefaultValue = 0;
        private string geocodingWebServiceApi = "https://geocoding.example/api";
        private bool useGeocodingCaching = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapConfiguration"/> class.
        /// </summary>
        public MapConfiguration()
        {
            // These constructor values are the defaults whenever nothing loaded overrides them.
            InitialMapLatitude = 0;
            InitialMapLongitude = 0;
            // The scale is a denominator, so a smaller number shows a more zoomed-in map.
            InitialMapScale = 1000000; //kleiner Wert = große Kartenansicht
            // Follow mode is turned off during drawing when the mouse is pressed outside this
            // margin. The value is in pixels from the map border.
            FollowOnMapThreshold = 80; // Auto Follow deaktivieren beim zeichnen wenn Mausposition außerhalb des Threshold gedrückt ist (prz)
            ErrorDisplayDuration = 3;
            DefaultFollowOnMap = true;
            ScreenshotContrastDefaultValue = 0;
            // Geocoding assumes Austria when an address names no country.
            DefaultCountry = Country.Austria;
            IgnoreSubnumbersOnGeocoding = false;
            TrySyralorBeforeGoogleGeocoding = false;
            DetailedRenderingZoomLevelThreshold = 3;
        }

		/// <summary>
		/// Gets or sets the default country for geocoding services.
		/// </summary>
		public Country DefaultCountry {
			// These auto-properties raise no change notice, so open bindings do not see changes
			// made to them in code.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets whether to try syralor geocoding before triggering a web geocoding service
		/// </summary>
		public bool TrySyralorBeforeGoogleGeocoding {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the zoom level used to trigger complex renderings on the map. 
		/// </summary>
		public double DetailedRenderingZoomLevelThreshold {
			get;
			set;
		}

		/// <summary>
		/// Not set in the constructor, so it starts as the enum's default (zero) value.
		/// </summary>
		public GeocodingServiceNames DefaultGeocodingService
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the initial geographical latitude for maps.
		/// </summary>
		/// <value>
		/// The initial latitude.
		/// </value>
		public double InitialMapLatitude
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the initial geographical longitude for maps.
        /// </summary>
        /// <value>
        /// The initial longitude.
        /// </value>
        public double InitialMapLongitude
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the initial map scale of the map.
        /// </summary>
        public int InitialMapScale
        {
            get;
            set;
        }

        /// <summary>
        /// Not set in the constructor and separate from InitialMapLatitude and InitialMapLongitude.
        /// Both forms exist side by side.
        /// </summary>
        public LatLon InitialMapPosition
        {
            get;
            set;
        }

		/// <summary>
		/// Gets or sets the default follow on map.
		/// </summary>
		/// <value>
		/// The default follow on map.
		/// </value>
		public bool DefaultFollowOnMap
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the error display duration.
		/// </summary>
		/// <value>
		/// The error display duration.
		/// </value>
		public int ErrorDisplayDuration
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the follow on map threshold in pixels from the map borders.
		/// </summary>
		/// <value>
		/// The follow on map threshold.
		/// </value>
		public int FollowOnMapThreshold
		{
			get;
			set;
		}

        /// <summary>
        /// Gets or sets a value indicating whether apartment numbers or other subnumbers are ignored by the geocoder.
        /// </summary>
        public bool IgnoreSubnumbersOnGeocoding
        {
            get
            {
                return ignoreSubnumbersOnGeocoding;
            }
            set
            {
                ignoreSubnumbersOnGeocoding = value;
                OnPropertyChanged("IgnoreSubnumbersOnGeocoding");
            }
        }

        /// <summary>
        /// Gets or sets the contrast default value for screenshot renderings
        /// </summary>
        public int ScreenshotContrastDefaultValue
        {
            get
            {
                return screenshotContrastDefaultValue;
            }
            set
            {
                screenshotContrastDefaultValue = value;
                OnPropertyChanged("ScreenshotContrastDefaultValue");
            }
        }

		/// <summary>
		/// Gets or sets the special geocoding web service API.
		/// </summary>
		public string GeocodingWebServiceApi {
			get {
				return geocodingWebServiceApi;
			}
			set {
				geocodingWebServiceApi = value;
				OnPropertyChanged("GeocodingWebServiceApi");
			}
		}

		/// <summary>
		/// Gets or sets a value whether to use geocoding caching for localhost development.
		/// </summary>
		public bool UseGeocodingCaching {
			// Caching is on by default.
			get {
				return useGeocodingCaching;
			}
			set {
				useGeocodingCaching = value;
				OnPropertyChanged("UseGeocodingCaching");
			}
		}
	}
}
