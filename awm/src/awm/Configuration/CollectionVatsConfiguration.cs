using Zalnetec.Library.Configuration;
using Zalnetec.Library.Data;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Settings for the bin tables and the small-bin threshold. The two table layouts are separate
    /// objects, so hiding a column in the list view leaves the details view unchanged.
    /// </summary>
    public class CollectionVatsConfiguration : ConfigurationBase
    {
        /// <summary>
        /// The default of 240 applies whenever no stored value overrides it. The setter takes any
        /// integer, including zero or a negative number.
        /// </summary>
        private int smallVatVolumeThreshold = 240;
        /// <summary>
        /// Both option sets start out with identical column defaults.
        /// </summary>
        private CollectionVatTableViewOptions listView = new CollectionVatTableViewOptions();
        private CollectionVatTableViewOptions detailsView = new CollectionVatTableViewOptions();

        /// <summary>
        /// Gets or sets the threshold volume for Vats which are considered small.
        /// </summary>
        /// <value>The small vat volume threshold.</value>
        public int SmallVatVolumeThreshold
        {
            get
            {
                return smallVatVolumeThreshold;
            }
            // The setter raises the change notice even when the new value equals the old one, so
            // bound views refresh on every assignment.
            set
            {
                smallVatVolumeThreshold = value;
                // This string must match the property name exactly, or bindings listening for the
                // change are never told.
                OnPropertyChanged("SmallVatVolumeThreshold");
            }
        }

        /// <summary>
        /// Gets or sets the list view options.
        /// </summary>
        /// <value>The list view.</value>
        public CollectionVatTableViewOptions ListView
        {
            get
            {
                return listView;
            }
            // This setter replaces the whole option set, so the caller must rebind views to the
            // new object. Changes inside the old object do not raise this notice.
            set
            {
                listView = value;
                OnPropertyChanged("ListView");
            }
        }

        /// <summary>
        /// Gets or sets the details view options.
        /// </summary>
        /// <value>The details view.</value>
        public CollectionVatTableViewOptions DetailsView
        {
            get
            {
                return detailsView;
            }
            // Replacing the details options raises only "DetailsView". Bindings to the old
            // object's Show* properties keep pointing at the old object.
            set
            {
                detailsView = value;
                OnPropertyChanged("DetailsView");
            }
        }
    }

    /// <summary>
    /// Holds one flag per table column. Each flag raises its own change notice, so a table can show
    /// or hide a single column while it is open.
    /// </summary>
    public class CollectionVatTableViewOptions : PropertyChangedNotifier
    {
        /// <summary>
        /// Columns start out visible unless their field has no initialiser. Id, last movement,
        /// street, description, service, tour names and owner name therefore start hidden.
        /// </summary>
        private bool showRFRIDHex = true;
        private bool showRFIDDez = true;
        private bool showId;        
        private bool showNumber = true;
        private bool showVolume = true;
        private bool showBinType = true;
        private bool showFraction = true;
        private bool showCollectionsPerYear = true;
        private bool showLastMovement;
        private bool showGroup = true;
        private bool showLocation = true;
        private bool showStreet;
        private bool showHousenumber = true;
        private bool showZipcode = true;
        private bool showCity = true;
		private bool showServiceTime = true;
		private bool showAlternativeServiceTime = true;
        private bool showCollectionTime = true;
        private bool showWeight1 = true;
        private bool showWeight2 = true;
        private bool showDescription;
        private bool showService;
        private bool showTournames;
        private bool showOwnername;

        /// <summary>
        /// Gets or sets a value indicating whether to show the RFID hex column.
        /// </summary>
        /// <value><c>true</c> if [show RFID hex]; otherwise, <c>false</c>.</value>
        public bool ShowRFIDHex
        {
            get
            {
                // The backing field name differs from the property name. Only the property name is
                // used in notices and bindings.
                return showRFRIDHex;
            }
            set
            {
                showRFRIDHex = value;
                // This notice name must stay "ShowRFIDHex" to match the public property, whatever
                // the backing field is called.
                OnPropertyChanged("ShowRFIDHex");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the RFID dez column.
        /// </summary>
        /// <value><c>true</c> if [show RFID dez]; otherwise, <c>false</c>.</value>
        public bool ShowRFIDDez
        {
            get
            {
                return showRFIDDez;
            }
            set
            {
                showRFIDDez = value;
                OnPropertyChanged("ShowRFIDDez");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the id column.
        /// </summary>
        /// <value><c>true</c> if [show id]; otherwise, <c>false</c>.</value>
        public bool ShowId
        {
            get
            {
                return showId;
            }
            set
            {
                showId = value;
                OnPropertyChanged("ShowId");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the number column.
        /// </summary>
        /// <value><c>true</c> if [show number]; otherwise, <c>false</c>.</value>
        public bool ShowNumber
        {
            get
            {
                return showNumber;
            }
            set
            {
                showNumber = value;
                OnPropertyChanged("ShowNumber");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the volume column.
        /// </summary>
        /// <value><c>true</c> if [show volume]; otherwise, <c>false</c>.</value>
        public bool ShowVolume
        {
            get
            {
                return showVolume;
            }
            set
            {
                showVolume = value;
                OnPropertyChanged("ShowVolume");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the bin type column.
        /// </summary>
        /// <value><c>true</c> if [show bin type]; otherwise, <c>false</c>.</value>
        public bool ShowBinType
        {
            get
            {
                return showBinType;
            }
            set
            {
                showBinType = value;
                OnPropertyChanged("ShowBinType");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the fraction column.
        /// </summary>
        /// <value><c>true</c> if [show fraction]; otherwise, <c>false</c>.</value>
        public bool ShowFraction
        {
            get
            {
                return showFraction;
            }
            set
            {
                showFraction = value;
                OnPropertyChanged("ShowFraction");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the collections per year column.
        /// </summary>
        /// <value><c>true</c> if [show collections per year]; otherwise, <c>false</c>.</value>
        public bool ShowCollectionsPerYear
        {
            get
            {
                return showCollectionsPerYear;
            }
            set
            {
                showCollectionsPerYear = value;
                OnPropertyChanged("ShowCollectionsPerYear");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the last movement column.
        /// </summary>
        /// <value><c>true</c> if [show last movement]; otherwise, <c>false</c>.</value>
        public bool ShowLastMovement
        {
            get
            {
                return showLastMovement;
            }
            set
            {
                showLastMovement = value;
                OnPropertyChanged("ShowLastMovement");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the group column.
        /// </summary>
        /// <value><c>true</c> if [show group]; otherwise, <c>false</c>.</value>
        public bool ShowGroup
        {
            get
            {
                return showGroup;
            }
            set
            {
                showGroup = value;
                OnPropertyChanged("ShowGroup");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the location column.
        /// </summary>
        /// <value><c>true</c> if [show location]; otherwise, <c>false</c>.</value>
        public bool ShowLocation
        {
            get
            {
                return showLocation;
            }
            set
            {
                showLocation = value;
                OnPropertyChanged("ShowLocation");
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether to show the street column.
		/// </summary>
		/// <value><c>true</c> if [show street]; otherwise, <c>false</c>.</value>
		public bool ShowStreet
		{
			get
			{
				return showStreet;
			}
			set
			{
				// The street column starts hidden while house number, zip code and city start
				// visible.
				showStreet = value;
				OnPropertyChanged("ShowStreet");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the Housenumber column.
		/// </summary>
		/// <value><c>true</c> if [show Housenumber]; otherwise, <c>false</c>.</value>
		public bool ShowHousenumber
        {
            get
            {
                return showHousenumber;
            }
            set
            {
                showHousenumber = value;
                OnPropertyChanged("ShowHousenumber");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Zipcode column.
        /// </summary>
        /// <value><c>true</c> if [show Zip code]; otherwise, <c>false</c>.</value>
        public bool ShowZipcode
        {
            get
            {
                return showZipcode;
            }
            set
            {
                showZipcode = value;
                OnPropertyChanged("ShowZipcode");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the city column.
        /// </summary>
        /// <value><c>true</c> if [show city]; otherwise, <c>false</c>.</value>
        public bool ShowCity
        {
            get
            {
                return showCity;
            }
            set
            {
                showCity = value;
                OnPropertyChanged("ShowCity");
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether to show the service time column.
		/// </summary>
		/// <value><c>true</c> if [show service time]; otherwise, <c>false</c>.</value>
		public bool ShowServiceTime {
			get {
                return showServiceTime;
            }
			set {
                showServiceTime = value;
                OnPropertyChanged("ShowServiceTime");
            }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the alternative service time column.
		/// </summary>
		/// <value><c>true</c> if [show alternative ServiceTime]; otherwise, <c>false</c>.</value>
		public bool ShowAlternativeServiceTime {
			get {
                return showAlternativeServiceTime;
            }
			set {
                showAlternativeServiceTime = value;
                OnPropertyChanged("ShowAlternativeServiceTime");
            }
		}

        /// <summary>
        /// Gets or sets a value indicating whether to show the assigned collection time column
        /// </summary>
        /// <value><c>true</c> if [show collection time]; otherwise, <c>false</c>.</value>
        public bool ShowCollectionTime
        {
            get
            {
                return showCollectionTime;
            }
            set
            {
                showCollectionTime = value;
                OnPropertyChanged("ShowCollectionTime");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the weight column
        /// </summary>
        /// <value><c>true</c> if [show weight]; otherwise, <c>false</c>.</value>
        public bool ShowWeight1
        {
            get
            {
                return showWeight1;
            }
            set
            {
                // Weight1 and Weight2 are independent flags. Hiding one does not affect the other.
                showWeight1 = value;
                OnPropertyChanged("ShowWeight1");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the extra weight column
        /// </summary>
        /// <value><c>true</c> if [show extra weight]; otherwise, <c>false</c>.</value>
        public bool ShowWeight2
        {
            get
            {
                return showWeight2;
            }
            set
            {
                showWeight2 = value;
                OnPropertyChanged("ShowWeight2");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Description column.
        /// </summary>
        /// <value><c>true</c> if [show Description]; otherwise, <c>false</c>.</value>
        public bool ShowDescription {
			get {
                return showDescription;
            }
			set {
                showDescription = value;
                OnPropertyChanged("ShowDescription");
            }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the Service column.
		/// </summary>
		/// <value><c>true</c> if [show Service]; otherwise, <c>false</c>.</value>
		public bool ShowService {
			get {
                return showService;
            }
			set {
                showService = value;
                OnPropertyChanged("ShowService");
            }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the Tournames column.
		/// </summary>
		/// <value><c>true</c> if [show Tournames]; otherwise, <c>false</c>.</value>
		public bool ShowTournames {
			get {
                return showTournames;
            }
			set {
                showTournames = value;
                OnPropertyChanged("ShowTournames");
            }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the OwnerName column.
		/// </summary>
		/// <value><c>true</c> if [show OwnerName]; otherwise, <c>false</c>.</value>
		public bool ShowOwnername {
			get {
                return showOwnername;
            }
			set {
                showOwnername = value;
                OnPropertyChanged("ShowOwnername");
            }
		}
	}
}
