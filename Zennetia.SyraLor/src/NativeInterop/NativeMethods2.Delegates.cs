/*
 * Declares the managed signatures for calling into, or being called from, a native mapping
 * library. The calls cover file reads, spatial queries, name and street search, speed limits,
 * images and masks, a bytecode VM and memory blocks. Every delegate ends with an out error code
 * and an out pointer to an error message, so native failures come back through those two values
 * and not through the return value. Native objects travel as IntPtr or raw pointers, and TypeName
 * attributes record each native type's spelling as text. Pointers of a given native type that one
 * delegate returns are the kind other delegates take, such as file, tree, mask, VM and
 * name-information handles. The unsafe delegates take byte* strings or buffers, so callers must
 * fix that memory in place for the whole call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    internal partial class NativeMethods2
    {
        /// <summary>
        /// The trailing delegateError and delegateErrorMessage pair recurs on every delegate here.
        /// The message comes back as a raw IntPtr, not a string, so the caller has to read the
        /// unmanaged text itself.
        /// </summary>
        private delegate void GBDoBltDelegate([TypeName("HWND")] IntPtr hwnd, [TypeName("gbmap_t*")] IntPtr mapper, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void DeleteNativeLineRendererDelegate([TypeName("NativeLineRenderer*")] IntPtr rend, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// FeatureInfo and LatLon are passed by value, so the native side works on copies. Both
        /// answers come back as out values: the distance as a 64-bit integer and the link as a
        /// 64-bit LINKID.
        /// </summary>
        private delegate void FindClosestLink(Zennetia.SyraLor.FeatureInfo featureInfo, Zennetia.SyraLor.LatLon point, [TypeName("int64")] out long distance, [TypeName("LINKID")] out ulong closestLinkId, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Only the pointer and the byte count cross the boundary, so data must point to writable
        /// memory of at least bytes bytes. The UInt32 return is whatever count native code reports,
        /// and the caller should read that value rather than assume bytes.
        /// </summary>
        private delegate UInt32 GBFSReadDelegate([TypeName("GBFSFileHandle*")] IntPtr file, [TypeName("byte*")] IntPtr data, UInt32 bytes, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes the same GBFSFileHandle pointer as the read and close delegates. The UInt32 result
        /// caps a reported position at 4294967295.
        /// </summary>
        private delegate UInt32 GBFSTellDelegate([TypeName("GBFSFileHandle*")] IntPtr file, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void DeleteNameInformationDelegate([TypeName("NameInformation*")] IntPtr ni, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// road is written as an untyped pointer, and it is the same void* that
        /// SyraLorNextStreetDelegate takes, so a road built here is the input for stepping through
        /// streets. points is a native array whose length is given by numPoints; nothing on the
        /// managed side checks that the two agree.
        /// </summary>
        private unsafe delegate int CreateRoadFromPoints(out void* road, [TypeName("uint_point*")] IntPtr points, int numPoints, int types, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The caller allocates output and passes its capacity in outputLength.
        /// GetNormalizedStringDelegate has the identical shape, so the same buffer handling applies
        /// to both.
        /// </summary>
        private delegate void ConvertFileString(int fileNo, [TypeName("const char*")] IntPtr input, [TypeName("char*")] IntPtr output, uint outputLength, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GBDestroyMaskDelegate([TypeName("Mask*")] IntPtr mask, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes latitude and longitude as doubles, while LatLontoXYDelegate takes the same pair as
        /// uint. Both write a NativePoint and take MapQuery by ref, so native code can write back
        /// into the caller's struct. forReal has no marshalling attribute and uses the runtime's
        /// default bool form, a 4-byte value.
        /// </summary>
        private delegate void LatLonDegreesToXYDelegate([TypeName("POINT_TYPE")] out NativePoint p, double lat, double lon, bool forReal, ref Zennetia.SyraLor.MapQuery info, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// filename is an IntPtr rather than a string, so the caller must produce the unmanaged
        /// text itself and keep it alive for the call. Width, height and the GDI+ bitmap pointer
        /// all come back as separate out values.
        /// </summary>
        private delegate void InflatePngGdiDelegate([TypeName("const char*")] IntPtr filename, out int width, out int height, [TypeName("Gdiplus::GpBitmap*")] out IntPtr bitmap, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int SyraLorGetCountryForFakeZipDelegate(uint fileNo, uint fakeZip, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void CloseFileHandle([TypeName("GBFSFileHandle*")] IntPtr file, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// layerOverlayDel is marshalled as a function pointer. The managed delegate instance must
        /// stay referenced for as long as native code may call it, because the pointer alone does
        /// not keep it from being garbage-collected.
        /// </summary>
        private delegate void SyraLorVMInitDelegate([TypeName("MdlVm*")] IntPtr hVM, int[] values, [MarshalSpec(UnmanagedType.FunctionPtr)] PixelBlendCallback layerOverlayDel, float displayScale, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// forwards is an int flag rather than a bool, and time is a 64-bit OS time. The answer is
        /// split into speed, its unit and its source. GetHeadingSpeedLimit returns the same three
        /// outputs from a location and heading instead of a link number.
        /// </summary>
        private delegate void GetLinkSpeedLimit(Zennetia.SyraLor.FeatureInfo streetOffset, uint linkno, int forwards, Zennetia.SyraLor.Routing.VehicleSpec spec, [TypeName("SyraLor::SpeedLimits::RegionalSpeedLimits*")] IntPtr regionalSpeedLimits, [TypeName("OS_TIME_T")] long time, out double speed, out Zennetia.SyraLor.SpeedUnit units, out Zennetia.SyraLor.Routing.SpeedLimitSource source, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The iterator pointer has the same native type that BKResultIteratorMoveNextDelegate
        /// advances and DisposeBkTreeIterator releases. str is a const UTF-8 pointer into native
        /// memory, returned together with numitems.
        /// </summary>
        private delegate void BKResultGetResultDelegate([TypeName("BKResultIterator*")] IntPtr bktreeiter, [TypeName("const utf8char*")] out IntPtr str, out uint numitems, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// jsonProfile is a raw byte pointer, so the caller must pin the text bytes with fixed for
        /// the call. The opaque IntPtr result is the kind of value
        /// SyraLorFreeRegionalSpeedProfileDelegate takes as void*.
        /// </summary>
        private unsafe delegate IntPtr SyraLorParseRegionalSpeedProfileDelegate([TypeName("const char*")] byte* jsonProfile, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void FreeNativeMemory(IntPtr tofree, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Returns two native pointers, a query handle and a results array of LinkConstraintData
        /// pointers, both written through out parameters.
        /// </summary>
        private delegate void BeginConstraintQuery([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkConstraintData**")] out IntPtr results, Zennetia.SyraLor.LatLon startLoc, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// p is passed by ref, so C# requires it to be assigned before the call, and native code
        /// can write a location back into it.
        /// </summary>
        private delegate void LookupPostcodeLocation([TypeName("PostcodeReader*")] IntPtr pcr, [TypeName("char*")] IntPtr postcode, ref Zennetia.SyraLor.LatLon p, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Shared shape of the nearest-feature queries: out a query handle and a linked list of
        /// native features, read from table with simplification simpMeters around loc. cancelHandle
        /// is typed const int*, so native code only reads the int it points to, and that int must
        /// stay at a fixed address for the whole call.
        /// </summary>
        private unsafe delegate void SyraLorQueryLinesNearestDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, double simpMeters, Zennetia.SyraLor.LatLon loc, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SyraLorSetDrivingSideDelegate(Zennetia.SyraLor.Country country, Zennetia.SyraLor.Navigation.DrivingSide side, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int BuildStreetsIndexDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void LatLontoXYDelegate([TypeName("POINT_TYPE")] out NativePoint p, uint lat, uint lon, bool forReal, ref Zennetia.SyraLor.MapQuery info, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// [In] on a ref struct limits marshalling to the inbound direction, so the caller should
        /// not expect changed polygon fields to be copied back.
        /// </summary>
        private delegate void GpcFreePolygonDelegate([In] ref Zennetia.SyraLor.GpcWrapper.gpc_polygon polygon, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int MatchWordDistance([TypeName("WordLevenshtein*")] IntPtr lev, [TypeName("const char*")] IntPtr test, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// All three structs go by ref: result and extra can receive output, args carries the
        /// request, and the int return comes alongside them.
        /// </summary>
        private delegate int SyraLorReverseGeoCoderRgcFullDelegate(ref Zennetia.SyraLor.GBMarshalHelper.gb_address result, ref Zennetia.SyraLor.GBMarshalHelper.ExtendedAddressInfo extra, ref Zennetia.SyraLor.GBMarshalHelper.ReverseGeocodeInteropArgs args, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr CreateTileAtPoint(int x, int y, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr AllocateFromAllocator([TypeName("Allocator*")] IntPtr alloc, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// bits is an RGBA pixel pointer sized by width and height, for example 256 by 256 gives
        /// 65536 pixels. remap holds remapCount colours. The CompressorHandle written through
        /// result is the value GBDeleteBitmap8BppDelegate takes.
        /// </summary>
        private delegate void CompressImageBits(int width, int height, [TypeName("RGBA*")] IntPtr bits, [TypeName("RGBA*")] IntPtr remap, int remapCount, ref Zennetia.SyraLor.ImageUtils.ImageCompressor.CompressorHandle result, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SyraLorLookupStringDelegate(uint file, uint number, out Zennetia.SyraLor.GBMarshalHelper.gb_string gbstr, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate void ParseHexInput([TypeName("const char*")] byte* input, out ulong output, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void DisposeWordLevenshtein([TypeName("WordLevenshtein*")] IntPtr lev, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// folder is a bare byte pointer, so the caller supplies pinned, encoded path bytes itself.
        /// </summary>
        private unsafe delegate void OpenDataFolder(byte* folder, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Returns one page of link ids from alloc. count gives the entries returned, and
        /// nextPageOffset is the offset to pass as startOffset for the following page.
        /// </summary>
        private delegate IntPtr PointAddressBinaryGetLinkIdsDelegate([TypeName("Allocator*")] IntPtr alloc, uint startOffset, int pageSize, out int count, out uint nextPageOffset, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GetNormalizedStringDelegate(int fileNo, [TypeName("const char*")] IntPtr input, [TypeName("char*")] IntPtr output, uint outputLength, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void FreeNativeBlock(IntPtr tofree, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Carries only the error pair, so it fits any native call that takes no arguments and
        /// returns nothing.
        /// </summary>
        private delegate void NativeVoidAction(out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Same inputs and outputs as SyraLorQueryLinesNearestDelegate, applied to polygons.
        /// </summary>
        private unsafe delegate void SyraLorQueryPolygonsNearestDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, double simpMeters, Zennetia.SyraLor.LatLon loc, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int SyraLorWarningCountDelegate([TypeName("MdlVm*")] IntPtr hVM, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr OpenBKTreeDelegate([TypeName("const char*")] IntPtr filename, int fileNo, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes the same mask and rectangle parameters as ApplyMaskFill but returns an int result,
        /// while ApplyMaskFill returns nothing.
        /// </summary>
        private delegate int ApplyMaskRotation([TypeName("Mask*")] IntPtr masker, int x, int y, int width, int height, int buffer, double angle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GetHeadingSpeedLimit(Zennetia.SyraLor.LatLon location, double heading, Zennetia.SyraLor.Routing.VehicleSpec spec, [TypeName("SyraLor::SpeedLimits::RegionalSpeedLimits*")] IntPtr regionalSpeedLimits, [TypeName("OS_TIME_T")] long time, out double speed, out Zennetia.SyraLor.SpeedUnit units, out Zennetia.SyraLor.Routing.SpeedLimitSource source, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The int result comes from advancing the iterator; BKResultGetResultDelegate reads the
        /// entry it now points at.
        /// </summary>
        private delegate int BKResultIteratorMoveNextDelegate([TypeName("BKResultIterator*")] IntPtr bktreeiter, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void EnableFilePageCacheDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Asks alloc for count elements and returns the block as a bare IntPtr; element size is
        /// fixed on the native side.
        /// </summary>
        private delegate IntPtr AllocateArray([TypeName("Allocator*")] IntPtr allocator, int count, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// MapperFreeUpMode is an enum marshalled as its underlying integer, so its values must
        /// match the native numbering.
        /// </summary>
        private delegate void GBFreeUpDelegate([TypeName("gbmap_t*")] IntPtr mapper, Zennetia.SyraLor.Internal.MapperFreeUpMode freeUpMode, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GetLinkExtraDataDelegate(Zennetia.SyraLor.FeatureInfo streetOffset, uint linkNo, out Zennetia.SyraLor.LinkExtraData extraData, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void FormatUlongToString(ulong input, [TypeName("char*")] IntPtr output, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void DisposeBkTreeIterator([TypeName("BKResultIterator*")] IntPtr bktreeiter, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// CompressorHandle is passed by value here, unlike the by-ref result in CompressImageBits,
        /// so native code receives a copy of the handle struct.
        /// </summary>
        private delegate void GBDeleteBitmap8BppDelegate(Zennetia.SyraLor.ImageUtils.ImageCompressor.CompressorHandle bitmap8bpp, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The stack-extractor callback crosses as a function pointer, and the same lifetime rule
        /// as the VM overlay callback applies: keep the delegate referenced while native code may
        /// invoke it.
        /// </summary>
        private delegate void RegisterStackExtractorDelegate([MarshalSpec(UnmanagedType.FunctionPtr)] Zennetia.SyraLor.GBMarshalHelper.ExtractStackDelegate f, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes the road pointer written by CreateRoadFromPoints and returns a typed gb_street
        /// pointer that callers dereference in unsafe code.
        /// </summary>
        private unsafe delegate Zennetia.SyraLor.GBMarshalHelper.gb_street* SyraLorNextStreetDelegate(void* road, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int GetGlobalWaitingThreadsCountDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr AllocateLinkBuffer([TypeName("Allocator*")] IntPtr alloc, [TypeName("LINKID")] ulong linkId, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int CompareUtf8Strings([TypeName("const utf8char*")] IntPtr strOne, [TypeName("const utf8char*")] IntPtr strTwo, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The callback has no MarshalSpec attribute but is still marshalled as a function pointer
        /// by default, so it must also stay referenced while native code can call it;
        /// GetTrackedAllocsDelegate follows the same pattern.
        /// </summary>
        private delegate void GetAllocatorInformationDelegate(Zennetia.SyraLor.Internal.GetAllocInfoDelegate sendAllocInfo, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// subjectPolygon and clipPolygon are [In] only, while resultPolygon is [In, Out], so it is
        /// copied to native code and back and the clip result reaches the caller's struct.
        /// </summary>
        private delegate void ExecutePolygonClip(int stackSize, [In] Zennetia.SyraLor.GpcWrapper.GpcOperation setOperation, [In] ref Zennetia.SyraLor.GpcWrapper.gpc_polygon subjectPolygon, [In] ref Zennetia.SyraLor.GpcWrapper.gpc_polygon clipPolygon, [In, Out] ref Zennetia.SyraLor.GpcWrapper.gpc_polygon resultPolygon, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// rect goes by ref, so native code gets the address of the caller's Rectangle instead of a
        /// copy; the other rectangle queries pass it the same way.
        /// </summary>
        private unsafe delegate void SyraLorQueryPolygonsDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, double simpMeters, ref Zennetia.SyraLor.Rectangle rect, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void CloseBKTreeDelegate([TypeName("BKTreeAndFile*")] IntPtr bktree, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SyraLorQueryPointAddressesDisplayDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, ref Zennetia.SyraLor.Rectangle rect, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void FreeNativeHandle(IntPtr tofree, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Same by-ref parameter struct as SearchStreetWithParams, but this form returns a uint
        /// result as well.
        /// </summary>
        private delegate uint SearchStreetByParams(ref Zennetia.SyraLor.GBMarshalHelper.gb_searchStreetParams parms, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GetMoreNameInformationDelegate([TypeName("NameInformation*")] IntPtr ni, out Zennetia.SyraLor.GBMarshalHelper.gb_name_info mni, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate int SyraLorRegexMatchDelegate([TypeName("const char*")] byte* pattern, [TypeName("const char*")] byte* text, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr CreateNativeContext(out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Instead of a simplification distance, point queries take maxPop as a uint limit
        /// alongside table and rect.
        /// </summary>
        private unsafe delegate void SyraLorQueryPointsDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, uint maxPop, ref Zennetia.SyraLor.Rectangle rect, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate void SyraLorQueryLinesDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, double simpMeters, ref Zennetia.SyraLor.Rectangle rect, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr AllocateCountryLink([TypeName("Allocator*")] IntPtr allocator, [TypeName("LINKID")] ulong linkId, int country, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr CreateNameInformationDelegate(int fileNo, uint rawOffset, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void InitLogFunctionDelegate([MarshalSpec(UnmanagedType.FunctionPtr)] Zennetia.SyraLor.DebugLog.DebugLogCallback logCb, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Adds maxDistanceMeters to the point query, centred on loc.
        /// </summary>
        private unsafe delegate void SyraLorQueryPointsNearestDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, uint maxPop, double maxDistanceMeters, Zennetia.SyraLor.LatLon loc, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void ApplyMaskFill([TypeName("Mask*")] IntPtr masker, int x, int y, int width, int height, int buffer, double angle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate void SyraLorQueryLabelsDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, double simpMeters, ref Zennetia.SyraLor.Rectangle rect, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr CreateMapperData([TypeName("gbmap_t*")] IntPtr mapperData, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// disposing is a plain bool using default 4-byte marshalling, and it is passed with the
        /// mapper pointer to release.
        /// </summary>
        private delegate void DisposeMapper([TypeName("gbmap_t*")] IntPtr map, bool disposing, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate ushort SyraLorSoundExDelegate([TypeName("const utf8char*")] byte* input, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GetBitmapDimensions([TypeName("const char*")] IntPtr filename, out int width, out int height, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GetTrackedAllocsDelegate(Zennetia.SyraLor.Internal.GetTrackedAllocDelegate trackedAllocDelegate, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The byte array is marshalled as a pointer to its first element and pinned for the call,
        /// but the pointer carries no length, so len is sent separately and should not exceed
        /// bytecodes.Length.
        /// </summary>
        private delegate IntPtr SyraLorVMCreateDelegate(byte[] bytecodes, int len, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// street holds numNames pointers to native strings, and suffixBuffer is caller memory of
        /// suffixBufferSize. isUniqueMatch and matchedNumber are ref, so they must be assigned
        /// before the call and are read back afterwards.
        /// </summary>
        private delegate void CompleteStreetSuffix([TypeName("const char*")] IntPtr prefix, [TypeName("const char*")] IntPtr partialSuffix, [TypeName("const char**")] IntPtr[] street, int numNames, UInt32 fileNo, int country, [TypeName("char *")] IntPtr suffixBuffer, UInt32 suffixBufferSize, ref bool isUniqueMatch, ref int matchedNumber, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// offsets is marshalled as a pointer to its first element and count is its length. count
        /// must not exceed offsets.Length.
        /// </summary>
        private unsafe delegate void SyraLorQueryCustomPolygonsOffsetsDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* table, double simpMeters, UInt32 fileNum, UInt32[] offsets, int count, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr CreateStreetHandle(Zennetia.SyraLor.FeatureInfo street, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The returned pointer array carries no length of its own; SyraLorWarningCountDelegate
        /// takes the same VM handle and returns an int.
        /// </summary>
        private unsafe delegate char** SyraLorGetWarningsDelegate([TypeName("MdlVm*")] IntPtr hVM, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SyraLorFreeRegionalSpeedProfileDelegate([TypeName("void*")] IntPtr nativeProfile, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GBFSEnableProfilingDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The returned pointer is the GBFSFileHandle that the read, tell and close delegates take.
        /// </summary>
        private unsafe delegate IntPtr GBFSOpenDelegate(byte* filename, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr SyraLorVMGetTimeMeasurementsDelegate([TypeName("MdlVm*")] IntPtr hVM, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate UInt32 SyraLorHashStringDelegate([TypeName("const char*")] byte* input, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// timezone goes by ref, and the converted time comes back as a 64-bit OS time in result.
        /// </summary>
        private delegate void ConvertTimeZoneTime(ref Zennetia.SyraLor.TimeZone timezone, [TypeName("OS_TIME_T")] long atTime, [TypeName("OS_TIME_T")] out long result, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SearchStreetWithParams(ref Zennetia.SyraLor.GBMarshalHelper.gb_searchStreetParams parms, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SyraLorQueryRampEndsDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, ref Zennetia.SyraLor.Rectangle rect, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// buffer is caller memory and buffersize is passed by ref, so the caller states the
        /// capacity and native code can write a different size back.
        /// </summary>
        private unsafe delegate void SyraLorQueryLinksDelegate(ref Zennetia.SyraLor.Rectangle rect, void* buffer, ref int buffersize, [TypeName("const int *")] IntPtr cancelHandle, out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);
    }
}
