using System;
using System.Linq;
using System.Threading;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Internal;


namespace Zennetia.SyraLor
{
    #region Enums

    /// <summary>
    /// Line types used for labels on lines.
    /// </summary>
    public enum LineType
    {
        /// <exclude/>
        RailwayTunnel,
        /// <exclude/>
        Railway,
        /// <exclude/>
        River,
        /// <exclude/>
        Canal,
        /// <exclude/>
        County,
        /// <exclude/>
        State,
        /// <exclude/>
        Country
    }
    /// <summary>
    /// World representation of the map to draw.
    /// </summary>
	public enum MapProjectionType
	{
        /// <exclude/>
        Mercator,
        /// <exclude/>
		Lambert
	}
    /// <summary>
    /// Perspective of the world drawing.
    /// </summary>
	public enum MapPerspective
	{
        /// <exclude/>
        TwoD,
        /// <exclude/>
        TwoPointFiveD
	}
	
    /// <summary>
    /// Map query quality.
    /// </summary>
	public enum MapQuality
	{
        /// <exclude/>
        Panning,
        /// <exclude/>
        Fast,
        /// <exclude/>
        Good,
        /// <exclude/>
        Perfect,
        /// <exclude/>
        FastStreets,
	};

    /// <summary>
    /// Specifies which renderer will be used, or whether both will be used.
    /// </summary>
    public enum RenderMask
    {
        /// <exclude/>
        None = 0,
        /// <exclude/>
        Primary = 1,
        /// <exclude/>
        Overlay = 2,
        /// <exclude/>
        Both = Primary | Overlay
    }

    /// <summary>
    /// What can be loaded.
    /// </summary>
    public enum LibraryMode
    {
        /// <summary>
        /// Local SyraLor library with displayable maps and routing
        /// </summary>
        Local,
        /// <summary>
        /// Data loaded from GeoStream.
        /// </summary>
        GeoStream,
    }

    /// <summary>
    /// Renderer specific events which the application may perform.
    /// </summary>
    [MakeNativeEnum( "rendermode_gen.h", "RenderMode", "RenderMode" ), Flags]
    public enum RenderMode
    {
        /// <summary>
        /// No mode.
        /// </summary>
        None = 0,
        /// <summary>
        /// Before the map is drawn. Allows you to add something before the map.
        /// </summary>
        PreMap = 1,
        /// <summary>
        /// Before labelling is done. Draws before the labels.
        /// </summary>
        PreLabelling = 2,
        /// <summary>
        /// At the zorder of the labels. On top of the map, so labels can be placed over it.
        /// </summary>
        Labelling = 4,
        /// <summary>
        /// Draw at the end after the labels. Allows you to put something over the top of the labels.
        /// </summary>
        PostLabelling = 8,
        /// <summary>
        /// The renderer reads the database while it draws.
        /// </summary>
        DbAccess = 16,
        /// <summary>
        /// Points of interest are drawn.
        /// </summary>
        POIS = 32
    }

    /// <summary>
    /// Units of time used to build speed units.
    /// </summary>
    public enum TimeUnit
    {
        /// <exclude/>
        SECOND = 0x10000,
        /// <exclude/>
        MINUTE = 0x20000,
        /// <exclude/>
        HOUR = 0x40000,
    }

    /// <summary>
    /// Speed units.
    /// </summary>
    [MakeNativeEnum( "SpeedUnit_gen.h", "SpeedUnit", "SpeedUnit" )]
    public enum SpeedUnit
    {
        ///<summary>Miles per hour.</summary>
        MilesPerHour = 0x40004,
        ///<summary>Kilometers per hour.</summary>
        KilometersPerHour = 0x40010,
        ///<summary>Meters per second.</summary>
        MetersPerSecond = 0x10008,
        ///<summary>Centimeters per second.</summary>
        CentimetersPerSecond = 0x10100,
        ///<summary>Knots.</summary>
        Knots = 0x40020,
        /// <summary>
        /// Unknown speed unit.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Radians per second.
        /// </summary>
        RadiansPerSecond = 0x10040,
    }
    /// <summary>
    /// Units of mass.
    /// </summary>
    public enum MassUnit
    {
        /// <summary>
        /// Values start at 1 and are explicit, so stored or exchanged numbers keep their meaning if
        /// members are reordered; zero is not a valid unit.
        /// </summary>
        Kilograms = 1,
        Pounds = 2,
        Tonnes = 3,
        ShortTons = 4,
        LongTons = 5,
        Grams = 6,
    }

    /// <summary>
    /// Extra data stored for a link.
    /// </summary>
    [JSONSerializable]
    [MakeNativeStruct("linkExtraData.h", "LinkExtraData")]
    public struct LinkExtraData
    {
        /// <summary>
        /// Where traffic signals are located on the link.
        /// </summary>
        [Serialize]
        public TrafficSignalLocation TrafficSignal;
    }

    /// <exclude/>
    [MakeNativeStruct( "majorStreet_gen.h", "major_street", pack = 1 )]
    internal struct MajorStreet
    {
        /// <summary>
        /// Field order and widths must match the native major_street layout exactly; with pack = 1
        /// there is no padding, so the struct is 16 bytes.
        /// </summary>
        public ushort flags;
        public ushort country;
        public uint map_name_offs;
        public uint hwy_name_offs;
        public uint num_points;
    }

    /// <summary>
    /// Member order is the native value and also the bit position used by StreetType, so inserting
    /// a class shifts every StreetType flag after it.
    /// </summary>
    [MakeNativeEnum( "streetclass_gen.h", "StreetClass", "StreetClass_" )]
    enum StreetClass
    {
        /// <exclude/>
        Super,
        /// <exclude/>
        Major,
        /// <exclude/>
        Secondary,
        /// <exclude/>
        Arterial,
        /// <exclude/>
        Surface,
        /// <exclude/>
        Pedestrian,
        /// <exclude/>
        Restricted,
        /// <exclude/>
        Ferry,
    }

    /// <summary>
    /// Flags specifying styles of roads that will be searched for when sampling 
    /// the map.
    /// Use StreetTypeExtensions static class to set a subset of flags.
    /// </summary>
    [Flags]
    public enum StreetType
    {
        /// <exclude/>
        SUPER_HWY = 1 << (int)StreetClass.Super,
        /// <exclude/>
        MJR_HWY = 1 << (int)StreetClass.Major,
        /// <exclude/>
        SEC_HWY = 1 << (int)StreetClass.Secondary,
        /// <exclude/>
        ART_RDS = 1 << (int)StreetClass.Arterial,
        /// <exclude/>
        STREETS = 1 << (int)StreetClass.Surface,
        /// <exclude/>
        ALL = 0xff,
    }
    /// <summary>
    /// The state of a search.
    /// </summary>
    public enum SearchResult
    {
        /// <exclude/>
        SearchCompleted,
        /// <exclude/>
        SearchCancelled,
        /// <exclude/>
        TooManyResults,
        /// <exclude/>
        NothingToSearchFor,
        /// <exclude/>
        Searching,
        /// <exclude/>
        FilteringComplete,
        /// <exclude/>
        Timeout,
        /// <exclude/>
        TooGeneric,
    }
    /// <summary>
    /// Member order gives the native GeocodeSearchType values; new search types go at the end or
    /// native code will read the wrong type.
    /// </summary>
    [MakeNativeEnum( "geocodetypes.h", "GeocodeSearchType", "" ), Unobfuscated]
    enum SEARCH_TYPE
    {
        /// <exclude/>
        ZIP,
        /// <exclude/>
        CITY,
        /// <exclude/>
        STREET,
        /// <exclude/>
        ZIP_NONUM,
        /// <exclude/>
        CITY_NONUM,
        /// <exclude/>
        STREET_NONUM,
        /// <exclude/>
        STATE,
        /// <exclude/>
        REGION,
        /// <exclude/>
        ZIP_WITHSUFFIX,
    }

    /// <summary>
    /// Flags specifying how the reverse geosample should deal with non-real and 
    /// non-vehicle-only streets used to do the query.
    /// </summary>
    [Flags]
    [MakeNativeEnum("rgcmode.h", "ReverseGeoCodeMode", "RGCMode")]
    public enum ReverseGeoCodeMode
    {
        /// <exclude/>
        AllLinks = 0x0,
        /// <exclude/>
        MustHaveName = 0x1,
        /// <exclude/>
        RealLinksOnly = 0x2,
        /// <exclude/>
        VehiclesAllowedOnly = 0x4,
    }

    /// <summary>
    /// Where traffic signals are located on a link.
    /// </summary>
    [MakeNativeEnum( "trafficSignalLocation.h", "TrafficSignalLocation", "TrafficSignal_" )]
    public enum TrafficSignalLocation
    {
        /// <exclude/>
        None = 0,
        /// <exclude/>
        NonReference = (1 << 0),
        /// <exclude/>
        Reference = (1 << 1),
        /// <exclude/>
        Both = NonReference | Reference
    }

    /// <exclude/>
    public enum PolygonType
    {
        /// <exclude/>
        LARGE_WATER = 1,
        /// <exclude/>
        SMALL_WATER = 2,
        /// <exclude/>
        LAND = 4,
        /// <exclude/>
        LARGE = 8,
        /// <exclude/>
        SMALL = 16,
        /// <exclude/>
        SIMPLE = 32,
        /// <exclude/>
        SUPER_SIMPLE = 64,
        /// <exclude/>
        ALL = 255,
    };


    /// <exclude/>
    public enum QueryType
    {
        /// <exclude/>
        GREATER = 0,
        /// <exclude/>
        LESS = 1,
        /// <exclude/>
        EQUALS = 2,
        /// <exclude/>
        CONTAINS = 3,
    };

    /// <summary>
    ///     RepositoryPointOfInterest.Type
    /// </summary>
    [NativeInterop.EnumFileNames( "dev.syralor.poitype.js", "POIType", "PoiType.cs" )]
    public enum PoiType
    {
        /// <exclude/>
        Unknown         = 0,
        /// <summary>
        /// Values are fixed category codes shared with the generated script and native enum files,
        /// so an existing number must never be changed or reused.
        /// </summary>
        Winery          = 2084,
        /// <summary>Automatic Teller Machine.</summary>
        ATM             = 3578,
        ///<summary>Train Station.</summary>
        TrainStation    = 4013,
        CommuterRailStation = 4100,
        BusStation      = 4170,
        ///<summary>Named place.</summary>
        NamedPlace      = 4444,
        /// <summary>Ferry terminal/station.</summary>
        FerryTerminal   = 4482,
        Marina          = 4493,
        PublicSportAirport = 4580,
        Airport         = 4581,

        /// <summary>
        /// Gaps in the numbering are part of the code scheme, not free slots; only codes that
        /// really exist in the data belong here.
        /// </summary>
        Business        = 5000,
        GroceryStore    = 5400,
        ///<summary>Car dealership.</summary>
        CarDealer       = 5511,
        ///<summary>Used car dealership.</summary>
        UsedCarDealer   = 5512,
        PetrolStation   = 5540,
        MotorcycleDealership    = 5571,
        ///<summary>Restaurant.</summary>
        Restaurant      = 5800,
        ///<summary>Pub/bar/nightclub.</summary>
        Nightlife       = 5913,
        Monument        = 5999,

        Bank            = 6000,
        Shopping        = 6512,

        ///<summary>Hotel/Motel.</summary>
        HotelMotel      = 7011,
        SkiResort       = 7012,
        SkiLift         = 7014,
        TouristInformation  = 7389,
        FireStation     = 7392,
        RentalCar       = 7510,
        ParkingLot      = 7520,
        ParkingGarage   = 7521,
        ParkAndRide     = 7522,
        CarRepair       = 7538,
        Cinema          = 7832,
        RestArea        = 7897,
        PerformingArts  = 7929,
        BowlingCenter   = 7933,
        SportsComplex   = 7940,
        Park            = 7947,
        Casino          = 7985,
        ConventionCenter    = 7990,
        GolfCourse      = 7992,
        CommunityCenter = 7994,
        AmusementPark   = 7996,
        SportsCenter    = 7997,
        IceSkatingRink  = 7998,
        TouristAttraction   = 7999,

        Hospitals       = 8060,
        HigherEducation = 8200,
        Schools         = 8211,
        Library         = 8231,

        Museum          = 8410,
        AutomobileClub  = 8699,

        CityHall        = 9121,
        CourtHouse      = 9211,
        PoliceStation   = 9221,
        GovernmentOffices   = 9525,
        Bar             = 9532,
        Specialty       = 9567,
        SportingGoods   = 9568,
        MedicalService  = 9583,
        PublicRestroom  = 9589,
        Residential     = 9590,
        Cemetery        = 9591,
        TransportService    = 9593,
        RepairServices      = 9595,
        TrainingCentre       = 9596,
        WeighStation    = 9710,
        MilitaryBase    = 9715,
        Tollbooth       = 9717,
        AnimalPark      = 9718,
        NamedIntersection   = 9730,
        Church          = 9992,
        BusinessService = 9994,
        BookStore       = 9995,
        CoffeeShop      = 9996,
        Pharmacy        = 9997,
        /// <summary>Border crossing.</summary>
        BorderCrossing  = 9999,

        ///<summary>National rail system.</summary>
        BritishRail     = 10001,
        /// <summary>Underground rail system.</summary>
        LondonUnderground   = 10002,

        /// <summary>
        /// Codes from 20000 up form a separate range from the lower category codes; keep new
        /// entries in this range distinct from any existing value.
        /// </summary>
        TruckStop       = 20000,
        TruckDealer     = 20001,
        Toll            = 20002,
        ///<summary>Launderette.</summary>
        Laundry         = 20003,
        PostOffice      = 20005,
        EntryPoint      = 20006,
        CulturalCenter  = 20007,
        FireAidPost     = 20009,
        DepartmentStore = 20011,
        TravelAgency    = 20012,
        PublicPhone     = 20013,
        Warehouse       = 20014,
        Zoo             = 20015,
        ScenicPanoramaView  = 20016,
        SwimmingPool    = 20017,
        TransportCompany    = 20018,
        CargoCentre     = 20023,
        CarShippingTerminal = 20024,
        AirlineAccess   = 20025,
        Campground      = 20026,
        CaravanSite     = 20027,
        CoachandLorryParking    = 20028,
        Customs         = 20029,
        Embassy         = 20030,
        GovernmentOffice    = 20031,
        RoadSideDiner   = 20032,
        Stadium         = 20033,
        TollPlaza       = 20034,
        CityCentre      = 20035,
        Kindergarten    = 20036,
        EmergencyCallStation    = 20037,
        EmergencyMedicalService    = 20038,
        FireBrigade     = 20039,
        Freeport        = 20040,
        Brunnel         = 20042,
        CentrePointofFeature    = 20043,
        FreewayExitAccess   = 20044,
        RoadNode        = 20045,
        WaterCentreLineJunction = 20046,
        RailwayNode     = 20047,
        Company         = 20048,
        Hippodrome      = 20051,
        Beach           = 20052,
        DrivethroughBottleShop  = 20053,
        RestaurantArea  = 20054,
        Shop            = 20056,
        ParkandRecreation = 20057,
        Court           = 20058,
        MoutainPeak     = 20059,
        Opera           = 20060,
        ConcertHall     = 20061,
        BovagGarage     = 20062,
        TennisCourt     = 20063,
        SkatingRink     = 20064,
        WaterSport      = 20065,
        MusicCentre     = 20066,
        Doctor          = 20067,
        Dentist         = 20068,
        Veterinarian    = 20069,
        CafePub         = 20070,
        ConventionCentre = 20071,
        LeisureCenter   = 20072,

        /// <summary>
        /// The missing number before this entry is left unassigned; giving it to a new member would
        /// clash with data carrying that code.
        /// </summary>
        YachtBasin      = 20074,
        Condominium     = 20075,
        CommercialBuilding  = 20076,
        IndustrialBuilding  = 20077,
        GeneralPOI          = 20079,
        BreakDownService    = 20080,
        VehicleEquipmentProvider    = 20081,
        IndustrialArea          = 20082,
        IndustrialHarborArea    = 20083,
        Entertainment   = 20084,
        Abbey           = 20085,
        ArtCenter       = 20087,
        BuildingFootprintPoint  = 20088,
        Castle          = 20089,
        FactoryGroundPhilips    = 20092,
        Fortress        = 20093,
        HolidayArea     = 20096,
        Lighthouse      = 20098,
        NationalCemetery    = 20099,
        Monastery       = 20100,
        NaturalReserve  = 20102,
        Prison          = 20103,
        Rocks           = 20105,
        SportsHall      = 20106,
        StatePoliceOffice   = 20107,
        WalkingArea     = 20108,
        WaterMill       = 20109,
        Windmill        = 20110,
        Rentacarparking = 20112,
        CarRacetrack    = 20113,
        ToiletPublicAmenities   = 20114,
        TrafficControlCameraLocation    = 20115,
        BoatLaunchingRamp   = 20116,
        MountainPass    = 20117,
        Playground      = 20118,
        ClubsAssociations   = 20119,
        ProfessionalServices    = 20120,
        RetailOutlet    = 20121,
        TrafficLight    = 20122,
        PublicTransportStop     = 20123,
        AutoDealershipUsedCars      = 20124,
        BarorPub        = 20125,
        ClothingStore   = 20126,
        ConsumerElectronicsStore   = 20127,
        ConvenienceStore    = 20128,
        Hamlet          = 20129,
        HighwayExit     = 20130,
        HomeImprovementandHardwareStore    = 20131,
        HomeSpecialtyStore  = 20132,
        IndustrialZone  = 20133,
        OfficeSupplyServicesStore      = 20135,
        OtherAccommodation   = 20136,
        SpecialtyStore  = 20137,
        SportingGoodsStore  = 20138,
        CountyCouncil   = 20139,
    };

    /// <summary>
    /// Defines the types of restaurants. 
    /// </summary>
    [NativeInterop.EnumFileNames( "dev.syralor.poirestauranttype.js", "POIRestaurantType", "PoiType.cs" )]
    public enum PoiRestaurantType
    {
        /// <summary>
        /// Values are implicit and follow declaration order, and the generated script file copies
        /// them, so new cuisines go only at the end.
        /// </summary>
        AFRICAN_FOOD,
        AMERICAN_FOOD,
        AUSTRALIAN_FOOD,
        AUSTRIAN_FOOD,
        BALKAN_FOOD,
        BARBECUE_OR_SOUTHERN,
        BELGIAN_FOOD,
        BISTRO,
        BOHEMIAN_FOOD,
        BREWPUB,
        BRITISH_ISLES_FOOD,
        CAJUN_OR_CARIBBEAN_FOOD,
        CALIFORNIAN_FOOD,
        CANADIAN_FOOD,
        CHINESE_FOOD,
        CONTINENTAL_FOOD,
        DUTCH_FOOD,
        EAST_EUROPEAN_FOOD,
        FAST_FOOD,
        FILIPINO_FOOD,
        FRENCH_FOOD,
        GERMAN_FOOD,
        GREEK_FOOD,
        GRILL,
        HAWAIIAN_OR_POLYNESIAN_FOOD,
        HUNGARIAN_FOOD,
        INDIAN_FOOD,
        INDONESIAN_OR_MALAYSIAN_FOOD,
        INTERNATIONAL_FOOD,
        ITALIAN_FOOD,
        JAPANESE_FOOD,
        JEWISH_OR_KOSHER_FOOD,
        KOREAN_FOOD,
        LATIN_AMERICAN_FOOD,
        MALTESE_FOOD,
        MEXICAN_FOOD,
        MIDDLE_EASTERN_FOOD,
        OTHER,
        POLISH_FOOD,
        PORTUGUESE_FOOD,
        RUSSIAN_FOOD,
        SANDWICH,
        SCANDINAVIAN_FOOD,
        SEAFOOD,
        SNACKS_AND_BEVERAGES,
        SOUTH_AMERICAN_FOOD,
        SOUTHEAST_ASIAN_FOOD,
        SOUTHWESTERN_FOOD,
        SPANISH_FOOD,
        STEAK_HOUSE,
        SURINAMESE_FOOD,
        SWISS_FOOD,
        THAI_FOOD,
        TURKISH_FOOD,
        /// <summary>
        /// UNKNOWN sits in the middle of the list, so its value is its position, not zero or the
        /// last value; code testing for it must use the name.
        /// </summary>
        UNKNOWN,
        VEGETARIAN_FOOD,
        VIETNAMESE_FOOD,
        /// <summary>
        /// Members from here on were appended after UNKNOWN to keep earlier values stable; continue
        /// appending rather than sorting alphabetically.
        /// </summary>
        FINNISH_FOOD,
        PIZZA,
        BURGERS,
        CHICKEN,
        ICE_CREAM,
        IRISH_FOOD,
        CAJUN_FOOD,
        CARIBBEAN_FOOD,
        BREAKFAST,
        VEGAN_FOOD,
        MOROCCAN_FOOD,
        ARGENTINEAN_FOOD,
        BRASILIAN_FOOD,
        CHILEAN_FOOD,
        BALTIC_FOOD,
    }
    #endregion

    #region Delegates
	/// <exclude/>
	public delegate void MapProgress(IMap caller, bool isComplete);
    /// <summary>
    /// MapChangedEventHandler delegate.
    /// </summary>
	public delegate void MapChangedEventHandler(object sender, MapChangedEventArgs e);
    #endregion
}
