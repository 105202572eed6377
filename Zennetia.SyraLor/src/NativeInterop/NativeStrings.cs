using System;
using Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// Zero-terminated UTF-8 strings for the engine; a pointer from GetPointerFromString is freed
    /// with freeStringPointer.
    /// </summary>
    internal static class NativeStrings
    {
        internal static IntPtr GetPointerFromString(string value)
        {
            return StringUtil.ToNativeUtf8(value);
        }

        internal static void freeStringPointer(IntPtr pointer)
        {
            NativeMemory.Free(pointer);
        }

        internal static string GetStringFromPointer(IntPtr pointer)
        {
            return pointer == IntPtr.Zero ? null : StringUtil.FromNativeUtf8(pointer);
        }
    }
}
