using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// Unmanaged memory for the native engine: buffers and zero-terminated UTF-8 strings on the
    /// process heap, freed with <see cref="Free"/>.
    /// </summary>
    internal static class NativeMemory
    {
        internal static IntPtr AllocHGlobal(int size)
        {
            return Marshal.AllocHGlobal(size);
        }

        internal static void FreeHGlobal(IntPtr ptr)
        {
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// A copy of <paramref name="text"/> as a zero-terminated UTF-8 string.
        /// </summary>
        internal static IntPtr AllocString(string text)
        {
            return StringUtil.ToNativeUtf8(text);
        }

        /// <summary>
        /// Frees memory from this class; a zero pointer is ignored.
        /// </summary>
        internal static void Free(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
                Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// A zeroed buffer of <paramref name="size"/> bytes.
        /// </summary>
        internal static IntPtr CreateWindowsData(int size)
        {
            var ptr = Marshal.AllocHGlobal(size);
            for (int i = 0; i < size; i++)
                Marshal.WriteByte(ptr, i, 0);
            return ptr;
        }

        internal static void FreeWindowsData(IntPtr ptr)
        {
            Free(ptr);
        }

        /// <summary>
        /// Reads a zero-terminated UTF-8 string.
        /// </summary>
        internal static string PtrToString(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : StringUtil.FromNativeUtf8(ptr);
        }

        /// <summary>
        /// Reads <paramref name="length"/> bytes of UTF-8.
        /// </summary>
        internal static string PtrToString(IntPtr ptr, int length)
        {
            return ptr == IntPtr.Zero ? null : StringUtil.FromNativeUtf8(ptr, length);
        }

        internal static string ReadString(IntPtr ptr)
        {
            return PtrToString(ptr);
        }

        internal static string PtrToStringAnsi(IntPtr ptr)
        {
            return Marshal.PtrToStringAnsi(ptr);
        }
    }
}
