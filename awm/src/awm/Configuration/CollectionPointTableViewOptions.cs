/*
 * Holds which collection point fields a table view shows, one boolean per field. Each setter
 * reports the assignment through the PropertyChangedNotifier base using a nameof name.
 * CollectionPointsConfiguration creates two separate instances, for ListView and SidebarView, so
 * both start from the same defaults here but change independently. No constructor copies another
 * instance, so duplicating one means setting each property in turn.
 */
using Zalnetec.Library.Data;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Only the implicit parameterless constructor exists, and it leaves every field at its
    /// declared default.
    /// </summary>
    public class CollectionPointTableViewOptions : PropertyChangedNotifier
    {
        /// <summary>
        /// Fields without an access modifier, starting with showId below, are private by default,
        /// the same as the ones marked private.
        /// </summary>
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

        /// <summary>
        /// ShowId starts false, while ShowName above starts true.
        /// </summary>
        bool showId;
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

        bool showHousenumber = true;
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

        bool showZipcode = true;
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
        /// Households starts false, while inhabitants further down starts true, so the two do not
        /// share a default.
        /// </summary>
        bool showHouseholds;
        public bool ShowHouseholds
        {
            get
            {
                return showHouseholds;
            }
            set
            {
                showHouseholds = value;
                OnPropertyChanged(nameof(ShowHouseholds));
            }
        }

        bool showCity = true;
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

        /// <summary>
        /// An explicit false initializer, like this one or showOwner's, behaves the same as a field
        /// left without one.
        /// </summary>
        bool showDistrict = false;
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

        /// <summary>
        /// Vat count, type, side, group and tours start true, while bag collection starts false.
        /// </summary>
        bool showVatCount = true;
        public bool ShowVatCount
        {
            get
            {
                return showVatCount;
            }
            set
            {
                showVatCount = value;
                OnPropertyChanged(nameof(ShowVatCount));
            }
        }

        bool showIsBagCollection;
        public bool ShowIsBagCollection
        {
            get
            {
                return showIsBagCollection;
            }
            set
            {
                showIsBagCollection = value;
                OnPropertyChanged(nameof(ShowIsBagCollection));
            }
        }

        bool showType = true;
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

        /// <summary>
        /// Starts true here but false in CollectionPointExportOptions, so with default settings the
        /// side is shown in the table but left out of the export.
        /// </summary>
        bool showSide = true;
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

        bool showGroup = true;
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

        bool showTours = true;
        public bool ShowTours
        {
            get
            {
                return showTours;
            }
            set
            {
                showTours = value;
                OnPropertyChanged(nameof(ShowTours));
            }
        }

        bool showOwner = false;
        public bool ShowOwner
        {
            get
            {
                return showOwner;
            }
            set
            {
                showOwner = value;
                OnPropertyChanged(nameof(ShowOwner));
            }
        }

        bool showInhabitants = true;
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
        /// From waste amounts to the end of the class, every field has no initializer and starts
        /// false.
        /// </summary>
        bool showWasteAmounts;
        public bool ShowWasteAmounts
        {
            get
            {
                return showWasteAmounts;
            }
            set
            {
                showWasteAmounts = value;
                OnPropertyChanged(nameof(ShowWasteAmounts));
            }
        }

        bool showPositions;
        public bool ShowPositions
        {
            get
            {
                return showPositions;
            }
            set
            {
                showPositions = value;
                OnPropertyChanged(nameof(ShowPositions));
            }
        }

        bool showService;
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

        bool showTariffs;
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
        /// Starts false here, while CollectionPointExportOptions starts ShowComment true.
        /// </summary>
        bool showComment;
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

        /// <summary>
        /// CollectionPointExportOptions has no matching flag for this one.
        /// </summary>
        bool showNextCollection;
        public bool ShowNextCollection
        {
            get { return showNextCollection; }
            set
            {
                showNextCollection = value;
                OnPropertyChanged(nameof(ShowNextCollection));
            }
        }

        bool showExternalId;
        public bool ShowExternalId
        {
            get { return showExternalId; }
            set
            {
                showExternalId = value;
                OnPropertyChanged(nameof(ShowExternalId));
            }
        }

        bool showZone;
        public bool ShowZone
        {
            get { return showZone; }
            set
            {
                showZone = value;
                OnPropertyChanged(nameof(ShowZone));
            }
        }

        /// <summary>
        /// Starts false here but true in CollectionPointExportOptions.
        /// </summary>
        bool showPickupPointDescription;
        public bool ShowPickupPointDescription
        {
            get { return showPickupPointDescription; }
            set
            {
                showPickupPointDescription = value;
                OnPropertyChanged(nameof(ShowPickupPointDescription));
            }
        }
    }
}
