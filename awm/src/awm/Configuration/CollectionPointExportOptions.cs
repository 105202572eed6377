/*
 * Holds which collection point fields an export includes, along with a coordinate system setting,
 * a fraction export type and two further export switches. Each option lives in a backing field
 * with a default, and its setter reports the change through the PropertyChangedNotifier base. The
 * parameterless constructor leaves the field defaults in place. The copy constructor fills a new
 * object from an existing one, property by property, through the same setters.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Configuration;

namespace zalnetec.awm.Configuration
{
	/// <summary>
	/// PropertyChangedNotifier supplies OnPropertyChanged. There is no Validate here, so no option
	/// is range-checked.
	/// </summary>
	public class CollectionPointExportOptions : PropertyChangedNotifier
	{
		/// <summary>
		/// Declared explicitly because a class that defines any constructor gets no implicit
		/// parameterless one. The new CollectionPointExportOptions() call in
		/// CollectionPointsConfiguration depends on it.
		/// </summary>
		public CollectionPointExportOptions() { }

		/// <summary>
		/// Copies all 33 properties of the given object through their setters, so each assignment
		/// also raises a notification on the new instance. A null argument throws
		/// NullReferenceException at the first read. A property added to the class must also be
		/// added here; otherwise a copy keeps that field's default instead of the source value.
		/// </summary>
		public CollectionPointExportOptions(CollectionPointExportOptions exportOptions)
		{
			ShowId = exportOptions.ShowId;
			ShowName = exportOptions.ShowName;
			ShowStreet = exportOptions.ShowStreet;
			ShowHousenumber = exportOptions.ShowHousenumber;
			ShowZipcode = exportOptions.ShowZipcode;
			ShowDistrict = exportOptions.ShowDistrict;
			ShowCity = exportOptions.ShowCity;
			ShowCountry = exportOptions.ShowCountry;
			ShowCoordinate = exportOptions.ShowCoordinate;
			// CoordinateSystem is copied by plain assignment, so whether the copy shares an object
			// with the source depends on whether CoordinateSystem is a class or a value type.
			this.CoordinateSystem = exportOptions.CoordinateSystem;
			ShowGroup = exportOptions.ShowGroup;
			ShowOwnername = exportOptions.ShowOwnername;
			ShowComment = exportOptions.ShowComment;
			ShowType = exportOptions.ShowType;
			ShowInhabitants = exportOptions.ShowInhabitants;
			ShowServicetime = exportOptions.ShowServicetime;
			ShowWeekParity = exportOptions.ShowWeekParity;
			ShowWeekdays = exportOptions.ShowWeekdays;
			ShowTourNames = exportOptions.ShowTourNames;
			ShowCreationDate = exportOptions.ShowCreationDate;
			ShowPickupPointDescription = exportOptions.ShowPickupPointDescription;
			ShowHeading = exportOptions.ShowHeading;
			ShowService = exportOptions.ShowService;
			ShowTariffs = exportOptions.ShowTariffs;
			ShowSide = exportOptions.ShowSide;
			ShowLocationInformation = exportOptions.ShowLocationInformation;
			ShowPickupAddress = exportOptions.ShowPickupAddress;
            ShowCollectionPointWithNoVat = exportOptions.ShowCollectionPointWithNoVat;
            // FractionExportType names both the property and its enum type. The this. prefix makes
            // it explicit that the property is the target.
            this.FractionExportType = exportOptions.FractionExportType;
            ExportBinsWithCollectionPerYears = exportOptions.ExportBinsWithCollectionPerYears;
            UseFractionFilterForTours = exportOptions.UseFractionFilterForTours;
			ShowZone = exportOptions.ShowZone;
			ShowExternalId = exportOptions.ShowExternalId;
        }

		/// <summary>
		/// ShowId starts false, as it does in the table view options. Name, street, house number,
		/// zip code and city below start true.
		/// </summary>
		private bool showId = false;
		public bool ShowId
		{
			get
			{
				return showId;
			}
			set
			{
				showId = value;
				OnPropertyChanged(nameof(ShowId));
			}
		}

		private bool showName = true;
		public bool ShowName
		{
			get
			{
				return showName;
			}
			set
			{
				showName = value;
				OnPropertyChanged(nameof(ShowName));
			}
		}

		private bool showStreet = true;
		public bool ShowStreet
		{
			get
			{
				return showStreet;
			}
			set
			{
				showStreet = value;
				OnPropertyChanged(nameof(ShowStreet));
			}
		}

		private bool showHousenumber = true;
		public bool ShowHousenumber
		{
			get
			{
				return showHousenumber;
			}
			set
			{
				showHousenumber = value;
				OnPropertyChanged(nameof(ShowHousenumber));
			}
		}

		private bool showZipcode = true;
		public bool ShowZipcode
		{
			get
			{
				return showZipcode;
			}
			set
			{
				showZipcode = value;
				OnPropertyChanged(nameof(ShowZipcode));
			}
		}

		/// <summary>
		/// Has no initializer, so district starts false. Country, coordinate, owner name and the
		/// other fields declared without a value start false too.
		/// </summary>
		private bool showDistrict;

		public bool ShowDistrict
		{
			get
			{
				return showDistrict;
			}
			set
			{
				showDistrict = value;
				OnPropertyChanged(nameof(ShowDistrict));
			}
		}

		private bool showCity = true;
		public bool ShowCity
		{
			get
			{
				return showCity;
			}
			set
			{
				showCity = value;
				OnPropertyChanged(nameof(ShowCity));
			}
		}

		private bool showCountry;
		public bool ShowCountry
		{
			get
			{
				return showCountry;
			}
			set
			{
				showCountry = value;
				OnPropertyChanged(nameof(ShowCountry));
			}
		}

		/// <summary>
		/// Backs ShowCoordinate despite its name. The notification uses nameof(ShowCoordinate), not
		/// the field name.
		/// </summary>
		private bool showLatitude;
		public bool ShowCoordinate
		{
			get
			{
				return showLatitude;
			}
			set
			{
				showLatitude = value;
				OnPropertyChanged(nameof(ShowCoordinate));
			}
		}

		/// <summary>
		/// Has no initializer, so it starts as the default value of its type.
		/// </summary>
		private CoordinateSystem coordinateSystem;
		public CoordinateSystem CoordinateSystem
		{
			get
			{
				return coordinateSystem;
			}
			set
			{
				coordinateSystem = value;
				OnPropertyChanged(nameof(CoordinateSystem));
			}
		}

		private bool showGroup = true;
		public bool ShowGroup
		{
			get
			{
				return showGroup;
			}
			set
			{
				showGroup = value;
				OnPropertyChanged(nameof(ShowGroup));
			}
		}

		private bool showOwnername;
		public bool ShowOwnername
		{
			get
			{
				return showOwnername;
			}
			set
			{
				showOwnername = value;
				OnPropertyChanged(nameof(ShowOwnername));
			}
		}

		private bool showComment = true;
		public bool ShowComment
		{
			get
			{
				return showComment;
			}
			set
			{
				showComment = value;
				OnPropertyChanged(nameof(ShowComment));
			}
		}

		private bool showType = true;
		public bool ShowType
		{
			get
			{
				return showType;
			}
			set
			{
				showType = value;
				OnPropertyChanged(nameof(ShowType));
			}
		}

		private bool showInhabitants;
		public bool ShowInhabitants
		{
			get
			{
				return showInhabitants;
			}
			set
			{
				showInhabitants = value;
				OnPropertyChanged(nameof(ShowInhabitants));
			}
		}

		/// <summary>
		/// Service time, week parity, weekdays and creation date start false, while tour names and
		/// pickup point description start true.
		/// </summary>
		private bool showServicetime;
		public bool ShowServicetime
		{
			get
			{
				return showServicetime;
			}
			set
			{
				showServicetime = value;
				OnPropertyChanged(nameof(ShowServicetime));
			}
		}

		private bool showWeekParity;
		public bool ShowWeekParity
		{
			get
			{
				return showWeekParity;
			}
			set
			{
				showWeekParity = value;
				OnPropertyChanged(nameof(ShowWeekParity));
			}
		}

		private bool showWeekdays;
		public bool ShowWeekdays
		{
			get
			{
				return showWeekdays;
			}
			set
			{
				showWeekdays = value;
				OnPropertyChanged(nameof(ShowWeekdays));
			}
		}

		private bool showTourNames = true;
		public bool ShowTourNames
		{
			get
			{
				return showTourNames;
			}
			set
			{
				showTourNames = value;
				OnPropertyChanged(nameof(ShowTourNames));
			}
		}

		private bool showCreationDate;
		public bool ShowCreationDate
		{
			get
			{
				return showCreationDate;
			}
			set
			{
				showCreationDate = value;
				OnPropertyChanged(nameof(ShowCreationDate));
			}
		}

		private bool showPickupPointDescription = true;
		public bool ShowPickupPointDescription
		{
			get
			{
				return showPickupPointDescription;
			}
			set
			{
				showPickupPointDescription = value;
				OnPropertyChanged(nameof(ShowPickupPointDescription));
			}
		}

		private bool showHeading;
		public bool ShowHeading
		{
			get
			{
				return showHeading;
			}
			set
			{
				showHeading = value;
				OnPropertyChanged(nameof(ShowHeading));
			}
		}

		private bool showSide;
		public bool ShowSide
		{
			get
			{
				return showSide;
			}
			set
			{
				showSide = value;
				OnPropertyChanged(nameof(ShowSide));
			}
		}

		private bool showService;
		public bool ShowService
		{
			get
			{
				return showService;
			}
			set
			{
				showService = value;
				OnPropertyChanged(nameof(ShowService));
			}
		}

		/// <summary>
		/// Declared between ShowService and ShowTariffs but assigned second to last in the copy
		/// constructor. The order there does not matter, because each setter touches only its own
		/// field.
		/// </summary>
		private bool showZone;
		public bool ShowZone
		{
			get
			{
				return showZone;
			}
			set
			{
				showZone = value;
				OnPropertyChanged(nameof(ShowZone));
			}
		}

		private bool showTariffs;
		public bool ShowTariffs
		{
			get
			{
				return showTariffs;
			}
			set
			{
				showTariffs = value;
				OnPropertyChanged(nameof(ShowTariffs));
			}
		}

		/// <summary>
		/// From location information through the fraction filter, every flag starts true.
		/// FractionExportType, an enum, starts at ColumnPerFraction.
		/// </summary>
		private bool showLocationInformation = true;
		public bool ShowLocationInformation
		{
			get { return showLocationInformation; }
			set
			{
				showLocationInformation = value;
				OnPropertyChanged(nameof(ShowLocationInformation));
			}
		}

		private bool showPickupAddress = true;
		public bool ShowPickupAddress
		{
			get { return showPickupAddress; }
			set
			{
				showPickupAddress = value;
				OnPropertyChanged(nameof(ShowPickupAddress));
			}
		}

		private bool showCollectionPointWithNoVat = true;
		public bool ShowCollectionPointWithNoVat
		{
			get { return showCollectionPointWithNoVat; }
			set
			{
				showCollectionPointWithNoVat = value;
				OnPropertyChanged(nameof(ShowCollectionPointWithNoVat));
			}
		}

		private FractionExportType fractionExportType = FractionExportType.ColumnPerFraction;
		public FractionExportType FractionExportType
		{
			get { return fractionExportType; }
			set
			{
				fractionExportType = value;
				OnPropertyChanged(nameof(FractionExportType));
			}
		}

		private bool exportBinsWithCollectionPerYears = true;
		public bool ExportBinsWithCollectionPerYears
		{
			get { return exportBinsWithCollectionPerYears; }
			set
			{
				exportBinsWithCollectionPerYears = value;
				OnPropertyChanged(nameof(ExportBinsWithCollectionPerYears));
			}
		}

		private bool useFractionFilterForTours = true;
		public bool UseFractionFilterForTours
		{
			get { return useFractionFilterForTours; }
			set 
			{
				useFractionFilterForTours = value;
				OnPropertyChanged(nameof(UseFractionFilterForTours));
			}
		}

		/// <summary>
		/// Starts false, matching the table view options.
		/// </summary>
		private bool showExternalId;
		public bool ShowExternalId
		{
			get { return showExternalId; }
			set
			{
				showExternalId = value;
				OnPropertyChanged(nameof(ShowExternalId));
			}
		}
	}
}
