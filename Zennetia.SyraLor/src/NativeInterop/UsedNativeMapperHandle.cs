/*
 * Adds an IsUsed flag that is read and written straight through the inherited mapper pointer, with
 * no IsReleased check, so it should only be used on a live handle.
 */
namespace NativeInterop
{
    using System;
    using Zennetia.SyraLor.Mapping;

    internal class UsedNativeMapperHandle : NativeMapperHandle
    {
        public unsafe UsedNativeMapperHandle(IntPtr handle)
        {
            this.mapperPointer = (NativeMapper*) handle;
        }

        public unsafe bool IsUsed
        {
            get
            {
                return (*this.mapperPointer).isUsed;
            }
            set
            {
                (*this.mapperPointer).isUsed = value;
            }
        }
    }
}
