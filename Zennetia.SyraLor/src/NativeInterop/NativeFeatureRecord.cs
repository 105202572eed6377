/*
 * Native feature record that holds a handle, feature info, two 16-bit flag fields, extra data and
 * two offsets. The raw Next pointer chains records into a linked list.
 */
using System;
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal struct NativeFeatureRecord
    {
        public IntPtr Handle;
        public FeatureInfo Info;
        public ushort Flags1;
        public ushort Flags2;
        public unsafe NativeFeatureRecord* Next;
        public IntPtr Extra;
        public uint Offset1;
        public uint Offset2;
    }
}
