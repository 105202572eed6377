/*
 * Reads a record from unmanaged memory: a 32-bit header followed by 12 bytes copied one at a time
 * as the pointer advances, so 16 bytes must be readable at the pointer.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;


namespace NativeInterop
{
    struct NativeRecord
    {
        public static NativeRecord FromPointer(IntPtr pointer)
        {
            uint length = (uint)Marshal.PtrToStructure(pointer, typeof(UInt32));
            pointer += sizeof(UInt32);
            byte[] flags = new byte[12];
            for (int i = 0; i < 12; i++)
            {
                flags[i] = Marshal.ReadByte(pointer);
                pointer += 1;
            }

            return new NativeRecord { Header = length, Payload = flags };
        }

        public uint Header;

        /// <summary>
        /// Fixes the payload at 12 bytes when the struct itself is marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Payload;
    }
}
