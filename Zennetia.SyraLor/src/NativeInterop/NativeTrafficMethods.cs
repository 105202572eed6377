/*
 * Wraps each traffic-related entry point of the native syralor library in an internal static
 * method that passes handles, buffers and strings across the boundary and turns native failures
 * into managed exceptions. Every wrapper follows one pattern. If Settings.LoadError is set, it is
 * thrown and native code is never touched. Otherwise the matching Cdecl delegate field is invoked
 * with two trailing out parameters for an error code and a message pointer, and those are handed
 * to ErrorHandler.ThrowForError before any result reaches the caller. Native objects travel only
 * as opaque IntPtr handles that the Create methods return and the other methods take back, and the
 * static constructor calls NativeMethods2.EnsureLoaded before the first wrapper runs.
 */
namespace NativeInterop {
    using System;
    using System.Security;
    using System.Data;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Runtime.ExceptionServices;
    using Zennetia.SyraLor;
    using System.Resources;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// The class is unsafe so wrappers can take raw LinkInfo pointers and pin filename bytes.
    /// Nothing in the class assigns the private delegate fields; they are only read. If a field is
    /// still null when its wrapper runs, the invocation throws NullReferenceException, which the
    /// AccessViolationException catch blocks below do not intercept.
    /// </summary>
    [BindNativeMethods()]
    internal unsafe class NativeTrafficMethods {
        
        /// <summary>
        /// The runtime runs this type initializer once, before the first use of any static member,
        /// so EnsureLoaded is called ahead of every wrapper. If it throws, the runtime reports a
        /// TypeInitializationException, and every later use of the class fails the same way for the
        /// life of the AppDomain.
        /// </summary>
        static NativeTrafficMethods() {
            NativeMethods2.EnsureLoaded();
        }
        
        /// <summary>
        /// Bound to the _interop_TrafficCreateUnmanaged export with the Cdecl convention.
        /// TrafficCreateDelegate, declared near the end of the class, must match that export's
        /// parameter order exactly, including the error code and message pointer that come last.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficCreateUnmanaged", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficCreateDelegate prif__interop_TrafficCreateUnmanaged;
        
        /// <summary>
        /// On .NET Framework this attribute lets the catch block below observe an
        /// AccessViolationException raised inside native code, which would otherwise skip managed
        /// handlers as a corrupted-state exception. Later .NET runtimes ignore the attribute.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static System.IntPtr CreateTraffic() {
            // LoadError is tested on every call rather than cached, so once a load failure is
            // recorded, every wrapper in this class throws that same stored exception object
            // instead of calling into native code.
            if ((Settings.LoadError == null)) {
                try {
                    System.IntPtr _result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    // The new handle comes back as the return value, while failure details come
                    // back through the two out locals. The handle should not be used until
                    // ThrowForError has inspected the error pair.
                    _result = prif__interop_TrafficCreateUnmanaged(out delegateError, out delegateErrorMessage);
                    // This runs before the return, so if ThrowForError throws, _result is
                    // discarded and the caller never receives it.
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    return _result;
                }
                catch (System.AccessViolationException e) {
                    // The caught exception is replaced by a new AccessViolationException that
                    // carries only its message. The stack trace of what the caller sees therefore
                    // starts at this throw, and the original exception is not attached as an inner
                    // exception.
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                // Native code is skipped entirely on this branch, so a failed library load never
                // reaches the delegate fields.
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// The signature, TrafficDeleteDelegate, tags its handle parameter as Traffic*, the same
        /// native type FillTrafficLinkSpeeds, RegisterTrafficSource and SetTrafficLinkSpeedOverride
        /// take.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficDeleteUnmanaged", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficDeleteDelegate prif__interop_TrafficDeleteUnmanaged;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void DeleteTraffic(System.IntPtr traffic) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    // Deletion returns nothing, so the error pair is the only channel through
                    // which a failed release can be reported.
                    prif__interop_TrafficDeleteUnmanaged(traffic, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// TrafficRegisterSourceDelegate tags its two handles as Traffic* and ITrafficSource*,
        /// recording which native type each argument position expects.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficRegisterSource", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficRegisterSourceDelegate prif__interop_TrafficRegisterSource;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void RegisterTrafficSource(System.IntPtr traffic, System.IntPtr source) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_TrafficRegisterSource(traffic, source, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// The exported name ends in Mph, and no unit argument is passed, unlike
        /// SetRealTimeTrafficUnits, which takes an explicit SpeedUnit.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficFillLinkSpeedsMph", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficFillLinkSpeedsDelegate prif__interop_TrafficFillLinkSpeedsMph;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void FillTrafficLinkSpeeds(System.IntPtr traffic, Zennetia.SyraLor.Traffic.LinkInfo* linkInfo, int numLinkInfos) {
            if ((Settings.LoadError == null)) {
                try {
                    // The implicit conversion to void* drops the element type, so the native side
                    // receives only a start address. It relies on numLinkInfos, passed alongside,
                    // for the extent, and on LinkInfo matching its own layout.
                    void* _linkInfo = linkInfo;
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_TrafficFillLinkSpeedsMph(traffic, _linkInfo, numLinkInfos, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// This is the same buffer-filling call as FillTrafficLinkSpeeds, but its signature tags
        /// the first argument as ITrafficSource* instead of Traffic*, so it works on a single
        /// source handle rather than the aggregate object.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficSourceFillLinkSpeedsMph", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficSourceFillLinkSpeedsDelegate prif__interop_TrafficSourceFillLinkSpeedsMph;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void FillSourceLinkSpeeds(System.IntPtr source, Zennetia.SyraLor.Traffic.LinkInfo* linkInfos, int numLinkInfos) {
            if ((Settings.LoadError == null)) {
                try {
                    // The pointer is converted to void* only to match the delegate signature. No
                    // copy is made, so the native side works directly in the caller's memory.
                    void* _linkInfos = linkInfos;
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_TrafficSourceFillLinkSpeedsMph(source, _linkInfos, numLinkInfos, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// ManagedSourceWrapperCreateDelegate takes the NativeTrafficInfoCallback directly as a
        /// parameter, so the interop marshaller turns the managed delegate into an unmanaged
        /// function pointer during this call.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_ManagedSourceWrapperCreate", CallingConvention=CallingConvention.Cdecl)]
        private static ManagedSourceWrapperCreateDelegate prif__interop_ManagedSourceWrapperCreate;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static System.IntPtr CreateManagedSourceWrapper(NativeTrafficInfoCallback cb) {
            if ((Settings.LoadError == null)) {
                try {
                    System.IntPtr _result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    // The callback is marshalled here, and the native side returns a handle that
                    // its delete delegate tags as ManagedTrafficSource*.
                    _result = prif__interop_ManagedSourceWrapperCreate(cb, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    return _result;
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_ManagedSourceWrapperDelete", CallingConvention=CallingConvention.Cdecl)]
        private static ManagedSourceWrapperDeleteDelegate prif__interop_ManagedSourceWrapperDelete;
        
        /// <summary>
        /// Releasing the native wrapper does not release cb. The managed delegate stays alive for
        /// as long as the caller's own reference to it does.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void DeleteManagedSourceWrapper(System.IntPtr wrapper) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_ManagedSourceWrapperDelete(wrapper, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// HistoricalTrafficCreateDelegate returns an untagged IntPtr. The load and delete
        /// delegates for this family tag their handle as HistoricalTrafficSource*, the type this
        /// handle is expected to be.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_HistoricalTrafficCreate", CallingConvention=CallingConvention.Cdecl)]
        private static HistoricalTrafficCreateDelegate prif__interop_HistoricalTrafficCreate;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static System.IntPtr CreateHistoricalTraffic() {
            if ((Settings.LoadError == null)) {
                try {
                    System.IntPtr _result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    _result = prif__interop_HistoricalTrafficCreate(out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    return _result;
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_HistoricalTrafficDelete", CallingConvention=CallingConvention.Cdecl)]
        private static HistoricalTrafficDeleteDelegate prif__interop_HistoricalTrafficDelete;
        
        /// <summary>
        /// The handle is forwarded unchanged, with no check for IntPtr.Zero.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void DeleteHistoricalTraffic(System.IntPtr traff) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_HistoricalTrafficDelete(traff, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_HistoricalTrafficLoadFile", CallingConvention=CallingConvention.Cdecl)]
        private static HistoricalTrafficLoadFileDelegate prif__interop_HistoricalTrafficLoadFile;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void LoadHistoricalTrafficFile(System.IntPtr traff, string fname) {
            if ((Settings.LoadError == null)) {
                try {
                    // A terminator is appended before encoding, because the native side receives
                    // only a byte pointer and no length. For "a.txt" the array is 6 bytes, five
                    // characters plus a zero byte. A non-ASCII character such as é adds two bytes
                    // under UTF-8. The fixed statement pins the temporary array, so _fname is
                    // valid only inside this block, while the native call runs.
                    fixed (byte* _fname = Encoding.UTF8.GetBytes(fname + "\0")) {
                        Zennetia.SyraLor.Internal.GBError delegateError;
                        System.IntPtr delegateErrorMessage;
                        // The native side must not keep _fname after returning, because the array
                        // is unpinned and may move or be collected once the fixed block ends.
                        prif__interop_HistoricalTrafficLoadFile(traff, _fname, out delegateError, out delegateErrorMessage);
                        ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    }
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// RealTimeTrafficSourceCreateDelegate returns an untagged IntPtr. The add, units and
        /// delete delegates tag the matching handle as RealTimeTrafficSource*.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_RealTimeTrafficSourceCreate", CallingConvention=CallingConvention.Cdecl)]
        private static RealTimeTrafficSourceCreateDelegate prif__interop_RealTimeTrafficSourceCreate;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static System.IntPtr CreateRealTimeTrafficSource() {
            if ((Settings.LoadError == null)) {
                try {
                    System.IntPtr _result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    _result = prif__interop_RealTimeTrafficSourceCreate(out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    return _result;
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_RealTimeTrafficSourceDelete", CallingConvention=CallingConvention.Cdecl)]
        private static RealTimeTrafficSourceDeleteDelegate prif__interop_RealTimeTrafficSourceDelete;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void DeleteRealTimeTrafficSource(System.IntPtr source) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_RealTimeTrafficSourceDelete(source, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_RealTimeAddEntry", CallingConvention=CallingConvention.Cdecl)]
        private static RealTimeAddEntryDelegate prif__interop_RealTimeAddEntry;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void AddRealTimeEntry(System.IntPtr source, ulong startTime, ulong endTime, uint packed, int mph) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    // The arguments are passed positionally, so their order must match
                    // RealTimeAddEntryDelegate and the native export exactly. startTime and
                    // endTime share a type, so swapping them would not fail at compile time.
                    prif__interop_RealTimeAddEntry(source, startTime, endTime, packed, mph, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_RealTimeSetTrafficUnits", CallingConvention=CallingConvention.Cdecl)]
        private static RealTimeSetTrafficUnitsDelegate prif__interop_RealTimeSetTrafficUnits;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void SetRealTimeTrafficUnits(System.IntPtr source, SpeedUnit units) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_RealTimeSetTrafficUnits(source, units, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficSetLinkSpeedOverride", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficSetLinkSpeedOverrideDelegate prif__interop_TrafficSetLinkSpeedOverride;
        
        /// <summary>
        /// TrafficSetLinkSpeedOverrideDelegate tags its two handles as Traffic* and
        /// RoutingStrategy*. The get and remove delegates take only the RoutingStrategy* handle.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        internal static void SetTrafficLinkSpeedOverride(System.IntPtr traffic, System.IntPtr strategy) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_TrafficSetLinkSpeedOverride(traffic, strategy, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficGetLinkSpeedOverride", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficGetLinkSpeedOverrideDelegate prif__interop_TrafficGetLinkSpeedOverride;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static System.IntPtr GetTrafficLinkSpeedOverride(System.IntPtr strategy) {
            if ((Settings.LoadError == null)) {
                try {
                    System.IntPtr _result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    _result = prif__interop_TrafficGetLinkSpeedOverride(strategy, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    return _result;
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_TrafficRemoveLinkSpeedOverride", CallingConvention=CallingConvention.Cdecl)]
        private static TrafficRemoveLinkSpeedOverrideDelegate prif__interop_TrafficRemoveLinkSpeedOverride;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void RemoveTrafficLinkSpeedOverride(System.IntPtr strategy) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_TrafficRemoveLinkSpeedOverride(strategy, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// The handle from this family is tagged HistoricLinkTrafficSource* by its load and delete
        /// delegates, a different native type from the HistoricalTrafficSource* used by
        /// CreateHistoricalTraffic.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint="_interop_LinkHistoricalTrafficCreate", CallingConvention=CallingConvention.Cdecl)]
        private static LinkHistoricalTrafficCreateDelegate prif__interop_LinkHistoricalTrafficCreate;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static System.IntPtr CreateLinkHistoricalTraffic() {
            if ((Settings.LoadError == null)) {
                try {
                    System.IntPtr _result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    _result = prif__interop_LinkHistoricalTrafficCreate(out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    return _result;
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_LinkHistoricalTrafficDelete", CallingConvention=CallingConvention.Cdecl)]
        private static LinkHistoricalTrafficDeleteDelegate prif__interop_LinkHistoricalTrafficDelete;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void DeleteLinkHistoricalTraffic(System.IntPtr traff) {
            if ((Settings.LoadError == null)) {
                try {
                    Zennetia.SyraLor.Internal.GBError delegateError;
                    System.IntPtr delegateErrorMessage;
                    prif__interop_LinkHistoricalTrafficDelete(traff, out delegateError, out delegateErrorMessage);
                    ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        [NativeLibrary("syralor", EntryPoint="_interop_LinkHistoricalTrafficLoadFile", CallingConvention=CallingConvention.Cdecl)]
        private static LinkHistoricalTrafficLoadFileDelegate prif__interop_LinkHistoricalTrafficLoadFile;
        
        [HandleProcessCorruptedStateExceptions()]
        internal static void LoadLinkHistoricalTrafficFile(System.IntPtr traff, string fname) {
            if ((Settings.LoadError == null)) {
                try {
                    // The same encoding rule applies as for historical files: fname plus one zero
                    // byte is encoded as UTF-8 and pinned only for the duration of the native
                    // call.
                    fixed (byte* _fname = Encoding.UTF8.GetBytes(fname + "\0")) {
                        Zennetia.SyraLor.Internal.GBError delegateError;
                        System.IntPtr delegateErrorMessage;
                        prif__interop_LinkHistoricalTrafficLoadFile(traff, _fname, out delegateError, out delegateErrorMessage);
                        ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                    }
                }
                catch (System.AccessViolationException e) {
                    throw new System.AccessViolationException(e.Message);
                }
                finally {
                }
            }
            else {
                throw Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Each delegate below mirrors one native export. Handle arguments come first, then any
        /// payload, then the error code and message pointer as the last two out parameters.
        /// TypeName records the native pointer type behind each IntPtr.
        /// </summary>
        private delegate void LinkHistoricalTrafficLoadFileDelegate([TypeName("HistoricLinkTrafficSource*")] System.IntPtr traff, byte* _fname, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void TrafficDeleteDelegate([TypeName("Traffic*")] System.IntPtr traffic, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void ManagedSourceWrapperDeleteDelegate([TypeName("ManagedTrafficSource*")] System.IntPtr wrapper, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void RealTimeTrafficSourceDeleteDelegate([TypeName("RealTimeTrafficSource*")] System.IntPtr source, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// _linkInfos is void* rather than LinkInfo*, so the marshaller passes the address through
        /// without copying or converting any elements.
        /// </summary>
        private delegate void TrafficSourceFillLinkSpeedsDelegate([TypeName("ITrafficSource*")] System.IntPtr source, void* _linkInfos, int numLinkInfos, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr HistoricalTrafficCreateDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void TrafficRegisterSourceDelegate([TypeName("Traffic*")] System.IntPtr traffic, [TypeName("ITrafficSource*")] System.IntPtr source, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr RealTimeTrafficSourceCreateDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void TrafficRemoveLinkSpeedOverrideDelegate([TypeName("RoutingStrategy*")] System.IntPtr strategy, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr LinkHistoricalTrafficCreateDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void HistoricalTrafficLoadFileDelegate([TypeName("HistoricalTrafficSource*")] System.IntPtr traff, byte* _fname, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void TrafficFillLinkSpeedsDelegate([TypeName("Traffic*")] System.IntPtr traffic, void* _linkInfo, int numLinkInfos, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr TrafficGetLinkSpeedOverrideDelegate([TypeName("RoutingStrategy*")] System.IntPtr strategy, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate System.IntPtr TrafficCreateDelegate(out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// NativeTrafficInfoCallback is the only managed delegate passed into native code in this
        /// class. Marshalling it is what ties the caller's reference to the callback's lifetime.
        /// </summary>
        private delegate System.IntPtr ManagedSourceWrapperCreateDelegate(NativeTrafficInfoCallback cb, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void LinkHistoricalTrafficDeleteDelegate([TypeName("HistoricLinkTrafficSource*")] System.IntPtr traff, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// SpeedUnit is declared here with its full namespace, while the wrapper method's parameter
        /// uses the short name. Both resolve to the same type through the using directive.
        /// </summary>
        private delegate void RealTimeSetTrafficUnitsDelegate([TypeName("RealTimeTrafficSource*")] System.IntPtr source, Zennetia.SyraLor.SpeedUnit units, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void HistoricalTrafficDeleteDelegate([TypeName("HistoricalTrafficSource*")] System.IntPtr traff, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        private delegate void TrafficSetLinkSpeedOverrideDelegate([TypeName("Traffic*")] System.IntPtr traffic, [TypeName("RoutingStrategy*")] System.IntPtr strategy, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        
        /// <summary>
        /// OS_TIME_T is mapped to ulong, so the native type is assumed to be 64 bits wide. A
        /// narrower native type would shift packed, mph and the out parameters out of position.
        /// </summary>
        private delegate void RealTimeAddEntryDelegate([TypeName("RealTimeTrafficSource*")] System.IntPtr source, [TypeName("OS_TIME_T")] ulong startTime, [TypeName("OS_TIME_T")] ulong endTime, uint packed, int mph, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
    }
}
