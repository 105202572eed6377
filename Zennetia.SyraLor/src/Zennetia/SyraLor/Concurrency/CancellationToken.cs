/*
 * Keeps cancellation state twice: a managed flag for .NET code and a 4-byte unmanaged int that
 * native code can poll through NativeFlagPointer. Cancel writes the CancelAndThrow code into that
 * int, sets the managed flag and raises CancelledHandler, all under SyncRoot. Subclasses add
 * return requests by overriding RequestReturn.
 */
using System;

namespace Zennetia.SyraLor.Concurrency
{
    public class CancellationToken : System.IDisposable, NativeInterop.ITaskController, NativeInterop.ICancellationSignal
    {
        internal bool CancelRequested;
        internal readonly IntPtr NativeFlagPointer;
        internal EventHandler CancelledHandler;
        protected bool disposed;
        internal object SyncRoot = new object();
        public CancellationToken()
        {
            lock (SyncRoot) {
                NativeFlagPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                // Zero is the not-cancelled state, matching how NativeCancellationView reads the
                // flag.
                System.Runtime.InteropServices.Marshal.WriteInt32(NativeFlagPointer, 0);
                CancelRequested = false;
            }
        }

        public bool IsCancellationRequested {
            get {
                lock (SyncRoot) {
                    return CancelRequested;
                }
            }
        }

        public void Cancel()
        {
            lock (SyncRoot) {
                // Once the token is disposed the native memory is gone, so only the managed flag
                // and the handler take effect.
                if (!disposed) {
                    CancelNative();
                }
                CancelRequested = true;
                if (CancelledHandler != null) {
                    // The handler runs while SyncRoot is held and receives a null sender and null
                    // args.
                    CancelledHandler(null, null);
                }
            }
        }

        void NativeInterop.ITaskController.RequestReturn()
        {
            this.RequestReturn();
        }

        internal virtual void RequestReturn()
        {
        }

        internal virtual bool IsReturnRequested()
        {
            return false;
        }

        protected void CancelNative()
        {
            System.Runtime.InteropServices.Marshal.WriteInt32(NativeFlagPointer, Convert.ToInt32(CancellationType.CancelAndThrow));
        }

        ~CancellationToken()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            lock (SyncRoot) {
                // This check makes repeated Dispose calls free the unmanaged memory only once.
                if (disposed) {
                    return;
                }

                System.Runtime.InteropServices.Marshal.FreeHGlobal(NativeFlagPointer);
                disposed = true;
            }
        }
    }
}
