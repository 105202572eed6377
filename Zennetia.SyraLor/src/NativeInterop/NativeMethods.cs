/*
 * Exposes the Cdecl entry points of the native syralor library as internal static methods for
 * street-number and mile-marker points, city lookups, geocoding, file-type queries and allocator
 * handling. Each wrapper checks Settings.LoadError and pins any string arguments as NUL-terminated
 * UTF-8. It then invokes its private delegate field, passes the error code and message pointer it
 * gets back to ErrorHandler.ThrowForError, and replaces any AccessViolationException with a new
 * one. Allocator is only a using alias for IntPtr. CreateGeocoderAllocator returns that type, and
 * GetCityLocation, GetCityLocationWithinBounds, Geocode and DeleteGeocoderAllocator take it, so
 * the compiler accepts any IntPtr where an allocator is expected.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Allocator = System.IntPtr;

// ReSharper disable InconsistentNaming
// ReSharper disable BuiltInTypeReferenceStyle
namespace NativeInterop
{
    /// <summary>
    /// The delegate fields are private, so these internal methods are the only way other code in
    /// the assembly reaches the native functions, and each call gets the load check, error
    /// conversion and access-violation handling around it.
    /// </summary>
    [BindNativeMethods]
    internal class NativeMethods
    {
        /// <summary>
        /// Every field uses Cdecl, where the caller removes the arguments from the stack, so each
        /// delegate signature below must list the same parameters in the same order and sizes as
        /// its native function; the EntryPoint string, with its leading underscore, is the exported
        /// name, not the field name.
        /// </summary>
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_internalManagedGetPointFromNum")]
        private static GetPointFromNumberInvoker interop_internalManagedGetPointFromNum;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_internalManagedGetPointFromMileMarker")]
        private static GetPointFromMileMarkerInvoker interop_internalManagedGetPointFromMileMarker;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_AreNeighbours")]
        private static AreNeighboursInvoker interop_AreNeighbours;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_GetCityLocation")]
        private static GetCityLocationInvoker interop_GetCityLocation;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_GetCityLocationWithinBounds")]
        private static GetCityLocationWithinBoundsInvoker interop_GetCityLocationWithinBounds;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_SyraLorGeocode")]
        private static GeocodeInvoker interop_SyraLorGeocode;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_SyraLorGetFileType")]
        private static GetFileTypeInvoker interop_SyraLorGetFileType;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_LookForCity")]
        private static LookForCityInvoker interop_LookForCity;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_CreateGeocoderAllocator")]
        private static CreateAllocatorInvoker interop_CreateGeocoderAllocator;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_DeleteGeocoderAllocator")]
        private static DeleteAllocatorInvoker interop_DeleteGeocoderAllocator;
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_GetSideOfStreetForNumber")]
        private static GetSideOfStreetInvoker interop_GetSideOfStreetForNumber;
        /// <summary>
        /// None of these fields has an initializer, so each stays null until the binding fills it;
        /// the wrappers call them with no null check and rely on the load-error test instead.
        /// </summary>
        [NativeLibrary("syralor", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_interop_ApproximateLocationForInvalidStreetNumber")]
        private static ApproximateLocationInvoker interop_ApproximateLocationForInvalidStreetNumber;

        /// <summary>
        /// A static constructor runs once, before the first access to any static member here, so
        /// the first wrapper call pays the load cost; an exception escaping EnsureLoaded would
        /// reach that caller as a TypeInitializationException.
        /// </summary>
        static NativeMethods()
        {
            // Forces the native library to load before any of these delegate fields is used; the
            // fields themselves are bound from the NativeLibrary attributes, not assigned in this
            // class.
            NativeMethods2.EnsureLoaded();
        }

        /// <summary>
        /// Every wrapper follows the same shape: if the native library failed to load, the stored
        /// load error is thrown instead of calling through an unbound delegate field.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GetPointFromNumber(FeatureInfo featureInfo, int number, string _streetNumberFull, IntPtr matchedStreetNumber, int matchBufferLength, ref LatLon result, ref LatLon intersection, ref int linkIndex)
        {
            // The load error is read again on every call, so once it is set every wrapper throws
            // whatever Settings.LoadError holds and never reaches its delegate.
            if (Settings.LoadError == null)
            {
                unsafe
                {
                    // Encoded length can exceed character count: "12½" is 3 chars, but ½ takes two
                    // UTF-8 bytes, so the pinned array holds 4 bytes plus the terminator, 5 in
                    // all.
                    try
                    {
                        // The string is encoded as UTF-8 with an appended "\0" so native code
                        // receives a terminated byte string; a null managed string concatenates to
                        // just the terminator. The array is pinned only for the call, so native
                        // code must not keep the pointer.
                        fixed (byte* _streetNumberFull8 = Encoding.UTF8.GetBytes(_streetNumberFull + "\0"))
                        {
                            // Both locals start unassigned; the delegate's out arguments assign
                            // them before ThrowForError reads them.
                            GBError delegateError;
                            IntPtr delegateErrorMessage;
                            // matchedStreetNumber is passed straight through without pinning or
                            // encoding, so the caller owns that memory, keeps it valid for the
                            // call and gives its size as matchBufferLength; result, intersection
                            // and linkIndex are ref, so native code sees the caller's starting
                            // values and may overwrite them.
                            interop_internalManagedGetPointFromNum(featureInfo, number, _streetNumberFull8, matchedStreetNumber , matchBufferLength, ref result, ref intersection, ref linkIndex, out delegateError, out delegateErrorMessage);
                            // Native errors come back through the out pair rather than a return
                            // code, and are turned into managed exceptions here, after the call
                            // and while the buffer is still pinned.
                            ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                        }
                    }
                    catch (AccessViolationException e)
                    {
                        // The access violation is rethrown as a fresh exception carrying only the
                        // message, so the native stack trace is dropped. Catching it at all
                        // depends on HandleProcessCorruptedStateExceptions on .NET Framework 4.0.
                        throw new AccessViolationException(e.Message);
                    }
                }
            }
            else
                throw Settings.LoadError;
        }

        /// <summary>
        /// No strings are involved here, so no unsafe block or pinning is needed; all inputs are
        /// plain ints and doubles and only result travels by ref.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GetPointFromMileMarker(int fileNo, int fileOffset, double startMileMarker, double endMileMarker, double mileMarkerNumber, ref LatLon result)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError delegateError;
                    IntPtr delegateErrorMessage;
                    interop_internalManagedGetPointFromMileMarker(fileNo, fileOffset, startMileMarker, endMileMarker, mileMarkerNumber, ref result, out delegateError,
                                                          out delegateErrorMessage);
                    // If ThrowForError throws, result may already hold whatever native code wrote
                    // before it reported the error, because the struct is shared by reference.
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            else
                throw Settings.LoadError;
        }

        /// <summary>
        /// _searchFiles converts implicitly from int* to the delegate's void* parameter, so the
        /// caller must keep the ints it points at fixed or unmanaged for the whole call; the native
        /// int result is returned unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe int AreNeighbours(int* _searchFiles, String _city1, String _city2, Country cntry)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // returnVal is declared outside the fixed blocks so it can be returned after
                    // both pins are released.
                    int returnVal = 0;
                    // Both city names are pinned in nested fixed blocks so the two pointers stay
                    // valid together for the whole native call.
                    fixed (byte* _city18 = Encoding.UTF8.GetBytes(_city1 + "\0"))
                    {
                        fixed (byte* _city28 = Encoding.UTF8.GetBytes(_city2 + "\0"))
                        {
                            GBError delegateError;
                            IntPtr delegateErrorMessage;
                            returnVal = interop_AreNeighbours(_searchFiles, _city18, _city28, cntry,
                                                              out delegateError, out delegateErrorMessage);
                            // Unlike GetCityLocation, the error check here runs inside both fixed
                            // blocks; the pins are still released when an exception leaves them,
                            // since fixed scopes end on any exit.
                            ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                        }
                    }
                    return returnVal;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            else
                throw Settings.LoadError;
        }

        /// <summary>
        /// Both strings take the same encoding path, so even a null _state reaches native code as a
        /// pointer to a one-byte array, never as NULL.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe int GetCityLocation(Allocator allocator, int* searchFiles, String _name, String _state,
        Country country, ref LatLon point)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int returnVal = 0;
                    GBError error;
                    IntPtr errorMessage;
                    fixed (byte* _name8 = Encoding.UTF8.GetBytes(_name + "\0"))
                    {
                        // This fixed statement has a single-statement body, so the pin on _state8
                        // covers only the delegate call, and the outer pin on _name8 ends right
                        // after it.
                        fixed (byte* _state8 = Encoding.UTF8.GetBytes(_state + "\0"))
                            returnVal = interop_GetCityLocation(allocator, searchFiles, _name8, _state8,
                                                                country, ref point, out error, out errorMessage);
                    }
                    // Here the error is checked after the fixed blocks close, so the strings are
                    // no longer pinned when the exception is raised; error and errorMessage are
                    // definitely assigned by the out parameters.
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return returnVal;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            // Reached only when the load error is set, because the successful branch always
            // returns or throws.
            throw Settings.LoadError;
        }

        /// <summary>
        /// Same flow as GetCityLocation with one extra argument: bounds goes by ref after point,
        /// matching its place in GetCityLocationWithinBoundsInvoker, so native code can read and
        /// change both structs.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe int GetCityLocationWithinBounds(Allocator allocator, int* searchFiles, String _name, String _state,
        Country country, ref LatLon point, ref Rectangle bounds)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int returnVal = 0;
                    GBError error;
                    IntPtr errorMessage;
                    fixed (byte* _name8 = Encoding.UTF8.GetBytes(_name + "\0"))
                    {
                        fixed (byte* _state8 = Encoding.UTF8.GetBytes(_state + "\0"))
                            returnVal = interop_GetCityLocationWithinBounds(allocator, searchFiles, _name8, _state8,
                                                                country, ref point, ref bounds, out error,
                                                                out errorMessage);
                    }

                    ErrorHandler.ThrowForError(error, errorMessage);
                    return returnVal;
                }

                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// _result is a pointer to a result pointer that native code fills; currentRequestId points
        /// to an int the native side reads alongside requestId.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe int Geocode(Allocator allocator, ref gb_geocode_addr address, int* _searchFiles,
            gb_geocode_addr** _result, SEARCH_TYPE search_type, int requestId, IntPtr currentRequestId)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int returnVal = 0;
                    GBError error;
                    IntPtr errorMessage;
                    // Nothing is pinned here: address is marshalled by ref, and the caller must
                    // keep the memory behind _searchFiles, _result and currentRequestId valid for
                    // the call, as these are raw pointers passed as they are.
                    returnVal = interop_SyraLorGeocode(allocator, ref address, _searchFiles, _result, search_type, requestId, currentRequestId, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    // The native return value is handed back only after ThrowForError returns
                    // normally, so an error that ThrowForError raises as an exception never
                    // produces a return value.
                    return returnVal;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// The struct comes back by value as the native return, while the error pair comes through
        /// out parameters; file_no is passed on without any range check here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static CountryFileStructure GetFileType(int file_no)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // This default is overwritten by the native result and is only an initial
                    // value.
                    var returnVal = CountryFileStructure.Default;
                    GBError error;
                    IntPtr errorMessage;
                    returnVal = interop_SyraLorGetFileType(file_no, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return returnVal;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// This method is not marked unsafe, so the pointer work sits in an inner unsafe block;
        /// searchFiles is a managed int[] handed to the delegate as an array, unlike the int* taken
        /// by AreNeighbours and GetCityLocation, so the interop marshaller handles its memory.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int LookForCity(String _name, int[] searchFiles, Country country)
        {
            if (Settings.LoadError == null)
            {
                unsafe
                {
                    try
                    {
                        int returnVal = 0;
                        GBError error;
                        IntPtr errorMessage;
                        fixed (byte* name8 = Encoding.UTF8.GetBytes(_name + "\0"))
                        {
                            returnVal = interop_LookForCity(name8, searchFiles, country, out error, out errorMessage);
                        }
                        ErrorHandler.ThrowForError(error, errorMessage);
                        return returnVal;
                    }
                    catch (AccessViolationException e)
                    {
                        throw new AccessViolationException(e.Message);
                    }
                }
            }
            throw Settings.LoadError;
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateGeocoderAllocator()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // new IntPtr() is IntPtr.Zero and is replaced by the native return value, so a
                    // zero result can come only from native code.
                    IntPtr returnVal = new IntPtr();
                    GBError error;
                    IntPtr errorMessage;
                    returnVal = interop_CreateGeocoderAllocator(out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    // The handle is neither wrapped nor tracked here, and nothing in this class
                    // calls DeleteGeocoderAllocator, so releasing it is left to the caller.
                    return returnVal;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            throw Settings.LoadError;
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void DeleteGeocoderAllocator(Allocator allocator)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // The IntPtr is passed by value, so the caller's copy keeps the same address
                    // after the call; nothing here clears it or stops a second call with the same
                    // handle.
                    interop_DeleteGeocoderAllocator(allocator, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            else
                throw Settings.LoadError;
        }

        /// <summary>
        /// streetOffset is a FeatureInfo struct passed by value and number is unsigned, matching
        /// the UInt32 in GetSideOfStreetInvoker; the int result is returned as native code produced
        /// it, with no mapping applied.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int GetSideOfStreetForNumber(FeatureInfo streetOffset, uint number)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int returnVal = 0;
                    GBError error;
                    IntPtr errorMessage;
                    returnVal = interop_GetSideOfStreetForNumber(streetOffset, number, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                    return returnVal;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            throw Settings.LoadError;
        }

        /// <summary>
        /// numberOfOffsets travels apart from the array, as given and not taken from
        /// offsets.Length, so the caller keeps the count and the array in agreement.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void ApproximateLocationForInvalidStreetNumber(UInt32 fileNumber, UInt32[] offsets, int numberOfOffsets, int number,
        out LatLon intersectionPoint, out LatLon displayPoint)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError error;
                    IntPtr errorMessage;
                    // The out LatLon parameters are definitely assigned through the delegate's out
                    // arguments; on the load-error path the method throws, so C# does not require
                    // them to be set there.
                    interop_ApproximateLocationForInvalidStreetNumber(fileNumber, offsets, numberOfOffsets, number, out intersectionPoint, out displayPoint, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
            }
            else
                throw Settings.LoadError;
        }

        /// <summary>
        /// TypeName attributes record the native parameter types; byte pointers marked utf8char
        /// must point at terminated UTF-8 text.
        /// </summary>
        private unsafe delegate int AreNeighboursInvoker(void* _searchFiles,
                                                 [TypeName("const utf8char*")] byte* _city1,
                                                 [TypeName("const utf8char*")] byte* _city2, Country cntry, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Unlike AreNeighboursInvoker and LookForCityInvoker, _name and _state carry no TypeName
        /// attribute here, though the wrapper fills them the same way with terminated UTF-8.
        /// </summary>
        private unsafe delegate int GetCityLocationWithinBoundsInvoker(
            [TypeName("Allocator*")] IntPtr allocator,
            void* _searchFiles,
            byte* _name,
            byte* _state,
            Country country,
            ref LatLon point,
            ref Rectangle bounds,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// No pointers appear, so this delegate needs no unsafe modifier; Int32 and UInt32 are the
        /// same types as int and uint.
        /// </summary>
        private delegate Int32 GetSideOfStreetInvoker(FeatureInfo streetOffset, UInt32 number, out GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate int LookForCityInvoker(
            [TypeName("const utf8char*")] byte* _name,
            int[] searchFiles,
            Country country,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// offsets is a managed UInt32[] marshalled by the delegate, while both LatLon results and
        /// the error pair come back as out parameters.
        /// </summary>
        private delegate void ApproximateLocationInvoker(UInt32 fileNumber, UInt32[] offsets, Int32 numberOfOffsets, Int32 number, out LatLon intersectionPoint, out LatLon displayPoint, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The allocator comes back as a plain IntPtr; the Allocator* TypeName appears only on the
        /// parameters that receive it.
        /// </summary>
        private delegate IntPtr CreateAllocatorInvoker(out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The non-const utf8char* on matchedStreetNumber, beside the const one on
        /// _streetNumberFull, marks the buffer native code may write into.
        /// </summary>
        private unsafe delegate void GetPointFromNumberInvoker(FeatureInfo featureInfo, Int32 number, [TypeName("const utf8char*")] byte* _streetNumberFull,
            [TypeName("utf8char*")] IntPtr matchedStreetNumber, Int32 matchBufferLength, ref LatLon result,
            ref LatLon intersection, ref Int32 linkIndex, out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void GetPointFromMileMarkerInvoker(int fileNo, int fileOffset, double startMileMarker, double endMileMarker, double mileMarkerNumber, ref LatLon result, out GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate int GetCityLocationInvoker(
            [TypeName("Allocator*")] IntPtr allocator,
            void* _searchFiles,
            byte* _name,
            byte* _state,
            Country country,
            ref LatLon point,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// _result is void* here though the wrapper takes gb_geocode_addr**, so the pointed-to type
        /// is enforced only by the wrapper's signature.
        /// </summary>
        private unsafe delegate int GeocodeInvoker(
            [TypeName("Allocator*")] IntPtr allocator,
            ref gb_geocode_addr address,
            void* _searchFiles,
            void* _result,
            SEARCH_TYPE search_type,
            Int32 requestId,
            [TypeName("int*")] IntPtr currentRequestId,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void DeleteAllocatorInvoker([TypeName("Allocator*")] IntPtr allocator, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// CountryFileStructure is returned by value from native code, so its managed layout must
        /// match the native return type.
        /// </summary>
        private delegate CountryFileStructure GetFileTypeInvoker(int file_no, out GBError delegateError, out IntPtr delegateErrorMessage);
    }
}
