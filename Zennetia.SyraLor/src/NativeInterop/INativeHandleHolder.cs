using System;

namespace NativeInterop
{
    /// <summary>
    /// Exposes a native handle together with an active flag that can be toggled without releasing
    /// the handle.
    /// </summary>
    internal interface INativeHandleHolder
    {
        IntPtr Handle { get; }
        void SetActive(bool active);
        bool IsActive { get; }
    }
}
