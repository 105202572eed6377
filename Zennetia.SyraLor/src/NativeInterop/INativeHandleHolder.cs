using System;

namespace NativeInterop
{
    /// <summary>
    /// Exposes a native handle that can be released once, together with a flag telling whether it
    /// has been released (or never held a pointer).
    /// </summary>
    internal interface INativeHandleHolder
    {
        IntPtr Handle { get; }
        void Release(bool disposing);
        bool IsReleased { get; }
    }
}
