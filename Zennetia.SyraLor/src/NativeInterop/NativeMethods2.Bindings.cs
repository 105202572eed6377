/*
 * Declares the bindings for the syralor module as private static delegate fields of the internal
 * partial class NativeMethods2, one field per export. Each field carries a NativeLibrary attribute
 * holding the module name, the exact export symbol and the Cdecl convention, while the class
 * itself carries BindNativeMethods. The fields have no initializer, so each starts out null. Being
 * private and static, each binding is shared by every caller inside NativeMethods2, and nothing
 * outside the class can reach it. Blank lines group related exports, but any order between calls,
 * such as create before dispose, is kept by the calling code and not by these declarations.
 */
#pragma warning disable 1591

namespace NativeInterop
{
    using System.Runtime.InteropServices;

    [BindNativeMethods]
    internal partial class NativeMethods2
    {
        /// <summary>
        /// A static delegate field with no initializer is null until something assigns it, so
        /// calling this binding before then throws NullReferenceException instead of reaching
        /// native code.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_FreeErrorMessage", CallingConvention = CallingConvention.Cdecl)]
        static FreeErrorMessageDelegate freeErrorMessage;

        /// <summary>
        /// The delegate type name NativeVoidAction has no link to the export's name, so read that
        /// type's declaration for the call's shape rather than inferring it from the symbol text.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_RethrowStartupError", CallingConvention = CallingConvention.Cdecl)]
        static NativeVoidAction rethrowStartupError;
        /// <summary>
        /// The native library is named "syralor" on every entry. Changing it on one entry alone
        /// would make that one field resolve against a different module from the rest.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_Allocator_Alloc", CallingConvention = CallingConvention.Cdecl)]
        static AllocateArray allocatorAlloc;

        /// <summary>
        /// Cdecl means the caller removes the arguments from the stack after the call. In a 32-bit
        /// process a convention that does not match the export leaves the stack misaligned, and
        /// later calls fail unpredictably. On x64 the setting has no effect, so such a mismatch may
        /// surface only in 32-bit processes.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCityState", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetCityStateDelegate syraLorGetCityState;
        /// <summary>
        /// The field name, the delegate type name and the EntryPoint text are three separate names.
        /// Renaming the field does not change the text in the attribute, while editing EntryPoint
        /// points the field at a different symbol.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetFullPostcode", CallingConvention = CallingConvention.Cdecl)]
        static FormatStreetDelegate syraLorGetFullPostcode;
        /// <summary>
        /// Export names are matched as exact text, casing included. A single changed letter in a
        /// long symbol like this one names a different export, or none at all.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetSuffixFromPartialSuffix", CallingConvention = CallingConvention.Cdecl)]
        static CompleteStreetSuffix syraLorGetSuffixFromPartialSuffix;
        /// <summary>
        /// Unlike most exports here, this symbol has a lower-case letter right after the prefix, as
        /// in _interop_searchStreets. Keep that casing when editing it.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_searchStreets", CallingConvention = CallingConvention.Cdecl)]
        static SearchStreetByParams searchStreets;
        /// <summary>
        /// This entry is declared as the partner of searchStreets. When a signature changes on one
        /// side, check the other so the two stay in step.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_searchStreetsCleanup", CallingConvention = CallingConvention.Cdecl)]
        static SearchStreetWithParams searchStreetsCleanup;
        /// <summary>
        /// Static fields without initializers play no part in type-initialization order. Moving
        /// this declaration elsewhere in the class therefore changes nothing the language defines.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetFullPostcodesOnStreet", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetFullPostcodesOnStreetDelegate syraLorGetFullPostcodesOnStreet;

        /// <summary>
        /// The field is static rather than per instance, so one binding serves every caller.
        /// Assigning a new delegate to it changes what all of them call from then on.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorSetDrivingSide", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorSetDrivingSideDelegate syraLorSetDrivingSide;

        /// <summary>
        /// No two fields here share a delegate type. Editing CreatePostcodeReaderDelegate therefore
        /// changes this binding alone and leaves the matching dispose entry's type as it is.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_CreatePostcodeReader", CallingConvention = CallingConvention.Cdecl)]
        static CreatePostcodeReaderDelegate createPostcodeReader;
        /// <summary>
        /// This entry is paired with createPostcodeReader. Its signature should be changed together
        /// with the create call it partners.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_DisposePostcodeReader", CallingConvention = CallingConvention.Cdecl)]
        static DestroyReaderDelegate disposePostcodeReader;
        /// <summary>
        /// The symbol spells Fakezips with a lower-case z, while syraLorGetCountryForFakeZip
        /// further down uses FakeZip. Each string must match its own export, so do not bring them
        /// to one spelling.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_PostcodeReaderGetFakezipsFromPrefix", CallingConvention = CallingConvention.Cdecl)]
        static PostcodeLookupDelegate postcodeReaderGetFakezipsFromPrefix;
        /// <summary>
        /// The attributes carry only a module, a symbol and a convention, with no group or order.
        /// The blank-line grouping of the postcode reader entries is the only record here of which
        /// exports belong together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_PostcodeReaderGetCentroidOfPostcode", CallingConvention = CallingConvention.Cdecl)]
        static LookupPostcodeLocation postcodeReaderGetCentroidOfPostcode;

        /// <summary>
        /// String and path arguments are marshalled according to the parameter declarations and
        /// attributes on the delegate type, here OpenPathDelegate. Changing the text encoding means
        /// editing that type, not this field.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SetSyraLorNetPath", CallingConvention = CallingConvention.Cdecl)]
        static OpenPathDelegate setSyraLorNetPath;

        /// <summary>
        /// The delegate's return type decides how the native result is read back. For example, a
        /// bool return is marshalled by default as a 4-byte value, so the declared type has to
        /// match the width the export really returns.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFileContains", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorFileContainsDelegate syraLorFileContains;
        /// <summary>
        /// This symbol is spelled SyraLorCleanUp with a capital U, while the query cleanup below is
        /// SyraLorCleanupQueryStreets with a lower-case u. Copy each string exactly as written,
        /// since a change of case names a different symbol.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorCleanUp", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorCleanUpDelegate syraLorCleanUp;
        /// <summary>
        /// syraLorFailHandler binds its own export and type, separate from the error-message
        /// entries at the top. These are different symbols, so the two are not interchangeable.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFailHandler", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorFailHandlerDelegate syraLorFailHandler;

        /// <summary>
        /// Field names lower-case only the first letter of the export's name, while EntryPoint
        /// keeps the export's own casing. So syraLorGetCrossStreet binds to
        /// _interop_SyraLorGetCrossStreet.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCrossStreet", CallingConvention = CallingConvention.Cdecl)]
        static CrossStreetDelegate syraLorGetCrossStreet;
        /// <summary>
        /// The export name contains the word Interop after the _interop_ prefix, so the symbol
        /// carries the word twice. That repetition is part of the exact symbol and must stay.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GetPointAddressListInterop", CallingConvention = CallingConvention.Cdecl)]
        static AllocateCountryLink getPointAddressListInterop;
        /// <summary>
        /// The reverse geocoder exports join their segments with underscores, as in
        /// SyraLor_ReverseGeoCoder_Rgc, unlike the run-together SyraLorGet names. The field name
        /// drops the underscores, which gives syraLorReverseGeoCoderRgc.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_Rgc", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorReverseGeoCoderRgcDelegate syraLorReverseGeoCoderRgc;
        /// <summary>
        /// The Rgc and RgcFull entries both have syraLorReverseGeoCoderCleanup declared beside
        /// them. Keep their signatures consistent when either changes.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_RgcFull", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorReverseGeoCoderRgcFullDelegate syraLorReverseGeoCoderRgcFull;
        /// <summary>
        /// This cleanup is bound to its own symbol with AddressAction as its type. It is separate
        /// from syraLorCleanUp, the query cleanup and the address-range cleanup, so these are not
        /// interchangeable.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_Cleanup", CallingConvention = CallingConvention.Cdecl)]
        static AddressAction syraLorReverseGeoCoderCleanup;
        /// <summary>
        /// The two speed limit entries bind distinct exports with distinct types, GetLinkSpeedLimit
        /// and GetHeadingSpeedLimit. A call site written against one type will not compile against
        /// the other unless the signatures happen to match.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GetSpeedLimitFromLink", CallingConvention = CallingConvention.Cdecl)]
        static GetLinkSpeedLimit getSpeedLimitFromLink;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetSpeedLimit", CallingConvention = CallingConvention.Cdecl)]
        static GetHeadingSpeedLimit getSpeedLimit;
        /// <summary>
        /// If SyraLorBuildLinkDelegate passes or returns a native pointer, that value needs IntPtr
        /// so its width follows the process: 4 bytes in a 32-bit process and 8 in a 64-bit one. A
        /// fixed int would cut a 64-bit pointer in half.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorBuildLink", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorBuildLinkDelegate syraLorBuildLink;
        /// <summary>
        /// This entry is the partner of syraLorBuildLink. Any change to one should be checked
        /// against the other.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorUnrefLink", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorUnrefLinkDelegate syraLorUnrefLink;
        /// <summary>
        /// FakeZip here has a capital Z, unlike the Fakezips spelling in the postcode reader entry
        /// above. Both strings are exact and independent of each other.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCountryForFakeZip", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetCountryForFakeZipDelegate syraLorGetCountryForFakeZip;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupString", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupStringDelegate syraLorLookupString;

        /// <summary>
        /// The lookup and query entries that follow sit several declarations away from their
        /// cleanup and free exports. Position in the file sets no order between the calls.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupStreet", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupStreetDelegate syraLorLookupStreet;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryStreets", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryStreetsDelegate syraLorQueryStreets;
        /// <summary>
        /// syraLorQueryStreetsAtPoints is typed CreateRoadFromPoints, a name that does not echo its
        /// export. Read that type for the parameter layout instead of going by the symbol.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryStreetsAtPoints", CallingConvention = CallingConvention.Cdecl)]
        static CreateRoadFromPoints syraLorQueryStreetsAtPoints;
        /// <summary>
        /// syraLorQueryStreets and syraLorQueryStreetsAtPoints both have this cleanup entry
        /// declared after them. Its delegate type must keep accepting what they hand back.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorCleanupQueryStreets", CallingConvention = CallingConvention.Cdecl)]
        static FreeRoadDelegate syraLorCleanupQueryStreets;
        /// <summary>
        /// Nothing in these declarations ties a call to syraLorNextStreet to an earlier query. Any
        /// required order between the query, next and cleanup exports is kept by the code that
        /// calls them.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorNextStreet", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorNextStreetDelegate syraLorNextStreet;
        /// <summary>
        /// Three separate free exports follow the street, street-points and link-ends lookups,
        /// typed FreeNativeMemory, FreeNativeBlock and FreeNativeHandle. They are bound to
        /// different symbols, so none of them is a substitute for another.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeStreetResult", CallingConvention = CallingConvention.Cdecl)]
        static FreeNativeMemory syraLorFreeStreetResult;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLinks", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLinksDelegate syraLorQueryLinks;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupStreetPoints", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupStreetPointsDelegate syraLorLookupStreetPoints;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeStreetPointsResult", CallingConvention = CallingConvention.Cdecl)]
        static FreeNativeBlock syraLorFreeStreetPointsResult;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorLookupLinkEnds", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorLookupLinkEndsDelegate syraLorLookupLinkEnds;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeLinkEndsResult", CallingConvention = CallingConvention.Cdecl)]
        static FreeNativeHandle syraLorFreeLinkEndsResult;
        /// <summary>
        /// syraLorEndQuery is declared among the query entries that follow. Keep its delegate type
        /// in line with whatever those queries hand back.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorEndQuery", CallingConvention = CallingConvention.Cdecl)]
        static CloseQueryDelegate syraLorEndQuery;
        /// <summary>
        /// The query entries from here through syraLorQueryLabels repeat Polygons, Lines and Points
        /// in plain, Nearest and Custom…Offsets forms. Their symbols differ only in those words, so
        /// a slip in one word still binds the field to an existing sibling export.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPolygons", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPolygonsDelegate syraLorQueryPolygons;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLines", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLinesDelegate syraLorQueryLines;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPoints", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointsDelegate syraLorQueryPoints;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPointAddresses", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointAddressesDelegate syraLorQueryPointAddresses;
        /// <summary>
        /// PointAddresses and PointAddressesDisplay differ only by the Display ending. Binding the
        /// wrong one still resolves to a real export, so such a slip cannot be seen in this file.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPointAddressesDisplay", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointAddressesDisplayDelegate syraLorQueryPointAddressesDisplay;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPolygonsNearest", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPolygonsNearestDelegate syraLorQueryPolygonsNearest;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLinesNearest", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLinesNearestDelegate syraLorQueryLinesNearest;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryPointsNearest", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryPointsNearestDelegate syraLorQueryPointsNearest;
        /// <summary>
        /// The Custom…Offsets exports put Custom before the geometry word and Offsets after it,
        /// while the Nearest forms put Nearest last. Follow each pattern exactly when adding a
        /// neighbour.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryCustomPolygonsOffsets", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryCustomPolygonsOffsetsDelegate syraLorQueryCustomPolygonsOffsets;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryCustomLinesOffsets", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryCustomLinesOffsetsDelegate syraLorQueryCustomLinesOffsets;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryCustomPointsOffsets", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryCustomPointsOffsetsDelegate syraLorQueryCustomPointsOffsets;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryRampEnds", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryRampEndsDelegate syraLorQueryRampEnds;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryConstraintsAtPoint", CallingConvention = CallingConvention.Cdecl)]
        static BeginConstraintQuery syraLorQueryConstraintsAtPoint;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryLabels", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorQueryLabelsDelegate syraLorQueryLabels;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorParseRegionalSpeedProfile", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorParseRegionalSpeedProfileDelegate syraLorParseRegionalSpeedProfile;
        /// <summary>
        /// This entry is the partner of syraLorParseRegionalSpeedProfile. Change the two signatures
        /// together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorFreeRegionalSpeedProfile", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorFreeRegionalSpeedProfileDelegate syraLorFreeRegionalSpeedProfile;

        /// <summary>
        /// No release entry is declared beside the string helpers from here to gbToStringPointer;
        /// the doc comments mark pairs only for other groups in the file.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorSoundEx", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorSoundExDelegate syraLorSoundEx;
        /// <summary>
        /// sixBitEncode and sixBitDecode are typed ParseHexInput and FormatUlongToString. Go by
        /// those types' declarations, not by any of these names, for what each call passes and
        /// returns.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SixBitEncode", CallingConvention = CallingConvention.Cdecl)]
        static ParseHexInput sixBitEncode;
        [NativeLibrary("syralor", EntryPoint = "_interop_SixBitDecode", CallingConvention = CallingConvention.Cdecl)]
        static FormatUlongToString sixBitDecode;
        /// <summary>
        /// If CompareUtf8Strings takes managed string parameters, their marshalling is set on that
        /// type. The default string marshalling for delegates uses the ANSI code page on Windows
        /// rather than UTF-8, so any UTF-8 handling has to be declared explicitly there.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_NormalizedStrcmp", CallingConvention = CallingConvention.Cdecl)]
        static CompareUtf8Strings normalizedStrcmp;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorHashString", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorHashStringDelegate syraLorHashString;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorRegexMatch", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorRegexMatchDelegate syraLorRegexMatch;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBToStringPointer", CallingConvention = CallingConvention.Cdecl)]
        static GBToStringPointerDelegate gbToStringPointer;

        /// <summary>
        /// The three gpc exports use lower-case words joined by underscores, unlike the Pascal-case
        /// exports elsewhere. gpcPolygonClipThread and gpcPolygonClip differ in their symbols only
        /// by the _thread ending.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_gpc_polygon_clip_thread", CallingConvention = CallingConvention.Cdecl)]
        static ExecutePolygonClip gpcPolygonClipThread;
        [NativeLibrary("syralor", EntryPoint = "_interop_gpc_polygon_clip", CallingConvention = CallingConvention.Cdecl)]
        static GpcPolygonClipDelegate gpcPolygonClip;
        /// <summary>
        /// gpcFreePolygon binds its own export with GpcFreePolygonDelegate, separate from every
        /// other free, cleanup and delete entry in this class.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_gpc_free_polygon", CallingConvention = CallingConvention.Cdecl)]
        static GpcFreePolygonDelegate gpcFreePolygon;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBTo8Bpp", CallingConvention = CallingConvention.Cdecl)]
        static CompressImageBits gbTo8Bpp;
        /// <summary>
        /// This entry is the partner of gbTo8Bpp. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBDeleteBitmap8Bpp", CallingConvention = CallingConvention.Cdecl)]
        static GBDeleteBitmap8BppDelegate gbDeleteBitmap8Bpp;
        /// <summary>
        /// LatLontoXY writes "to" with a lower-case t, while LatLonDegreesToXY uses ToXY. Each
        /// string matches its own export, so they must not be made consistent with each other.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_LatLontoXY", CallingConvention = CallingConvention.Cdecl)]
        static LatLontoXYDelegate latLontoXY;
        [NativeLibrary("syralor", EntryPoint = "_interop_LatLonDegreesToXY", CallingConvention = CallingConvention.Cdecl)]
        static LatLonDegreesToXYDelegate latLonDegreesToXY;
        /// <summary>
        /// Field names turn the GB prefix into gb while the exports keep GB. The pager cache export
        /// below is spelled GbPager, so the prefix's casing differs even among exports.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBMaskTry", CallingConvention = CallingConvention.Cdecl)]
        static ApplyMaskRotation gbMaskTry;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBMaskPlace", CallingConvention = CallingConvention.Cdecl)]
        static ApplyMaskFill gbMaskPlace;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBCreateMask", CallingConvention = CallingConvention.Cdecl)]
        static CreateTileAtPoint gbCreateMask;
        /// <summary>
        /// gbCreateMask, gbDestroyMask and gbResetMask form one group. Reset and destroy are
        /// separate entries, so they should not be treated as interchangeable.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBDestroyMask", CallingConvention = CallingConvention.Cdecl)]
        static GBDestroyMaskDelegate gbDestroyMask;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBResetMask", CallingConvention = CallingConvention.Cdecl)]
        static GBResetMaskDelegate gbResetMask;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBCreateAuxiliaryMapper", CallingConvention = CallingConvention.Cdecl)]
        static CreateMapperData gbCreateAuxiliaryMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBGetAuxStreetLayer", CallingConvention = CallingConvention.Cdecl)]
        static GBGetAuxStreetLayerDelegate gbGetAuxStreetLayer;
        /// <summary>
        /// Four mapper release exports follow: GBFreeMapper, GBFreeUp, GBFreeVectorMapper and
        /// GBFreeUpVectorMapper. Each has its own symbol and type, so the vector forms are not
        /// aliases of the plain ones.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeMapper", CallingConvention = CallingConvention.Cdecl)]
        static DisposeMapper gbFreeMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeUp", CallingConvention = CallingConvention.Cdecl)]
        static GBFreeUpDelegate gbFreeUp;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeVectorMapper", CallingConvention = CallingConvention.Cdecl)]
        static DisposeMapDelegate gbFreeVectorMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFreeUpVectorMapper", CallingConvention = CallingConvention.Cdecl)]
        static FreeMapUpDelegate gbFreeUpVectorMapper;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBDoBlt", CallingConvention = CallingConvention.Cdecl)]
        static GBDoBltDelegate gbDoBlt;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMCreate", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorVMCreateDelegate syraLorVMCreate;
        /// <summary>
        /// This entry is the partner of syraLorVMCreate. syraLorVMInit is declared further down.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMDestroy", CallingConvention = CallingConvention.Cdecl)]
        static DestroyVmDelegate syraLorVMDestroy;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMGetTimeMeasurements", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorVMGetTimeMeasurementsDelegate syraLorVMGetTimeMeasurements;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorWarningCount", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorWarningCountDelegate syraLorWarningCount;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetWarnings", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetWarningsDelegate syraLorGetWarnings;
        /// <summary>
        /// setGetPostcodeSplitterFunction is typed ForEachFeatureDelegate. If that type takes a
        /// managed callback, the delegate passed to native code must be kept referenced for as long
        /// as native code may call it.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SetGetPostcodeSplitterFunction", CallingConvention = CallingConvention.Cdecl)]
        static ForEachFeatureDelegate setGetPostcodeSplitterFunction;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Open", CallingConvention = CallingConvention.Cdecl)]
        static GBFSOpenDelegate gbfsOpen;
        /// <summary>
        /// gbfsOpen, Close, Read, Seek and Tell are separate exports bound to separate delegate
        /// types. Keep the handle parameter type consistent across all five.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Close", CallingConvention = CallingConvention.Cdecl)]
        static CloseFileHandle gbfsClose;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Read", CallingConvention = CallingConvention.Cdecl)]
        static GBFSReadDelegate gbfsRead;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Seek", CallingConvention = CallingConvention.Cdecl)]
        static GBFSSeekDelegate gbfsSeek;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_Tell", CallingConvention = CallingConvention.Cdecl)]
        static GBFSTellDelegate gbfsTell;
        [NativeLibrary("syralor", EntryPoint = "_interop_GBFS_FileExists", CallingConvention = CallingConvention.Cdecl)]
        static GBFSFileExistsDelegate gbfsFileExists;

        /// <summary>
        /// The PointAddressBinary exports put an underscore after the group name. Removing it and
        /// lower-casing the first letter turns PointAddressBinary_GetHeader into the field name
        /// pointAddressBinaryGetHeader.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetHeader", CallingConvention = CallingConvention.Cdecl)]
        static AllocateFromAllocator pointAddressBinaryGetHeader;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetLinkRecord", CallingConvention = CallingConvention.Cdecl)]
        static AllocateLinkBuffer pointAddressBinaryGetLinkRecord;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetLinkIds", CallingConvention = CallingConvention.Cdecl)]
        static PointAddressBinaryGetLinkIdsDelegate pointAddressBinaryGetLinkIds;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_GetAddressTrieLevel", CallingConvention = CallingConvention.Cdecl)]
        static PointAddressBinaryGetAddressTrieLevelDelegate pointAddressBinaryGetAddressTrieLevel;
        [NativeLibrary("syralor", EntryPoint = "_interop_PointAddressBinary_IsPossibleStreetNumber", CallingConvention = CallingConvention.Cdecl)]
        static FindStreetNumberDelegate pointAddressBinaryIsPossibleStreetNumber;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetVersion", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetVersionDelegate syraLorGetVersion;

        /// <summary>
        /// If InitLogFunctionDelegate or RegisterStackExtractorDelegate takes a managed callback,
        /// that callback must be held in a live reference while native code may invoke it. A
        /// delegate reclaimed by the garbage collector leaves native code calling freed memory.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_InitLogFunction", CallingConvention = CallingConvention.Cdecl)]
        static InitLogFunctionDelegate initLogFunction;
        [NativeLibrary("syralor", EntryPoint = "_interop_RegisterStackExtractor", CallingConvention = CallingConvention.Cdecl)]
        static RegisterStackExtractorDelegate registerStackExtractor;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryAddressRanges", CallingConvention = CallingConvention.Cdecl)]
        static CreateStreetHandle syraLorQueryAddressRanges;
        /// <summary>
        /// This entry is the partner of syraLorQueryAddressRanges. Change the two signatures
        /// together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorQueryAddressRangesCleanup", CallingConvention = CallingConvention.Cdecl)]
        static AddressRangeDelegate syraLorQueryAddressRangesCleanup;
        /// <summary>
        /// GetOffsetSeconds has no SyraLor prefix in its export, while the time zone details entry
        /// beside it keeps one. Both forms exist in this class, and each string must be copied
        /// exactly as written.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GetOffsetSeconds", CallingConvention = CallingConvention.Cdecl)]
        static ConvertTimeZoneTime getOffsetSeconds;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorTimeZoneGetTimeZoneDetails", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorTimeZoneGetTimeZoneDetailsDelegate syraLorTimeZoneGetTimeZoneDetails;

        [NativeLibrary("syralor", EntryPoint = "_interop_MakeNativeLineRenderer", CallingConvention = CallingConvention.Cdecl)]
        static DrawArrowDelegate makeNativeLineRenderer;
        /// <summary>
        /// This entry is the partner of makeNativeLineRenderer. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_DeleteNativeLineRenderer", CallingConvention = CallingConvention.Cdecl)]
        static DeleteNativeLineRendererDelegate deleteNativeLineRenderer;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetStreetBasenames", CallingConvention = CallingConvention.Cdecl)]
        static FeatureNamesDelegate getStreetBasenames;

        [NativeLibrary("syralor", EntryPoint = "_interop_EnableFilePageCache", CallingConvention = CallingConvention.Cdecl)]
        static EnableFilePageCacheDelegate enableFilePageCache;
        [NativeLibrary("syralor", EntryPoint = "_interop_PageCache_RecreateStaticStreetPageCache", CallingConvention = CallingConvention.Cdecl)]
        static ErrorOnlyDelegate pageCacheRecreateStaticStreetPageCache;
        [NativeLibrary("syralor", EntryPoint = "_interop_GbPager_DestroyPagerCache", CallingConvention = CallingConvention.Cdecl)]
        static GbPagerDestroyPagerCacheDelegate gbPagerDestroyPagerCache;

        [NativeLibrary("syralor", EntryPoint = "_interop_OpenBKTree", CallingConvention = CallingConvention.Cdecl)]
        static OpenBKTreeDelegate openBKTree;
        /// <summary>
        /// queryBKTree is typed BKTreeInsertDelegate and getBKResultIterator is typed
        /// BKTreeDelegate. In this group, check each field's type by its declaration before
        /// calling, since the type names do not track the exports.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_QueryBKTree", CallingConvention = CallingConvention.Cdecl)]
        static BKTreeInsertDelegate queryBKTree;
        /// <summary>
        /// The BK-tree group has its own open, query, iterate and free entries, with closeBKTree
        /// and freeBKResultIterator as separate exports. Both must stay bound to their own symbols.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_CloseBKTree", CallingConvention = CallingConvention.Cdecl)]
        static CloseBKTreeDelegate closeBKTree;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetBKResultIterator", CallingConvention = CallingConvention.Cdecl)]
        static BKTreeDelegate getBKResultIterator;
        [NativeLibrary("syralor", EntryPoint = "_interop_BKResultIteratorMoveNext", CallingConvention = CallingConvention.Cdecl)]
        static BKResultIteratorMoveNextDelegate bkResultIteratorMoveNext;
        [NativeLibrary("syralor", EntryPoint = "_interop_BKResultGetResult", CallingConvention = CallingConvention.Cdecl)]
        static BKResultGetResultDelegate bkResultGetResult;
        [NativeLibrary("syralor", EntryPoint = "_interop_BKResultGetResultItems", CallingConvention = CallingConvention.Cdecl)]
        static BKResultGetResultItemsDelegate bkResultGetResultItems;
        /// <summary>
        /// This entry is the partner of getBKResultIterator. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_FreeBKResultIterator", CallingConvention = CallingConvention.Cdecl)]
        static DisposeBkTreeIterator freeBKResultIterator;

        [NativeLibrary("syralor", EntryPoint = "_interop_DdgcSplitChars", CallingConvention = CallingConvention.Cdecl)]
        static DdgcSplitCharsDelegate ddgcSplitChars;
        /// <summary>
        /// stripAccentsUtf32 starts with a lower-case s in its export, as searchStreets does. Here
        /// the field name and the symbol share the case of their first letter.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_stripAccentsUtf32", CallingConvention = CallingConvention.Cdecl)]
        static ConvertUtf32Delegate stripAccentsUtf32;

        [NativeLibrary("syralor", EntryPoint = "_interop_GetGlobalWaitingThreadsCount", CallingConvention = CallingConvention.Cdecl)]
        static GetGlobalWaitingThreadsCountDelegate getGlobalWaitingThreadsCount;
        [NativeLibrary("syralor", EntryPoint = "_interop_SetLoggingFolder", CallingConvention = CallingConvention.Cdecl)]
        static OpenDataFolder setLoggingFolder;

        /// <summary>
        /// deleteHBITMAP keeps HBITMAP in capitals in both the field name and the export, unlike
        /// the gb, gbfs and bk fields, which lower-case their leading letters.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_DeleteHBITMAP", CallingConvention = CallingConvention.Cdecl)]
        static BitmapHandleDelegate deleteHBITMAP;
        [NativeLibrary("syralor", EntryPoint = "_interop_Blit", CallingConvention = CallingConvention.Cdecl)]
        static BlitDelegate blit;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorCreateIndexDirect", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorCreateIndexDirectDelegate syraLorCreateIndexDirect;
        [NativeLibrary("syralor", EntryPoint = "_interop_BuildStreetsIndex", CallingConvention = CallingConvention.Cdecl)]
        static BuildStreetsIndexDelegate buildStreetsIndex;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetAllocatorInformation", CallingConvention = CallingConvention.Cdecl)]
        static GetAllocatorInformationDelegate getAllocatorInformation;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetTrackedAllocs", CallingConvention = CallingConvention.Cdecl)]
        static GetTrackedAllocsDelegate getTrackedAllocs;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetLinkExtraData", CallingConvention = CallingConvention.Cdecl)]
        static GetLinkExtraDataDelegate getLinkExtraData;

        [NativeLibrary("syralor", EntryPoint = "_interop_LoadPng", CallingConvention = CallingConvention.Cdecl)]
        static GetBitmapDimensions loadPng;
        [NativeLibrary("syralor", EntryPoint = "_interop_InflatePngGdi", CallingConvention = CallingConvention.Cdecl)]
        static InflatePngGdiDelegate inflatePngGdi;
        /// <summary>
        /// inflatePngGdi and inflatePngRaw bind exports that differ only in their Gdi and Raw
        /// endings. A one-word slip would bind the other export without any error showing here.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_InflatePngRaw", CallingConvention = CallingConvention.Cdecl)]
        static InflatePngRawDelegate inflatePngRaw;

        /// <summary>
        /// This export and the one at the end of the class share the SyraLor_Util_ segment. Their
        /// field names drop both underscores, giving syraLorUtilSanityCheckStructUnpacking and
        /// syraLorUtilGetXXHash64Value.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Util_SanityCheckStructUnpacking", CallingConvention = CallingConvention.Cdecl)]
        static CreateNativeContext syraLorUtilSanityCheckStructUnpacking;

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateNameInformation", CallingConvention = CallingConvention.Cdecl)]
        static CreateNameInformationDelegate createNameInformation;
        /// <summary>
        /// createNameInformation, deleteNameInformation and getMoreNameInformation form one group.
        /// Keep their handle types consistent.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_DeleteNameInformation", CallingConvention = CallingConvention.Cdecl)]
        static DeleteNameInformationDelegate deleteNameInformation;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetMoreNameInformation", CallingConvention = CallingConvention.Cdecl)]
        static GetMoreNameInformationDelegate getMoreNameInformation;

        [NativeLibrary("syralor", EntryPoint = "_interop_GetNormalizedString", CallingConvention = CallingConvention.Cdecl)]
        static GetNormalizedStringDelegate getNormalizedString;
        [NativeLibrary("syralor", EntryPoint = "_interop_GetNormalizedStringSet", CallingConvention = CallingConvention.Cdecl)]
        static ConvertFileString getNormalizedStringSet;

        [NativeLibrary("syralor", EntryPoint = "_interop_CreateWordLevenshtein", CallingConvention = CallingConvention.Cdecl)]
        static CreateWordLevenshteinDelegate createWordLevenshtein;
        [NativeLibrary("syralor", EntryPoint = "_interop_WordLevenshteinGetDistance", CallingConvention = CallingConvention.Cdecl)]
        static MatchWordDistance wordLevenshteinGetDistance;
        /// <summary>
        /// This entry is the partner of createWordLevenshtein. Change the two signatures together.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_FreeWordLevenshtein", CallingConvention = CallingConvention.Cdecl)]
        static DisposeWordLevenshtein freeWordLevenshtein;

        /// <summary>
        /// syraLorVMInit is declared far below syraLorVMCreate and syraLorVMDestroy. Since none of
        /// these fields has an initializer, that distance sets no order among the three calls; the
        /// calling code keeps it.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorVMInit", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorVMInitDelegate syraLorVMInit;
        [NativeLibrary("syralor", EntryPoint = "_interop_SetBufferedReadsDisabled", CallingConvention = CallingConvention.Cdecl)]
        static SetBufferedReadsDisabledDelegate setBufferedReadsDisabled;
        /// <summary>
        /// The GBFS settings entries use longer export names, prefixed
        /// "_interop_SyraLor_Filesystem_", unlike the GBFS_ entries above. Copy the exact string
        /// when adding a neighbour.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Filesystem_GBFS_SetDecompressionCacheSize", CallingConvention = CallingConvention.Cdecl)]
        static AllocateDelegate gbfsSetDecompressionCacheSize;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Filesystem_GBFS_EnableProfiling", CallingConvention = CallingConvention.Cdecl)]
        static GBFSEnableProfilingDelegate gbfsEnableProfiling;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Filesystem_GBFS_Decompress", CallingConvention = CallingConvention.Cdecl)]
        static CopyStringDelegate gbfsDecompress;

        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetCorrectedLocationPoints", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorGetCorrectedLocationPointsDelegate syraLorGetCorrectedLocationPoints;

        /// <summary>
        /// This field drops the leading SyraLor of its export, which reads
        /// SyraLor_ReverseGeoCoder_Utils_GetDistanceToStreet. The field name is therefore not a
        /// mechanical copy of the symbol.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_ReverseGeoCoder_Utils_GetDistanceToStreet", CallingConvention = CallingConvention.Cdecl)]
        static FindClosestLink reverseGeoCoderUtilsGetDistanceToStreet;
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLorGetDistanceToLinkWithNumber", CallingConvention = CallingConvention.Cdecl)]
        static FindLinkWithStreetNumberInvoker syraLorGetDistanceToLinkWithNumber;

        /// <summary>
        /// A binding added after this one needs the same three attribute values as its neighbours:
        /// the module string, the exact export symbol and Cdecl. It also needs a delegate type
        /// whose signature matches the export.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SyraLor_Util_GetXXHash64Value", CallingConvention = CallingConvention.Cdecl)]
        static SyraLorUtilGetXXHash64ValueDelegate syraLorUtilGetXXHash64Value;
    }
}
