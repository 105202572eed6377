/*
 * Reads a native int at a given pointer as a cancellation signal, without owning or freeing that
 * memory.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    internal class NativeCancellationView : ICancellationSignal
    {
        private object syncRoot = new object();
        private readonly IntPtr flagPointer;
        public NativeCancellationView(IntPtr pointer)
        {
            lock (syncRoot) {
                flagPointer = pointer;
            }
        }

        public bool IsCancellationRequested {
            get {
                lock (syncRoot) {
                    // A zero pointer reads as not cancelled; any non-zero value counts as
                    // cancelled.
                    return flagPointer != IntPtr.Zero && Marshal.ReadInt32(flagPointer) != 0;
                }
            }
        }
    }
}
