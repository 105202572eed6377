/*
 * Wraps native library functions as static methods that all follow one guard pattern. The
 * functions cover word-level edit distance, filesystem decompression and buffering settings, VM
 * setup, location correction, distance to a street link and hashing. Each wrapper first rethrows
 * Settings.LoadError if it is set. Otherwise it calls the matching lower-case member with the
 * caller's arguments plus two out slots for an error code and a message pointer. It then passes
 * both to ErrorHandler.ThrowForError and only afterwards returns the native result. The private
 * delegate types describe native signatures, and the word Levenshtein wrappers expect a create,
 * query, free order on one handle.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    internal partial class NativeMethods2
    {
        /// <summary>
        /// Every delegate here except FreeErrorMessageDelegate ends with the same out GBError and
        /// out IntPtr pair, so native failures come back through parameters rather than return
        /// values. The TypeName annotations carry a native type name as a string, while the value
        /// actually marshalled is the managed type written, such as IntPtr.
        /// </summary>
        private delegate IntPtr DrawArrowDelegate(LatLon[] points, int length, int argb, float width, [TypeName("ArrowProperties")] ref NativeArrowProperties arrowProperties, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void CrossStreetDelegate(FeatureInfo street, LatLon intersection, ref FeatureInfo crossStreet, double maxdist, double heading, ref LatLon crossStreetIntersection, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void CloseQueryDelegate([TypeName("QueryHandle*")] IntPtr handle, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void ErrorOnlyDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// This is the one signature without the error pair. It takes only the message pointer, so
        /// it cannot itself report a failure back.
        /// </summary>
        private delegate void FreeErrorMessageDelegate(IntPtr errorMessagePointer);
        private delegate void SyraLorCleanUpDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void SyraLorUtilGetXXHash64ValueDelegate([TypeName("void*")] IntPtr ptr, [TypeName("uint64")] ulong size, [TypeName("uint64")] ulong seed, [TypeName("uint64")] out ulong hashValue, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// The query hands back two separate outputs: a handle and a results pointer. The rectangle
        /// is passed by ref, so the native side reads the caller's struct in place rather than a
        /// copy made for the call.
        /// </summary>
        private delegate void SyraLorQueryPointAddressesDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, ref Rectangle rect, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void SyraLorTimeZoneGetTimeZoneDetailsDelegate(int file_no, int tznum, out Zennetia.SyraLor.TimeZone tzInfo, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr CreateWordLevenshteinDelegate([TypeName("const char*")] IntPtr query, int maxEditDistance, int missingWordCost, int extraWordCost, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// _table is a raw byte pointer, so the caller must pin or otherwise fix the memory for the
        /// duration of the call. The offsets array travels with count as a separate value, because
        /// a marshalled array pointer does not carry its own length.
        /// </summary>
        private unsafe delegate void SyraLorQueryCustomLinesOffsetsDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, uint fileNum, uint[] offsets, int count, [TypeName("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void PointAddressBinaryGetAddressTrieLevelDelegate([TypeName("Allocator*")] IntPtr alloc, uint startOffset, out int valueCount, out int childCount, [TypeName("LINKID*")] out IntPtr values, [TypeName("AddressTrieChild*")] out IntPtr children, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void FeatureNamesDelegate(FeatureInfo fi, ref GBMarshalHelper.Names names, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr GBToStringPointerDelegate([TypeName("gb_string")] GBMarshalHelper.gb_string pointer, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// The road comes back through an out void pointer, and the int return value is separate
        /// from that output.
        /// </summary>
        private unsafe delegate int SyraLorQueryStreetsDelegate(out void* _road, ref Rectangle rect, int types, [TypeName("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate int SyraLorReverseGeoCoderRgcDelegate(ref GBMarshalHelper.gb_address result, LatLon location, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void InflatePngRawDelegate([TypeName("const char*")] IntPtr filename, out int width, out int height, [TypeName("byte*")] out IntPtr bitmap, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// The bool parameter has no MarshalAs attribute, so default interop marshalling treats it
        /// as a four-byte Win32 BOOL rather than a single byte.
        /// </summary>
        private delegate void SetBufferedReadsDisabledDelegate(bool isDisabled, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate int BitmapHandleDelegate([TypeName("HBITMAP")] IntPtr bitmap, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate uint GBFSFileExistsDelegate(byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void ConvertUtf32Delegate([TypeName("uint32*")] IntPtr in_u32str, [TypeName("uint32*")] IntPtr out_u32str, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void GBResetMaskDelegate([TypeName("Mask*")] IntPtr mask, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// The return value is a raw pointer to a native struct, so any managed copy of it must be
        /// read while that native memory is still valid.
        /// </summary>
        private unsafe delegate GBMarshalHelper.NativeLineString* SyraLorLookupLinkEndsDelegate(FeatureInfo linkid, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr DdgcSplitCharsDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr BKTreeDelegate([TypeName("BKTreeAndFile*")] IntPtr bktree, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// result_polygon is marked both In and Out, so its contents are marshalled to native code
        /// and the native changes are copied back. The subject and clip polygons are marked In
        /// only.
        /// </summary>
        private delegate void GpcPolygonClipDelegate([In] GpcWrapper.GpcOperation set_operation, [In] ref GpcWrapper.gpc_polygon subject_polygon, [In] ref GpcWrapper.gpc_polygon clip_polygon, [In][Out] ref GpcWrapper.gpc_polygon result_polygon, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate int GBGetAuxStreetLayerDelegate([TypeName("gbmap_t*")] IntPtr mapper_data, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void BlitDelegate([TypeName("HBITMAP")] IntPtr src, [TypeName("HDC")] IntPtr dst, int width, int height, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void DestroyVmDelegate([TypeName("MdlVm*")] IntPtr hVM, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// This delegate and SyraLorUnrefLinkDelegate take the same UnmanagedStreetLink by ref, so
        /// one struct instance can flow from one call to the other.
        /// </summary>
        private delegate void SyraLorBuildLinkDelegate(FeatureInfo linkid, uint linkno, ref UnmanagedStreetLink result, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// fakezipArraySize is by ref, so the native side can read the caller's value and write a
        /// different one back into the same variable.
        /// </summary>
        private delegate void PostcodeLookupDelegate([TypeName("PostcodeReader*")] IntPtr pcr, [TypeName("char*")] IntPtr prefix, [TypeName("uint*")] IntPtr fakezipArray, ref uint fakezipArraySize, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate int SyraLorGetCorrectedLocationPointsDelegate(FeatureInfo featureInfo, LatLon tentativeLocation, int streetNumber, out LatLon location, out LatLon intersection, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// Byte arrays are blittable, so the marshaller pins them and passes a pointer, which means
        /// bytes the native side writes into dest appear in the managed array.
        /// </summary>
        private delegate void CopyStringDelegate([TypeName("const char*")] byte[] source, [TypeName("char*")] byte[] dest, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate GBMarshalHelper.gb_street* SyraLorLookupStreetDelegate(FeatureInfo linkid, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate uint SyraLorGetVersionDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// sendBackPostCode is a managed delegate marshalled as a function pointer, and native code
        /// can call into managed code through it while this call runs.
        /// </summary>
        private delegate void SyraLorGetFullPostcodesOnStreetDelegate([TypeName("const char*")] IntPtr prefix, [TypeName("const char*")] IntPtr street, int fileNo, int country, GBMarshalHelper.SendBackPostCodeDelegate sendBackPostCode, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void SyraLorFailHandlerDelegate([MarshalSpec(UnmanagedType.FunctionPtr)] GBMarshalHelper.FailDelegate f, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate GBMarshalHelper.gb_streetpoints* SyraLorLookupStreetPointsDelegate(FeatureInfo linkid, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate void OpenPathDelegate(byte* _path, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void BKTreeInsertDelegate([TypeName("BKTreeAndFile*")] IntPtr bktree, [TypeName("const utf8char*")] IntPtr str, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void AddressRangeDelegate([TypeName("AddressRangeInfo*")] IntPtr info, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void SyraLorUnrefLinkDelegate(ref UnmanagedStreetLink result, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void AllocateDelegate(uint size, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void DestroyReaderDelegate([TypeName("PostcodeReader*")] IntPtr victim, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate int FindStreetNumberDelegate([TypeName("Allocator*")] IntPtr alloc, [TypeName("IRepository*")] IntPtr repos, [TypeName("utf8char*")] byte[] streetNumber, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void GbPagerDestroyPagerCacheDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// func is a managed callback passed as a function pointer. If native code keeps it beyond
        /// the call, the caller must hold a reference to the delegate.
        /// </summary>
        private delegate void ForEachFeatureDelegate(PostcodeLookup.NativeLookupCallback func, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate void SyraLorQueryCustomPointsOffsetsDelegate([TypeName("QueryHandle*")] out IntPtr handle, [TypeName("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, uint fileNum, uint[] offsets, int count, [TypeName("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void DisposeMapDelegate([TypeName("gbvectormap_t*")] IntPtr map, bool disposing, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void FreeMapUpDelegate([TypeName("gbvectormap_t*")] IntPtr mapper, MapperFreeUpMode freeUpMode, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void GBFSSeekDelegate([TypeName("GBFSFileHandle*")] IntPtr file, uint amount, int from, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// index is by ref, so the native call can replace the IntPtr stored in the caller's
        /// variable.
        /// </summary>
        private unsafe delegate void SyraLorCreateIndexDirectDelegate([TypeName("RSTREE")] ref IntPtr index, byte* _name, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr CreatePostcodeReaderDelegate(int fileNo, int country, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate void BKResultGetResultItemsDelegate([TypeName("BKResultIterator*")] IntPtr bktreeiter, void* _items, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// street is an array of string pointers whose length reaches the native side only through
        /// numNames. suffixBuffer comes paired with its capacity in suffixBufferSize.
        /// </summary>
        private delegate void FormatStreetDelegate([TypeName("const char*")] IntPtr prefix, int Number, [TypeName("const char**")] IntPtr[] street, int numNames, uint fileNo, int country, [TypeName("char *")] IntPtr suffixBuffer, uint suffixBufferSize, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate void FreeRoadDelegate(void* _road, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr SyraLorGetCityStateDelegate(int file_no, int fakezip, [TypeName("const utf8char*")] ref IntPtr cityname, byte[] state, ref GBMarshalHelper.gb_address addr, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch below receive an access violation
        /// raised inside native code, which on .NET Framework would otherwise skip ordinary catch
        /// blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateWordLevenshtein(IntPtr query, int maxEditDistance, int missingWordCost, int extraWordCost)
        {
            // Settings.LoadError holds an exception. While it is set, the native call is never
            // made and the same stored instance is thrown.
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr result = IntPtr.Zero;
                    GBError error;
                    IntPtr errorMessage;
                    // The returned pointer is a native matcher handle that this wrapper does not
                    // own. The caller must release it exactly once through FreeWordLevenshtein.
                    // The query pointer is only borrowed for the call, so the caller keeps the memory
                    // behind it alive and unchanged until the call returns.
                    result = createWordLevenshtein(query, maxEditDistance, missingWordCost, extraWordCost, out error, out errorMessage);
                    // The native call signals failure only through error and errorMessage, so this
                    // check must come after the call and before result is returned. If it were
                    // skipped, a failed create would hand back a pointer as if it had succeeded.
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (AccessViolationException e)
                {
                    // Throwing a fresh AccessViolationException with the same message gives
                    // callers an ordinary exception they can catch without the attribute. The
                    // original stack trace is not carried over.
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                // This is reached only when the load check above found a stored exception, so
                // native code is never touched on this path.
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// The distance comes straight from the native matcher as an int. The wrapper does not
        /// check its range or the handle, so a bad handle shows up only as a native error or an
        /// access violation.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int WordLevenshteinGetDistance(IntPtr levenshtein, IntPtr text)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    GBError error;
                    IntPtr errorMessage;
                    // Both pointers are only borrowed. The levenshtein value must be a live handle
                    // from CreateWordLevenshtein that has not yet been passed to FreeWordLevenshtein.
                    result = wordLevenshteinGetDistance(levenshtein, text, out error, out errorMessage);
                    // The int distance is returned only after this check passes. When the native
                    // side reports an error, the caller never sees the value it computed.
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Freeing does not clear the caller's IntPtr, which still holds the old value afterwards.
        /// Setting it to IntPtr.Zero there stops the released handle from reaching
        /// WordLevenshteinGetDistance again.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void FreeWordLevenshtein(IntPtr levenshtein)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    freeWordLevenshtein(levenshtein, out error, out errorMessage);
                    // If the native free reports an error, this throws. The wrapper gives no
                    // indication of whether the handle was released before the error arose.
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// values, callback and displayScale are passed through unchanged. If the native side keeps
        /// callback after returning, the caller must keep a reference to it, because the marshalled
        /// function pointer keeps the delegate alive only for the duration of the call.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SyraLorVMInit(IntPtr handle, int[] values, PixelBlendCallback callback, float displayScale)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    syraLorVMInit(handle, values, callback, displayScale, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// This changes a native setting for the whole process and returns nothing, so the only
        /// sign of success is that no exception is thrown.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetBufferedReadsDisabled(bool isDisabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    setBufferedReadsDisabled(isDisabled, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// size is forwarded as given, with no range or zero check in the wrapper, so any limits
        /// are enforced natively and reported through the error pair.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GBFSSetDecompressionCacheSize(uint size)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    gbfsSetDecompressionCacheSize(size, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// The call takes no input and returns no value. The only data crossing the boundary is the
        /// error code and message.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GBFSEnableProfiling()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    gbfsEnableProfiling(out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Only the two arrays are passed, with no separate lengths and no check here. The caller
        /// must therefore size destination for the decompressed output before calling.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GBFSDecompress(byte[] source, byte[] destination)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    gbfsDecompress(source, destination, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// location and intersection are written by the native call before the error check. If
        /// ThrowForError throws, those writes never reach the caller, who sees only the exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int SyraLorGetCorrectedLocationPoints(FeatureInfo featureInfo, LatLon tentativeLocation, int streetNumber, out LatLon location, out LatLon intersection)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    GBError error;
                    IntPtr errorMessage;
                    // The int result and the two out points are produced in the same native call,
                    // so they always describe the same lookup of featureInfo, tentativeLocation
                    // and streetNumber.
                    result = syraLorGetCorrectedLocationPoints(featureInfo, tentativeLocation, streetNumber, out location, out intersection, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return result;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// distance is a long and closestLinkId a ulong, both filled in by the native call. The
        /// wrapper applies no unit conversion or validation to either value.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void ReverseGeoCoderUtilsGetDistanceToStreet(FeatureInfo featureInfo, LatLon location, out long distance, out ulong closestLinkId)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    reverseGeoCoderUtilsGetDistanceToStreet(featureInfo, location, out distance, out closestLinkId, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// streetNumber is a uint here, so negative numbers cannot be expressed, unlike the int
        /// streetNumber taken by SyraLorGetCorrectedLocationPoints.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SyraLorGetDistanceToLinkWithNumber(FeatureInfo featureInfo, LatLon location, uint streetNumber, out long distance, out ulong linkIdWithStreetNumber)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // This works like ReverseGeoCoderUtilsGetDistanceToStreet, except that the street
                    // number also takes part in the native lookup. The two outputs have the same shape,
                    // so callers can treat the results of both wrappers in the same way.
                    syraLorGetDistanceToLinkWithNumber(featureInfo, location, streetNumber, out distance, out linkIdWithStreetNumber, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// data is a raw pointer paired with size, and the wrapper does not check that size matches
        /// the memory behind data. The caller keeps that memory valid for the call, and the same
        /// data and seed are forwarded unchanged to the native hash function.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void ComputeHash(IntPtr data, ulong size, ulong seed, out ulong hashValue)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // hashValue is written directly by the native call. If ThrowForError then
                    // throws, the caller's variable is not updated, because an out argument is
                    // only seen once the method returns normally.
                    syraLorUtilGetXXHash64Value(data, size, seed, out hashValue, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return;
                }
                catch (AccessViolationException c)
                {
                    throw new AccessViolationException(c.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
    }
}
