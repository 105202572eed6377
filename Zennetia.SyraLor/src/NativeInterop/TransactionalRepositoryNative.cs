/*
 * Wraps five native entry points of the "syralor" library behind static methods: opening a file
 * read-write or read-only, getting a database handle from an open repository pointer, and
 * registering a rectangle or nearest-neighbour query callback. Every wrapper follows the same
 * sequence. It rethrows Settings.LoadError if one was recorded, calls the delegate field bound to
 * the entry point, and passes the native error code and message pointer to
 * ErrorHandler.ThrowForError. It also turns a caught access violation into a fresh
 * AccessViolationException. The static constructor runs NativeMethods2.EnsureLoaded before any of
 * these wrappers can execute.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    /// <summary>
    /// Each static delegate field below names its native entry point and the Cdecl calling
    /// convention through its NativeLibrary attribute; this class never assigns the fields itself.
    /// </summary>
    [BindNativeMethods]
    internal class TransactionalRepositoryNative
    {
        [NativeLibrary("syralor", EntryPoint = "_interop_GBTxOpenOrCreate", CallingConvention = CallingConvention.Cdecl)]
        private static OpenOrCreateDelegate _interop_GBTxOpenOrCreate;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBTxOpenReadOnly", CallingConvention = CallingConvention.Cdecl)]
        private static OpenReadOnlyDelegate _interop_GBTxOpenReadOnly;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBTxGetDBHandle", CallingConvention = CallingConvention.Cdecl)]
        private static GetDbHandleDelegate _interop_GBTxGetDBHandle;

        [NativeLibrary("syralor", EntryPoint = "_interop_TransactionalRepository_SetRectangleQuery", CallingConvention = CallingConvention.Cdecl)]
        private static SetRectangleQueryDelegate _interop_TransactionalRepository_SetRectangleQuery;

        [NativeLibrary("syralor", EntryPoint = "_interop_TransactionalRepository_SetNearestQuery", CallingConvention = CallingConvention.Cdecl)]
        private static SetNearestQueryDelegate _interop_TransactionalRepository_SetNearestQuery;

        /// <summary>
        /// A static constructor runs before the first access to any static member, so the
        /// library-loading step precedes every wrapper call.
        /// </summary>
        static TransactionalRepositoryNative()
        {
            NativeMethods2.EnsureLoaded();
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch block below see access violations
        /// raised inside native code. The rethrow builds a new exception from the message alone, so
        /// the original stack trace is not carried over.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe IntPtr OpenOrCreate(string filename)
        {
            // A recorded load failure is rethrown here so that no native delegate is called after
            // loading has failed.
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            IntPtr gbtxPtr;
            try
            {
                // The native side takes a byte pointer, so the name is encoded as UTF-8 with a
                // trailing NUL; for example "a.db" becomes 5 bytes, the last of them zero.
                var filenameRef = Encoding.UTF8.GetBytes(filename + "\0");
                // Pinning keeps the garbage collector from moving the byte array while native code
                // reads through the pointer.
                fixed (byte* filenameFixed = filenameRef)
                {
                    GBError delegateError;
                    IntPtr errorMessageIntPtr;
                    gbtxPtr = _interop_GBTxOpenOrCreate(filenameFixed, out delegateError, out errorMessageIntPtr);
                    // Failure is reported only through the out error code and message pointer, not
                    // through the returned pointer, so they are checked before gbtxPtr is
                    // returned.
                    ErrorHandler.ThrowForError(delegateError, errorMessageIntPtr);
                }
                return gbtxPtr;
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe IntPtr OpenReadOnly(string filename)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            IntPtr gbtxPtr;
            try
            {
                // Same NUL-terminated UTF-8 encoding and pinning as OpenOrCreate; only the entry
                // point differs.
                var filenameRef = Encoding.UTF8.GetBytes(filename + "\0");
                fixed (byte* filenameFixed = filenameRef)
                    {
                        GBError delegateError;
                        IntPtr errorMessageIntPtr;
                        gbtxPtr = _interop_GBTxOpenReadOnly(filenameFixed, out delegateError, out errorMessageIntPtr);
                        ErrorHandler.ThrowForError(delegateError, errorMessageIntPtr);
                    }
                return gbtxPtr;
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetDbHandle(IntPtr gbtx)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            IntPtr dbPtr;
            try
            {

                GBError delegateError;
                IntPtr errorMessageIntPtr;
                // The gbtx argument is passed through unchanged; the delegate marks it as a
                // TransactionalRepository pointer.
                dbPtr = _interop_GBTxGetDBHandle(gbtx, out delegateError, out errorMessageIntPtr);
                ErrorHandler.ThrowForError(delegateError, errorMessageIntPtr);
                return dbPtr;
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void SetRectangleQuery(IntPtr repos, TableQueryCallback del)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr errorMessageIntPtr;
                // The callback is marshalled as an unmanaged function pointer, as declared by
                // MarshalSpec on the delegate parameter.
                _interop_TransactionalRepository_SetRectangleQuery(repos, del, out delegateError, out errorMessageIntPtr);
                ErrorHandler.ThrowForError(delegateError, errorMessageIntPtr);
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void SetNearestQuery(IntPtr repos, NearestCallback del)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr errorMessageIntPtr;
                _interop_TransactionalRepository_SetNearestQuery(repos, del, out delegateError, out errorMessageIntPtr);
                ErrorHandler.ThrowForError(delegateError, errorMessageIntPtr);
            }
            catch (AccessViolationException ave)
            {
                throw new AccessViolationException(ave.Message);
            }
        }

        /// <summary>
        /// The filename arrives as a raw pointer to the pinned NUL-terminated bytes, and the error
        /// code and message pointer come back through out parameters.
        /// </summary>
        private unsafe delegate IntPtr OpenOrCreateDelegate(byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SetRectangleQueryDelegate(
            [TypeName("TransactionalRepository*")] IntPtr repos,
            [MarshalSpec(UnmanagedType.FunctionPtr)] TableQueryCallback del,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
            );

        private delegate IntPtr GetDbHandleDelegate([TypeName("TransactionalRepository*")] IntPtr gbtx, out GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate IntPtr OpenReadOnlyDelegate(byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Same shape as SetRectangleQueryDelegate, but it carries a NearestCallback instead of a
        /// TableQueryCallback.
        /// </summary>
        private delegate void SetNearestQueryDelegate([TypeName("TransactionalRepository*")] IntPtr repos, [MarshalSpec(UnmanagedType.FunctionPtr)] NearestCallback del, out GBError delegateError, out IntPtr delegateErrorMessage);
    }
}
