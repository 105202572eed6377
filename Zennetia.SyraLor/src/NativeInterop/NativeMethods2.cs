/*
 * Most methods here wrap one native engine call and follow the same pattern. If Settings.LoadError
 * holds an exception, it is thrown and nothing native runs. Otherwise the lower-case counterpart
 * is called with an error code and an error-description pointer as out arguments. That pair goes
 * to ErrorHandler.ThrowForError, and any result reaches the caller only if that call returns
 * normally. The static constructor runs GbInit.Initialize before any member executes. Postcode
 * reader handles, street search parameters and reverse-geocoded addresses each have a matching
 * dispose, close or cleanup method here that takes the same handle or struct type.
 */
namespace NativeInterop
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Internal;

    internal partial class NativeMethods2
    {
        /// <summary>
        /// The runtime runs this at most once, before the first access to any static member, so
        /// every method below runs after GbInit.Initialize has completed. If Initialize throws, the
        /// first use of the type raises a TypeInitializationException wrapping that exception, and
        /// later uses of the type fail as well.
        /// </summary>
        static NativeMethods2()
        {
            GbInit.Initialize();
        }

        /// <summary>
        /// The empty body is enough. Calling it is an access to the type, so the static constructor
        /// runs at this call rather than at the first real native call.
        /// </summary>
        public static void EnsureLoaded()
        {
        }

        /// <summary>
        /// Unlike the methods below, this has no HandleProcessCorruptedStateExceptions attribute
        /// and no catch. The native call also reports no error code or description, so
        /// ThrowForError is not involved.
        /// </summary>
        internal static void FreeErrorMessage(IntPtr errorMessagePointer)
        {
            // When Settings.LoadError is set, no native code runs. The same stored exception
            // object is thrown from every wrapper for as long as LoadError stays set.
            if (Settings.LoadError == null)
            {
                try
                {
                    freeErrorMessage(errorMessagePointer);
                }
                finally
                {
                }
            }
            else
            {
                // Throwing a stored exception object again replaces its stack trace with this call
                // site. The trace then shows this wrapper, not the place where LoadError was
                // recorded.
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no input and returns nothing. Its only effect is the error code and description
        /// that the native call reports, which ThrowForError turns into an exception or lets pass.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RethrowStartupError()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    rethrowStartupError(out _error, out _errorDesc);
                    // Whether this pair means failure is decided inside ThrowForError, not here.
                    // Code after this line runs only if it returns normally.
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    // The HandleProcessCorruptedStateExceptions attribute on the method is what
                    // lets this catch receive an access violation raised inside native code. The
                    // new exception is built from the message alone, and the caught object is not
                    // attached as its inner exception.
                    throw new AccessViolationException(ex.Message);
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
        /// allocator and count are passed through unchecked, so a zero handle or a zero or negative
        /// count reaches native code as given. The pointer native code returns is handed back
        /// untouched.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr AllocatorAlloc(IntPtr allocator, int count)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _value = IntPtr.Zero;
                    GBError _error;
                    IntPtr _errorDesc;
                    // The IntPtr.Zero set above is always overwritten here before the return can
                    // run, so Zero comes back only if native code itself returns it.
                    _value = allocatorAlloc(allocator, count, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// state is a plain byte array with no length argument beside it. Its usable size is simply
        /// whatever the caller allocated. The returned pointer is passed back unchanged once the
        /// error check passes.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr SyraLorGetCityState(int fileNo, int fakezip, ref IntPtr cityName, byte[] state, ref GBMarshalHelper.gb_address address)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _value = IntPtr.Zero;
                    GBError _error;
                    IntPtr _errorDesc;
                    // cityName and address are passed by reference, so the native side may write
                    // back into both. The caller's copies hold the engine's values after the call.
                    _value = syraLorGetCityState(fileNo, fakezip, ref cityName, state, ref address, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Returns nothing and has no ref or out parameters, so any output can only come through
        /// memory behind the pointer arguments, such as suffixBuffer, whose capacity is sent as
        /// suffixBufferSize. fileNo is uint here, while SyraLorGetCityState and
        /// CreatePostcodeReader take int. A file number above 2147483647 fits this call but cannot
        /// be passed to those.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SyraLorGetFullPostcode(IntPtr prefix, int number, IntPtr[] street, int numNames, uint fileNo, int country, IntPtr suffixBuffer, uint suffixBufferSize)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    // numNames is passed beside the street array, so it should match street.Length.
                    // The native side reads that many entries.
                    syraLorGetFullPostcode(prefix, number, street, numNames, fileNo, country, suffixBuffer, suffixBufferSize, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Takes the same prefix, street array, count, fileNo, country and suffix buffer arguments
        /// as SyraLorGetFullPostcode. It adds partialSuffix as input and two ref values for the
        /// match outcome.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SyraLorGetSuffixFromPartialSuffix(IntPtr prefix, IntPtr partialSuffix, IntPtr[] street, int numNames, uint fileNo, int country, IntPtr suffixBuffer, uint suffixBufferSize, ref bool isUniqueMatch, ref int matchedNumber)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    // isUniqueMatch and matchedNumber are in/out. The engine reads them on
                    // entry and may update them, so callers should read them again after the call.
                    syraLorGetSuffixFromPartialSuffix(prefix, partialSuffix, street, numNames, fileNo, country, suffixBuffer, suffixBufferSize, ref isUniqueMatch, ref matchedNumber, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// The parameter struct goes by ref, so anything native code writes into it stays visible
        /// in the caller's variable. The uint result is passed back as native code gave it, after
        /// the error check.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static uint SearchStreets(ref GBMarshalHelper.gb_searchStreetParams searchParams)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    uint _value = 0;
                    GBError _error;
                    IntPtr _errorDesc;
                    _value = searchStreets(ref searchParams, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Calls searchStreetsCleanup. Pass the same variable that SearchStreets received by ref,
        /// so native code sees the values it wrote there. A value copy taken before the search
        /// would not hold them.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void CloseStreetSearch(ref GBMarshalHelper.gb_searchStreetParams searchParams)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    searchStreetsCleanup(ref searchParams, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Nothing is returned. Output can only arrive through sendBackPostCode, which is marshaled
        /// to native code as a function pointer. fileNo is int here, as in CreatePostcodeReader.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SyraLorGetFullPostcodesOnStreet(IntPtr prefix, IntPtr street, int fileNo, int country, GBMarshalHelper.SendBackPostCodeDelegate sendBackPostCode)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    syraLorGetFullPostcodesOnStreet(prefix, street, fileNo, country, sendBackPostCode, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Both arguments go straight to syraLorSetDrivingSide without checks. An unexpected
        /// country and side pair is accepted or rejected only by native code, through the usual
        /// error pair.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetCountryDrivingSide(Country country, Zennetia.SyraLor.Navigation.DrivingSide driverSide)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    syraLorSetDrivingSide(country, driverSide, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// The handle is an opaque IntPtr that this class does not track. Ownership lies with the
        /// caller from the moment this returns.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreatePostcodeReader(int fileNo, int country)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _value = IntPtr.Zero;
                    GBError _error;
                    IntPtr _errorDesc;
                    // Returns a native reader handle. Pass it to DisposePostcodeReader when finished so
                    // the engine can dispose of the reader.
                    _value = createPostcodeReader(fileNo, country, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Nothing here clears the caller's IntPtr, so it still holds the old value after disposal.
        /// The caller must drop or zero it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void DisposePostcodeReader(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    // After this call, the handle must not be passed to
                    // PostcodeReaderGetFakezipsFromPrefix or PostcodeReaderGetCentroidOfPostcode again.
                    disposePostcodeReader(handle, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// fakezipArray is raw caller memory with no length of its own. fakezipArraySize is the
        /// only size-like value sent with it, so the caller sets it before the call to match the
        /// memory actually provided.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void PostcodeReaderGetFakezipsFromPrefix(IntPtr reader, IntPtr prefix, IntPtr fakezipArray, ref uint fakezipArraySize)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    // fakezipArraySize is passed by reference. The engine may write its result into it,
                    // so the caller's variable can change even when no exception is thrown.
                    postcodeReaderGetFakezipsFromPrefix(reader, prefix, fakezipArray, ref fakezipArraySize, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// location is written by reference. If ThrowForError throws, location holds whatever
        /// native code left there, so read it only after a normal return.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void PostcodeReaderGetCentroidOfPostcode(IntPtr reader, IntPtr postcode, ref LatLon location)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    postcodeReaderGetCentroidOfPostcode(reader, postcode, ref location, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// The path is sent as a null-terminated UTF-8 byte string rather than through string
        /// marshaling.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void SetDataDirectory(string path)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // For example, "ab" becomes the three bytes 0x61 0x62 0x00, and a character
                    // such as "é" takes two bytes before the terminator. A null path concatenates
                    // to "\0", so native code receives just the terminator. fixed pins the array
                    // so the pointer stays valid while the call runs, but only until the block
                    // ends.
                    fixed (byte* pathBytes = Encoding.UTF8.GetBytes(path + "\0"))
                    {
                        GBError _error;
                        IntPtr _errorDesc;
                        setSyraLorNetPath(pathBytes, out _error, out _errorDesc);
                        ErrorHandler.ThrowForError(_error, _errorDesc);
                    }
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Marshals path the same way as SetDataDirectory and returns the int native code produced.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe int SyraLorFileContains(string path)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // _value is declared outside the fixed block so it can be returned after the
                    // pin is released. It is a plain int and does not depend on the pinned bytes.
                    int _value = 0;
                    fixed (byte* pathBytes = Encoding.UTF8.GetBytes(path + "\0"))
                    {
                        GBError _error;
                        IntPtr _errorDesc;
                        _value = syraLorFileContains(pathBytes, out _error, out _errorDesc);
                        ErrorHandler.ThrowForError(_error, _errorDesc);
                    }
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Calls syraLorCleanUp. The static constructor never runs a second time, so nothing in
        /// this type repeats GbInit.Initialize after a shutdown.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void Shutdown()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    syraLorCleanUp(out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// failDelegate is not checked here, so a null delegate reaches native code as given.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetFailHandler(GBMarshalHelper.FailDelegate failDelegate)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    // Like SyraLorGetFullPostcodesOnStreet, this passes a delegate as a native function
                    // pointer. The caller must keep failDelegate referenced for as long as the engine
                    // may call it.
                    syraLorFailHandler(failDelegate, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void SyraLorGetCrossStreet(FeatureInfo street, LatLon intersection, ref FeatureInfo crossStreet, double maxDist, double heading, ref LatLon crossStreetIntersection)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    // street and intersection are passed in by value. Results come back only through
                    // crossStreet and crossStreetIntersection; maxDist and heading are used as the
                    // engine defines them.
                    syraLorGetCrossStreet(street, intersection, ref crossStreet, maxDist, heading, ref crossStreetIntersection, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Takes an allocator handle of the same kind AllocatorAlloc takes and returns a native
        /// pointer. This method neither reads nor releases the memory behind that pointer.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetPointAddressListInterop(IntPtr allocator, ulong linkId, int country)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _value = IntPtr.Zero;
                    GBError _error;
                    IntPtr _errorDesc;
                    // linkId is a 64-bit link id passed unchanged to the engine.
                    _value = getPointAddressListInterop(allocator, linkId, country, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// SyraLorReverseGeoCoderCleanup takes the same gb_address type by ref, so the variable
        /// filled here can be handed to it afterwards.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int SyraLorReverseGeoCoderRgc(ref GBMarshalHelper.gb_address result, LatLon location)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int _value = 0;
                    GBError _error;
                    IntPtr _errorDesc;
                    // The engine fills result by reference. The integer it returns is passed on
                    // only when no error was reported.
                    _value = syraLorReverseGeoCoderRgc(ref result, location, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Calls syraLorReverseGeoCoderRgcFull. All three structs go by ref, so native code may
        /// change any of them, including args. The int result is returned the same way as in
        /// SyraLorReverseGeoCoderRgc.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int ReverseGeocode(ref GBMarshalHelper.gb_address result, ref GBMarshalHelper.ExtendedAddressInfo extra, ref GBMarshalHelper.ReverseGeocodeInteropArgs args)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    int _value = 0;
                    GBError _error;
                    IntPtr _errorDesc;
                    _value = syraLorReverseGeoCoderRgcFull(ref result, ref extra, ref args, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                    return _value;
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// The address goes by ref, so any change native code makes while cleaning up shows in the
        /// caller's variable.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SyraLorReverseGeoCoderCleanup(ref GBMarshalHelper.gb_address address)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    syraLorReverseGeoCoderCleanup(ref address, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// The native call assigns all three out values before ThrowForError runs, which meets the
        /// C# rule that out parameters are set before a normal return. The time value is a long
        /// passed unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GetSpeedLimitFromLink(FeatureInfo street, uint linkIndex, int direction, Zennetia.SyraLor.Routing.VehicleSpec vehicle, IntPtr regionalSpeedLimits, long time, out double speedLimit, out SpeedUnit speedLimitUnit, out Zennetia.SyraLor.Routing.SpeedLimitSource speedLimitSource)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    getSpeedLimitFromLink(street, linkIndex, direction, vehicle, regionalSpeedLimits, time, out speedLimit, out speedLimitUnit, out speedLimitSource, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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

        [HandleProcessCorruptedStateExceptions]
        internal static void GetSpeedLimit(LatLon location, double heading, Zennetia.SyraLor.Routing.VehicleSpec vehicle, IntPtr regionalSpeedLimits, long time, out double speedLimit, out SpeedUnit speedLimitUnit, out Zennetia.SyraLor.Routing.SpeedLimitSource speedLimitSource)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    // This follows the same rule as GetSpeedLimitFromLink: the out values are
                    // meaningful only when no exception was thrown.
                    getSpeedLimit(location, heading, vehicle, regionalSpeedLimits, time, out speedLimit, out speedLimitUnit, out speedLimitSource, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
        /// Calls syraLorBuildLink. featureInfo and linkIndex go in by value, and the only output
        /// channel is the caller's streetLink variable, written by reference.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void GetStreetLink(FeatureInfo featureInfo, uint linkIndex, ref UnmanagedStreetLink streetLink)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _error;
                    IntPtr _errorDesc;
                    syraLorBuildLink(featureInfo, linkIndex, ref streetLink, out _error, out _errorDesc);
                    ErrorHandler.ThrowForError(_error, _errorDesc);
                }
                catch (AccessViolationException ex)
                {
                    throw new AccessViolationException(ex.Message);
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
