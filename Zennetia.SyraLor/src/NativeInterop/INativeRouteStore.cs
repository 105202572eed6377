/*
 * Native route record store: set limits, get the stored count, reset it, and read the record at an
 * index into a buffer pointer.
 */
using System;

namespace NativeInterop
{
    internal interface INativeRouteStore
    {
        void SetLimits(uint count, int limit);
        uint GetStoredCount();
        void Reset();
        uint ReadRecord(IntPtr buffer, uint index);
        bool IsLoaded { get; }
    }
}
