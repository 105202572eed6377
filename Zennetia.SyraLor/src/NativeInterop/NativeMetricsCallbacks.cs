/*
 * Registers managed metric callbacks with the syralor native library: counter increment and
 * decrement take a MetricRegistry.BucketAction, timer and gauge take a
 * MetricRegistry.RecordHandler. Each private static delegate field carries a NativeLibrary
 * attribute naming its Cdecl entry point. The static constructor calls NativeMethods2.EnsureLoaded
 * before any member is used. The four Register methods share one pattern: refuse to run if
 * Settings.LoadError is set, otherwise call the native setter and pass its error code and message
 * pointer to ErrorHandler.ThrowForError.
 */
namespace NativeInterop
{
    using Interop = System.Runtime.InteropServices;

    /// <summary>
    /// Callback plumbing
    /// </summary>
    [BindNativeMethods]
    internal class NativeMetricsCallbacks
    {
        /// <summary>
        /// Registers the callback invoked when an interop counter is incremented
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SetCounterIncrementCallback", CallingConvention = Interop.CallingConvention.Cdecl)]
        private static SetCounterIncrementCallbackDelegate SetCounterIncrementCallback;

        /// <summary>
        /// Registers the callback invoked when an interop counter is decremented
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SetCounterDecrementCallback", CallingConvention = Interop.CallingConvention.Cdecl)]
        private static SetCounterDecrementCallbackDelegate SetCounterDecrementCallback;

        /// <summary>
        /// Registers the callback invoked when a profile timer is started/stopped
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SetTimerCallback", CallingConvention = Interop.CallingConvention.Cdecl)]
        private static SetTimerCallbackDelegate SetTimerCallback;

        /// <summary>
        /// Registers the callback invoked when an interop gauge is adjusted
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_SetGaugeCallback", CallingConvention = Interop.CallingConvention.Cdecl)]
        private static SetGaugeCallbackDelegate SetGaugeCallback;

        /// <summary>
        /// The runtime runs this before the first access to any static member, so EnsureLoaded is
        /// called before any Register method reads a delegate field.
        /// </summary>
        static NativeMetricsCallbacks()
        {
            NativeMethods2.EnsureLoaded();
        }

        /// <summary>
        /// Holds no instance state; every other member shown is static, so creating an instance
        /// does nothing useful.
        /// </summary>
        public NativeMetricsCallbacks()
        {
        }

        // Application Counter
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RegisterCounterIncrementCallback(MetricRegistry.BucketAction callback)
        {
            // A recorded load failure is rethrown as-is instead of calling into native code.
            if(Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorMessage;
                    // The native setter reports failure through the two out parameters rather than
                    // a return value; both are only meaningful after the call returns.
                    SetCounterIncrementCallback(callback, out error, out errorMessage);
                    // The error code and unmanaged message pointer go to ErrorHandler together, so
                    // this must stay right after the native call.
                    ErrorHandler.ThrowForError(error, errorMessage);
                }
                catch(System.AccessViolationException ex)
                {
                    // The HandleProcessCorruptedStateExceptions attribute lets this method catch
                    // an access violation from native code on .NET Framework; it is rethrown as a
                    // new AccessViolationException carrying only the original message.
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                // The same exception object stored in Settings.LoadError is thrown on every call
                // while it remains set.
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        // Application Counter
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RegisterCounterDecrementCallback(MetricRegistry.BucketAction callback)
        {
            // Same checks and error path as RegisterCounterIncrementCallback, but targeting the
            // decrement entry point.
            if(Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorMessage;
                    SetCounterDecrementCallback(callback, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                }
                catch(System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        // Application Tick Event.
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RegisterTimerCallback(MetricRegistry.RecordHandler callback)
        {
            // The timer and gauge callbacks use RecordHandler instead of BucketAction; the guard,
            // the call and the error handling are otherwise unchanged.
            if(Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorMessage;
                    SetTimerCallback(callback, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                }
                catch(System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        // Integer Gauge
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RegisterGaugeCallback(MetricRegistry.RecordHandler callback)
        {
            // Same pattern again, bound to the gauge entry point.
            if(Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorMessage;
                    SetGaugeCallback(callback, out error, out errorMessage);
                    ErrorHandler.ThrowForError(error, errorMessage);
                }
                catch(System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Each delegate type matches one native setter: the callback is declared as a function
        /// pointer, followed by the error code and the message pointer as out parameters.
        /// </summary>
        private delegate void SetGaugeCallbackDelegate([MarshalSpec(Interop.UnmanagedType.FunctionPtr)] MetricRegistry.RecordHandler callback, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate void SetCounterIncrementCallbackDelegate([MarshalSpec(Interop.UnmanagedType.FunctionPtr)] MetricRegistry.BucketAction callback, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate void SetCounterDecrementCallbackDelegate([MarshalSpec(Interop.UnmanagedType.FunctionPtr)] MetricRegistry.BucketAction callback, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The timer setter's signature is identical to the gauge setter's; only the entry point
        /// differs.
        /// </summary>
        private delegate void SetTimerCallbackDelegate([MarshalSpec(Interop.UnmanagedType.FunctionPtr)] MetricRegistry.RecordHandler callback, out Zennetia.SyraLor.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
    }
}
