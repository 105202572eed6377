#pragma warning disable 1591

namespace NativeInterop
{
    using System.Runtime.InteropServices;

    [ReviewMarker]
    internal partial class NativeMethods2
    {
        /// <summary>
        /// Every entry point here is resolved by its exact exported name, so the EntryPoint string
        /// must match the native export character for character. The field name is only the managed
        /// handle and can be renamed without touching the native side. Each field stays null until
        /// it is filled at runtime, and invoking it before then throws NullReferenceException.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_FreeErrorMessage", CallingConvention = CallingConvention.Cdecl)]
        static FreeErrorMessageDelegate FreeErrorMessage;

        /// <summary>
        /// Cdecl means the caller cleans the stack. If the delegate type is declared with a
        /// different convention or a different parameter list than the export, the stack is
        /// corrupted on return rather than an error being raised at the call.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_RethrowStartupError", CallingConvention = CallingConvention.Cdecl)]
        static NativeVoidAction RethrowStartupError;
        /// <summary>
        /// The native library is named "syralor" on every entry. Changing it on one entry alone
        /// would make that one field resolve against a different module from the rest.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_Allocator_Alloc", CallingConvention = CallingConvention.Cdecl)]
        static AllocateArray AllocatorAlloc;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCityState", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetCityStateDelegate SyraLorGetCityState;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetFullPostcode", CallingConvention = CallingConvention.Cdecl)]
        static FormatStreetDelegate SyraLorGetFullPostcode;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetSuffixFromPartialSuffix", CallingConvention = CallingConvention.Cdecl)]
        static CompleteStreetSuffix SyraLorGetSuffixFromPartialSuffix;
        /// <summary>
        /// The field name SearchStreets2 differs from its export "_interop_searchStreets". Code
        /// searching for the managed name will not find the native symbol, and the reverse is also
        /// true.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_searchStreets", CallingConvention = CallingConvention.Cdecl)]
        static SearchStreetByParams SearchStreets2;
        /// <summary>
        /// This entry is declared as the partner of SearchStreets2. When a signature changes on one
        /// side, check the other so the two stay in step.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_searchStreetsCleanup", CallingConvention = CallingConvention.Cdecl)]
        static SearchStreetWithParams SearchStreetsCleanup;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetFullPostcodesOnStreet", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetFullPostcodesOnStreetDelegate SyraLorGetFullPostcodesOnStreet;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorSetDrivingSide", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorSetDrivingSideDelegate SyraLorSetDrivingSide;

        [NativeLibrary("syralor", EntryPoint = "_interop_CreatePostcodeReader", CallingConvention = CallingConvention.Cdecl)]
        static CreatePostcodeReaderDelegate CreatePostcodeReader;
        /// <summary>
        /// This entry is paired with CreatePostcodeReader. Its signature should be changed together
        /// with the create call it partners.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_DisposePostcodeReader", CallingConvention = CallingConvention.Cdecl)]
        static DestroyReaderDelegate DisposePostcodeReader;
        [NativeLibrary("syralor", EntryPoint = "_interop_PostcodeReaderGetFakezipsFromPrefix", CallingConvention = CallingConvention.Cdecl)]
        static PostcodeLookupDelegate PostcodeReaderGetFakezipsFromPrefix;
        [NativeLibrary("syralor", EntryPoint = "_interop_PostcodeReaderGetCentroidOfPostcode", CallingConvention = CallingConvention.Cdecl)]
        static LookupPostcodeLocation PostcodeReaderGetCentroidOfPostcode;

        [NativeLibrary("syralor", EntryPoint = "_interop_SetSyraLorNetPath", CallingConvention = CallingConvention.Cdecl)]
        static OpenPathDelegate SetSyraLorNetPath;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFileContains", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorFileContainsDelegate SyraLorFileContains;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorCleanUp", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorCleanUpDelegate SyraLorCleanUp;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFailHandler", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorFailHandlerDelegate SyraLorFailHandler;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCrossStreet", CallingConvention = CallingConvention.Cdecl)]
        static CrossStreetDelegate SyraLorGetCrossStreet;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetPointAddressListInterop", CallingConvention = CallingConvention.Cdecl)]
        static AllocateCountryLink GetPointAddressListInterop;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_Rgc", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorReverseGeoCoderRgcDelegate SyraLorReverseGeoCoderRgc;
        /// <summary>
        /// The Rgc and RgcFull entries both have SyraLorReverseGeoCoderCleanup declared beside
        /// them. Keep their signatures consistent when either changes.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_RgcFull", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorReverseGeoCoderRgcFullDelegate SyraLorReverseGeoCoderRgcFull;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_Cleanup", CallingConvention = CallingConvention.Cdecl)]
        static AddressAction SyraLorReverseGeoCoderCleanup;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetSpeedLimitFromLink", CallingConvention = CallingConvention.Cdecl)]
        static GetLinkSpeedLimit GetSpeedLimitFromLink;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetSpeedLimit", CallingConvention = CallingConvention.Cdecl)]
        static GetHeadingSpeedLimit GetSpeedLimit;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorBuildLink", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorBuildLinkDelegate SyraLorBuildLink;
        /// <summary>
        /// This entry is the partner of SyraLorBuildLink. Any change to one should be checked
        /// against the other.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorUnrefLink", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorUnrefLinkDelegate SyraLorUnrefLink;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCountryForFakeZip", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetCountryForFakeZipDelegate SyraLorGetCountryForFakeZip;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupString", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupStringDelegate SyraLorLookupString;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupStreet", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupStreetDelegate SyraLorLookupStreet;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryStreets", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryStreetsDelegate SyraLorQueryStreets;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryStreetsAtPoints", CallingConvention = CallingConvention.Cdecl)]
        static CreateRoadFromPoints SyraLorQueryStreetsAtPoints;
        /// <summary>
        /// SyraLorQueryStreets and SyraLorQueryStreetsAtPoints both have this cleanup entry
        /// declared after them. Its delegate type must keep accepting what they hand back.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorCleanupQueryStreets", CallingConvention = CallingConvention.Cdecl)]
        static FreeRoadDelegate SyraLorCleanupQueryStreets;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorNextStreet", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorNextStreetDelegate SyraLorNextStreet;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeStreetResult", CallingConvention = CallingConvention.Cdecl)]
        static FreeNativeMemory SyraLorFreeStreetResult;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLinks", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLinksDelegate SyraLorQueryLinks;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupStreetPoints", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupStreetPointsDelegate SyraLorLookupStreetPoints;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeStreetPointsResult", CallingConvention = CallingConvention.Cdecl)]
        static FreeNativeBlock SyraLorFreeStreetPointsResult;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupLinkEnds", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupLinkEndsDelegate SyraLorLookupLinkEnds;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeLinkEndsResult", CallingConvention = CallingConvention.Cdecl)]
        static FreeNativeHandle SyraLorFreeLinkEndsResult;
        /// <summary>
        /// SyraLorEndQuery is declared among the query entries that follow. Keep its delegate type
        /// in line with whatever those queries hand back.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorEndQuery", CallingConvention = CallingConvention.Cdecl)]
        static CloseQueryDelegate SyraLorEndQuery;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPolygons", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPolygonsDelegate SyraLorQueryPolygons;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLines", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLinesDelegate SyraLorQueryLines;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPoints", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointsDelegate SyraLorQueryPoints;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPointAddresses", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointAddressesDelegate SyraLorQueryPointAddresses;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPointAddressesDisplay", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointAddressesDisplayDelegate SyraLorQueryPointAddressesDisplay;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPolygonsNearest", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPolygonsNearestDelegate SyraLorQueryPolygonsNearest;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLinesNearest", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLinesNearestDelegate SyraLorQueryLinesNearest;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPointsNearest", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointsNearestDelegate SyraLorQueryPointsNearest;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryCustomPolygonsOffsets", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryCustomPolygonsOffsetsDelegate SyraLorQueryCustomPolygonsOffsets;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryCustomLinesOffsets", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryCustomLinesOffsetsDelegate SyraLorQueryCustomLinesOffsets;
        /// <summary>
        /// This field's delegate type name does not follow the pattern of its neighbouring Offsets
        /// entries. What gets bound is decided by the type's signature, not by its name.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryCustomPointsOffsets", CallingConvention = CallingConvention.Cdecl)]
        static CompressTableDelegate SyraLorQueryCustomPointsOffsets;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryRampEnds", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryRampEndsDelegate SyraLorQueryRampEnds;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryConstraintsAtPoint", CallingConvention = CallingConvention.Cdecl)]
        static BeginConstraintQuery SyraLorQueryConstraintsAtPoint;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLabels", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLabelsDelegate SyraLorQueryLabels;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorParseRegionalSpeedProfile", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorParseRegionalSpeedProfileDelegate SyraLorParseRegionalSpeedProfile;
        /// <summary>
        /// This entry is the partner of SyraLorParseRegionalSpeedProfile. Change the two signatures
        /// together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeRegionalSpeedProfile", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorFreeRegionalSpeedProfileDelegate SyraLorFreeRegionalSpeedProfile;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorSoundEx", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorSoundExDelegate SyraLorSoundEx;
        [NativeLibrary("syralor", EntryPoint = "_interop_SixBitEncode", CallingConvention = CallingConvention.Cdecl)]
        static ParseHexInput SixBitEncode;
        [NativeLibrary("syralor", EntryPoint = "_interop_SixBitDecode", CallingConvention = CallingConvention.Cdecl)]
        static FormatUlongToString SixBitDecode;
        [NativeLibrary("syralor", EntryPoint = "_interop_NormalizedStrcmp", CallingConvention = CallingConvention.Cdecl)]
        static CompareUtf8Strings NormalizedStrcmp;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorHashString", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorHashStringDelegate SyraLorHashString;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorRegexMatch", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorRegexMatchDelegate SyraLorRegexMatch;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBToStringPointer", CallingConvention = CallingConvention.Cdecl)]
        static GBToStringPointerDelegate GBToStringPointer;

        /// <summary>
        /// There are two clip entry points, one with a _thread suffix, bound to different delegate
        /// types. Keep each field on its own export so the two are not swapped.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_gpc_polygon_clip_thread", CallingConvention = CallingConvention.Cdecl)]
        static ExecutePolygonClip GpcPolygonClipThread;
        [NativeLibrary("syralor", EntryPoint = "_interop_gpc_polygon_clip", CallingConvention = CallingConvention.Cdecl)]
        static GpcPolygonClipDelegate GpcPolygonClip;
        /// <summary>
        /// This entry is declared with the two clip entries above it. Its delegate type must stay
        /// compatible with what they produce.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_gpc_free_polygon", CallingConvention = CallingConvention.Cdecl)]
        static GpcFreePolygonDelegate GpcFreePolygon;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBTo8Bpp", CallingConvention = CallingConvention.Cdecl)]
        static CompressImageBits GBTo8Bpp;
        /// <summary>
        /// This entry is the partner of GBTo8Bpp. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBDeleteBitmap8Bpp", CallingConvention = CallingConvention.Cdecl)]
        static GBDeleteBitmap8BppDelegate GBDeleteBitmap8Bpp;
        [NativeLibrary("syralor", EntryPoint = "_interop_LatLontoXY", CallingConvention = CallingConvention.Cdecl)]
        static LatLontoXYDelegate LatLontoXY;
        [NativeLibrary("syralor", EntryPoint = "_interop_LatLonDegreesToXY", CallingConvention = CallingConvention.Cdecl)]
        static LatLonDegreesToXYDelegate LatLonDegreesToXY;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBMaskTry", CallingConvention = CallingConvention.Cdecl)]
        static ApplyMaskRotation GBMaskTry;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBMaskPlace", CallingConvention = CallingConvention.Cdecl)]
        static ApplyMaskFill GBMaskPlace;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBCreateMask", CallingConvention = CallingConvention.Cdecl)]
        static CreateTileAtPoint GBCreateMask;
        /// <summary>
        /// GBCreateMask, GBDestroyMask and GBResetMask form one group. Reset and destroy are
        /// separate entries, so they should not be treated as interchangeable.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBDestroyMask", CallingConvention = CallingConvention.Cdecl)]
        static GBDestroyMaskDelegate GBDestroyMask;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBResetMask", CallingConvention = CallingConvention.Cdecl)]
        static GBResetMaskDelegate GBResetMask;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBCreateAuxiliaryMapper", CallingConvention = CallingConvention.Cdecl)]
        static CreateMapperData GBCreateAuxiliaryMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBGetAuxStreetLayer", CallingConvention = CallingConvention.Cdecl)]
        static GBGetAuxStreetLayerDelegate GBGetAuxStreetLayer;
        /// <summary>
        /// The auxiliary mapper and the vector mapper each have both a Free entry and a FreeUp
        /// entry. Keep every field bound to its own export.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeMapper", CallingConvention = CallingConvention.Cdecl)]
        static DisposeMapper GBFreeMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeUp", CallingConvention = CallingConvention.Cdecl)]
        static GBFreeUpDelegate GBFreeUp;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeVectorMapper", CallingConvention = CallingConvention.Cdecl)]
        static DisposeMapDelegate GBFreeVectorMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeUpVectorMapper", CallingConvention = CallingConvention.Cdecl)]
        static FreeMapUpDelegate GBFreeUpVectorMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBDoBlt", CallingConvention = CallingConvention.Cdecl)]
        static GBDoBltDelegate GBDoBlt;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMCreate", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorVMCreateDelegate SyraLorVMCreate;
        /// <summary>
        /// This entry is the partner of SyraLorVMCreate. SyraLorVMInit is declared further down
        /// under a delegate type with an unrelated name.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMDestroy", CallingConvention = CallingConvention.Cdecl)]
        static DestroyVmDelegate SyraLorVMDestroy;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMGetTimeMeasurements", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorVMGetTimeMeasurementsDelegate SyraLorVMGetTimeMeasurements;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorWarningCount", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorWarningCountDelegate SyraLorWarningCount;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetWarnings", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetWarningsDelegate SyraLorGetWarnings;
        [NativeLibrary("syralor", EntryPoint = "_interop_SetGetPostcodeSplitterFunction", CallingConvention = CallingConvention.Cdecl)]
        static ForEachFeatureDelegate SetGetPostcodeSplitterFunction;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Open", CallingConvention = CallingConvention.Cdecl)]
        static GBFSOpenDelegate GBFSOpen;
        /// <summary>
        /// GBFSOpen, Close, Read, Seek and Tell are separate exports bound to separate delegate
        /// types. Keep the handle parameter type consistent across all five.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Close", CallingConvention = CallingConvention.Cdecl)]
        static CloseFileHandle GBFSClose;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Read", CallingConvention = CallingConvention.Cdecl)]
        static GBFSReadDelegate GBFSRead;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Seek", CallingConvention = CallingConvention.Cdecl)]
        static GBFSSeekDelegate GBFSSeek;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Tell", CallingConvention = CallingConvention.Cdecl)]
        static GBFSTellDelegate GBFSTell;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_FileExists", CallingConvention = CallingConvention.Cdecl)]
        static GBFSFileExistsDelegate GBFSFileExists;

        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetHeader", CallingConvention = CallingConvention.Cdecl)]
        static AllocateFromAllocator PointAddressBinaryGetHeader;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetLinkRecord", CallingConvention = CallingConvention.Cdecl)]
        static AllocateLinkBuffer PointAddressBinaryGetLinkRecord;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetLinkIds", CallingConvention = CallingConvention.Cdecl)]
        static PointAddressBinaryGetLinkIdsDelegate PointAddressBinaryGetLinkIds;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetAddressTrieLevel", CallingConvention = CallingConvention.Cdecl)]
        static PointAddressBinaryGetAddressTrieLevelDelegate PointAddressBinaryGetAddressTrieLevel;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_IsPossibleStreetNumber", CallingConvention = CallingConvention.Cdecl)]
        static FindStreetNumberDelegate PointAddressBinaryIsPossibleStreetNumber;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetVersion", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetVersionDelegate SyraLorGetVersion;

        [NativeLibrary("syralor", EntryPoint = "_interop_InitLogFunction", CallingConvention = CallingConvention.Cdecl)]
        static InitLogFunctionDelegate InitLogFunction;
        [NativeLibrary("syralor", EntryPoint = "_interop_RegisterStackExtractor", CallingConvention = CallingConvention.Cdecl)]
        static RegisterStackExtractor2 RegisterStackExtractor;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryAddressRanges", CallingConvention = CallingConvention.Cdecl)]
        static CreateStreetHandle SyraLorQueryAddressRanges;
        /// <summary>
        /// This entry is the partner of SyraLorQueryAddressRanges. Change the two signatures
        /// together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryAddressRangesCleanup", CallingConvention = CallingConvention.Cdecl)]
        static AddressRangeDelegate SyraLorQueryAddressRangesCleanup;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetOffsetSeconds", CallingConvention = CallingConvention.Cdecl)]
        static ConvertTimeZoneTime GetOffsetSeconds;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorTimeZoneGetTimeZoneDetails", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorTimeZoneGetTimeZoneDetailsDelegate SyraLorTimeZoneGetTimeZoneDetails;

        [NativeLibrary("syralor", EntryPoint = "_interop_MakeNativeLineRenderer", CallingConvention = CallingConvention.Cdecl)]
        static DrawArrowDelegate MakeNativeLineRenderer;
        /// <summary>
        /// This entry is the partner of MakeNativeLineRenderer. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_DeleteNativeLineRenderer", CallingConvention = CallingConvention.Cdecl)]
        static DeleteNativeLineRendererDelegate DeleteNativeLineRenderer;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetStreetBasenames", CallingConvention = CallingConvention.Cdecl)]
        static FeatureNamesDelegate GetStreetBasenames;

        [NativeLibrary("syralor", EntryPoint = "_interop_EnableFilePageCache", CallingConvention = CallingConvention.Cdecl)]
        static EnableFilePageCacheDelegate EnableFilePageCache;
        [NativeLibrary("syralor", EntryPoint = "_interop_PageCache_RecreateStaticStreetPageCache", CallingConvention = CallingConvention.Cdecl)]
        static ErrorOnlyDelegate PageCacheRecreateStaticStreetPageCache;
        [NativeLibrary("syralor", EntryPoint = "_interop_GbPager_DestroyPagerCache", CallingConvention = CallingConvention.Cdecl)]
        static GbPagerDestroyPagerCacheDelegate GbPagerDestroyPagerCache;

        [NativeLibrary("syralor", EntryPoint = "_interop_OpenBKTree", CallingConvention = CallingConvention.Cdecl)]
        static OpenBKTreeDelegate OpenBKTree;
        [NativeLibrary("syralor", EntryPoint = "_interop_QueryBKTree", CallingConvention = CallingConvention.Cdecl)]
        static BKTreeInsertDelegate QueryBKTree;
        /// <summary>
        /// The BK-tree group has its own open, query, iterate and free entries, with CloseBKTree
        /// and FreeBKResultIterator as separate exports. Both must stay bound to their own symbols.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_CloseBKTree", CallingConvention = CallingConvention.Cdecl)]
        static CloseBKTreeDelegate CloseBKTree;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetBKResultIterator", CallingConvention = CallingConvention.Cdecl)]
        static BKTreeDelegate GetBKResultIterator;
        [NativeLibrary("syralor", EntryPoint = "_interop_BKResultIteratorMoveNext", CallingConvention = CallingConvention.Cdecl)]
        static BKResultIteratorMoveNextDelegate BKResultIteratorMoveNext;
        [NativeLibrary("syralor", EntryPoint = "_interop_BKResultGetResult", CallingConvention = CallingConvention.Cdecl)]
        static BKResultGetResultDelegate BKResultGetResult;
        [NativeLibrary("syralor", EntryPoint = "_interop_BKResultGetResultItems", CallingConvention = CallingConvention.Cdecl)]
        static BKResultGetResultItemsDelegate BKResultGetResultItems;
        /// <summary>
        /// This entry is the partner of GetBKResultIterator. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_FreeBKResultIterator", CallingConvention = CallingConvention.Cdecl)]
        static DisposeBkTreeIterator FreeBKResultIterator;

        [NativeLibrary("syralor", EntryPoint = "_interop_DdgcSplitChars", CallingConvention = CallingConvention.Cdecl)]
        static DdgcSplitCharsDelegate DdgcSplitChars;
        [NativeLibrary("syralor", EntryPoint = "_interop_stripAccentsUtf32", CallingConvention = CallingConvention.Cdecl)]
        static ConvertUtf32Delegate StripAccentsUtf32;

        [NativeLibrary("syralor", EntryPoint = "_interop_GetGlobalWaitingThreadsCount", CallingConvention = CallingConvention.Cdecl)]
        static GetGlobalWaitingThreadsCountDelegate GetGlobalWaitingThreadsCount;
        [NativeLibrary("syralor", EntryPoint = "_interop_SetLoggingFolder", CallingConvention = CallingConvention.Cdecl)]
        static OpenDataFolder SetLoggingFolder;

        [NativeLibrary("syralor", EntryPoint = "_interop_DeleteHBITMAP", CallingConvention = CallingConvention.Cdecl)]
        static BitmapHandleDelegate DeleteHBITMAP;
        [NativeLibrary("syralor", EntryPoint = "_interop_Blit", CallingConvention = CallingConvention.Cdecl)]
        static BlitDelegate Blit;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorCreateIndexDirect", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorCreateIndexDirectDelegate SyraLorCreateIndexDirect;
        [NativeLibrary("syralor", EntryPoint = "_interop_BuildStreetsIndex", CallingConvention = CallingConvention.Cdecl)]
        static BuildStreetsIndexDelegate BuildStreetsIndex;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetAllocatorInformation", CallingConvention = CallingConvention.Cdecl)]
        static GetAllocatorInformationDelegate GetAllocatorInformation;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetTrackedAllocs", CallingConvention = CallingConvention.Cdecl)]
        static GetTrackedAllocsDelegate GetTrackedAllocs;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetLinkExtraData", CallingConvention = CallingConvention.Cdecl)]
        static GetLinkExtraData3 GetLinkExtraData;

        [NativeLibrary("syralor", EntryPoint = "_interop_LoadPng", CallingConvention = CallingConvention.Cdecl)]
        static GetBitmapDimensions LoadPng;
        [NativeLibrary("syralor", EntryPoint = "_interop_InflatePngGdi", CallingConvention = CallingConvention.Cdecl)]
        static InflatePngGdiDelegate InflatePngGdi;
        [NativeLibrary("syralor", EntryPoint = "_interop_InflatePngRaw", CallingConvention = CallingConvention.Cdecl)]
        static InflatePngRawDelegate InflatePngRaw;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Util_SanityCheckStructUnpacking", CallingConvention = CallingConvention.Cdecl)]
        static CreateNativeContext SyraLorUtilSanityCheckStructUnpacking;

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateNameInformation", CallingConvention = CallingConvention.Cdecl)]
        static CreateNameInformationDelegate CreateNameInformation;
        /// <summary>
        /// CreateNameInformation, DeleteNameInformation and GetMoreNameInformation form one group.
        /// Keep their handle types consistent.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_DeleteNameInformation", CallingConvention = CallingConvention.Cdecl)]
        static DeleteNameInformationDelegate DeleteNameInformation;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetMoreNameInformation", CallingConvention = CallingConvention.Cdecl)]
        static GetMoreNameInformationDelegate GetMoreNameInformation;

        [NativeLibrary("syralor", EntryPoint = "_interop_GetNormalizedString", CallingConvention = CallingConvention.Cdecl)]
        static GetNormalizedStringDelegate GetNormalizedString;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetNormalizedStringSet", CallingConvention = CallingConvention.Cdecl)]
        static ConvertFileString GetNormalizedStringSet;

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateWordLevenshtein", CallingConvention = CallingConvention.Cdecl)]
        static CreateWordLevenshteinDelegate CreateWordLevenshtein;
        [NativeLibrary("syralor", EntryPoint = "_interop_WordLevenshteinGetDistance", CallingConvention = CallingConvention.Cdecl)]
        static MatchWordDistance WordLevenshteinGetDistance;
        /// <summary>
        /// This entry is the partner of CreateWordLevenshtein. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_FreeWordLevenshtein", CallingConvention = CallingConvention.Cdecl)]
        static DisposeWordLevenshtein FreeWordLevenshtein;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMInit", CallingConvention = CallingConvention.Cdecl)]
        static ApplyLayerOverlay SyraLorVMInit;
        [NativeLibrary("syralor", EntryPoint = "_interop_SetBufferedReadsDisabled", CallingConvention = CallingConvention.Cdecl)]
        static SetBufferedReadsDisabledDelegate SetBufferedReadsDisabled;
        /// <summary>
        /// The GBFS settings entries use longer export names, prefixed
        /// "_interop_SyraLor_Filesystem_", unlike the GBFS_ entries above. Copy the exact string
        /// when adding a neighbour.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Filesystem_GBFS_SetDecompressionCacheSize", CallingConvention = CallingConvention.Cdecl)]
        static AllocateDelegate GBFSSetDecompressionCacheSize;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Filesystem_GBFS_EnableProfiling", CallingConvention = CallingConvention.Cdecl)]
        static GBFSEnableProfilingDelegate GBFSEnableProfiling;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Filesystem_GBFS_Decompress", CallingConvention = CallingConvention.Cdecl)]
        static CopyStringDelegate GBFSDecompress;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCorrectedLocationPoints", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetCorrectedLocationPointsDelegate SyraLorGetCorrectedLocationPoints;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_Utils_GetDistanceToStreet", CallingConvention = CallingConvention.Cdecl)]
        static FindClosestLink ReverseGeoCoderUtilsGetDistanceToStreet;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetDistanceToLinkWithNumber", CallingConvention = CallingConvention.Cdecl)]
        static FindLinkWithStreetNumberInvoker SyraLorGetDistanceToLinkWithNumber;

        /// <summary>
        /// This is the last binding in the table. A new entry needs the same library name and
        /// calling convention as the others, unless the native export differs.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Util_GetXXHash64Value", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorUtilGetXXHash64ValueDelegate SyraLorUtilGetXXHash64Value;
    }
}
