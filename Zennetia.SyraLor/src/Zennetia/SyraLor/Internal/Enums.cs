/*
 * Collects shared enums and delegates. CountryFileStructure flags combine to describe a country
 * file's layout. GBError numbers error codes in order. GeoStreamMode flags combine modes. Features
 * names feature switches. Two delegates validate a field string or handle an exception.
 */
using System;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Flags combine by OR; Default = 0 means no bits are set.
    /// </summary>
    [Flags]
    [MakeNativeEnum("countryfilestructure.h", "CountryFileStructure", "")]
    public enum CountryFileStructure
    {
        [CustomNativeName("CFSDefault", true)]
        Default                         = 0,
        FullStateNames                  = 1 << 0,
        PCStringFollow                  = 1 << 1, //	Postcode Last group is string
        /// <summary>
        /// Bit 3 is shared with PCIntFollow, so any value carrying PCIntFollow also tests true for
        /// HasRealZips.
        /// </summary>
        HasRealZips                     = 1 << 3,
        /// <summary>
        /// Equals 12 (bits 2 and 3); test it with (v &amp; PCIntFollow) == PCIntFollow, because
        /// HasRealZips alone also overlaps it.
        /// </summary>
        PCIntFollow                     = (1 << 2 | (1 << 3)),//	Postcode Last group is int
        NoStateNames					= 1 << 4,
        HasRegionCount                  = 1 << 5,
        RegionCountPlus1                = 1 << 6,
        RegionCountPlus2                = 1 << 7,
        RegionCountPlus4                = 1 << 8,
        /// <summary>
        /// 448 covers bits 6 to 8; (v &amp; RegionCountMask) &gt;&gt; 6 yields 0 to 7, so
        /// RegionCountPlus1 | RegionCountPlus4 = 320 gives 5.
        /// </summary>
        RegionCountMask                 = RegionCountPlus1 | RegionCountPlus2 |	RegionCountPlus4,
        PCFullLookaside                 = 1 << 9,
        HasPCSuffix                     = 1 << 10,
        HasSubregionCount               = 1 << 11,
    }

    /// <summary>
    /// Returns whether the given field text passes validation.
    /// </summary>
    public delegate bool FieldValidationProvider(string fieldcontent);

    [MakeNativeEnum("gberror_gen.h", 
        "GBError", 
        "GBError")]
    enum GBError
    {
        /// <summary>
        /// Values follow declaration order from 0 up to DataQueryLimitReached = 46, so inserting a
        /// member renumbers every later one.
        /// </summary>
        None=0,
        Unknown,
        OutOfMemory,
        CorruptData,
        CouldNotOpenFile,
        MaxOpenGBFSFilesExceeded,
        FileNotFound,
        InvalidFileName,
        InsufficientFilePermissions,
        RoutingMustHaveTwoOrMoreDifferentStops,
        RoutingOutOfMemory,
        CouldNotMapFile,
        NotImplemented,
        InvalidCamFile,
        InvalidAuxiliaryLayer,
        InvalidRegexp,
        NoSuchRepository,
        InvalidArgument,
        InvalidState,
        InvalidOperation,
        HexadeciTreeNotInitialized,
        HexadeciTreeLookupFailed,
        FailedToDecodePNG,
        TemporaryInputOutputOperation,
        InternalRouteError,
        LinkEditError,
        SetLinkSpeedOutOfRange,
        SetLinkSpeedNotSupported,
        WritingNotSupported,
        WriteFailed,
        ReadFailed,
        SeekFailed,
        GetFileSizeFailed,
        PathNotFound,
        FailedToFindPNGInCache,
        JournalFileTooOld,
        JournalFileVersionNotEqual,
        JournalDataSetHashNotEqual,
        AbortRequested,
        RouterExceededMemoryLimit,
        MapStyleVersionMismatch,
        InvalidRepositoryManifest,
        InvalidAccessPath,
        RouteStopTooFarAway,
        LinkWithIdNotFound,
        DataQueryCanceled,
        DataQueryLimitReached,
	}

    public delegate void ExceptionHandler(Exception ex);

    [Flags]
    public enum GeoStreamMode
    {
        /// <summary>
        /// Bits 0 to 2 combine freely; NotSpecified = 0 means none are set.
        /// </summary>
        NotSpecified = 0,
        Navigation = 1 << 0,
        Version_3_5 = 1 << 1,
        Version_3_5_1_3 = 1 << 2,
    }

    [Unobfuscated]
    enum Features
    {
        Release_3_0,
        RouteHighlightData,
        RouteMatrixConstraints,
        TimeAndDistanceLimits,
        DDGCStreetCollating,
        ModalReverseGC,
        SubregionSearch,
        Release_3_5,
        Case_4799,
        Case_5176,
        Case_5296,
        Case_969,
        Case_4928,
        Case_5338,
        Case_4709,
        Case_5793,
        WaypointRoutes,
        WaypointNavigation,
        GenericEnumUtils,
        Case_6875_6893,
        Case_7401,
    };
}
