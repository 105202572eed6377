/*
 * Wraps a raw pointer to a native NativeMapper structure and exposes its fields as properties. A
 * zero pointer marks the handle as empty or released, and Release frees the native object through
 * GBFreeMapper before zeroing the pointer. IsTileMapper and ClipBorderPixels check IsReleased and
 * fall back to false, 0 or doing nothing. Stride, OffBits, Mask, Overlay and ByteSize read through
 * the pointer directly, so they need a live handle.
 */
namespace NativeInterop
{
    using System;
    using System.Runtime.CompilerServices;
    using Zennetia.SyraLor.Mapping;

    internal class NativeMapperHandle : INativeHandleHolder
    {
        /// <summary>
        /// Protected so that subclasses can set it in their own constructors; this class never
        /// allocates the native object itself.
        /// </summary>
        protected unsafe NativeMapper* mapperPointer;

        public unsafe NativeMapperHandle()
        {
            this.mapperPointer = (NativeMapper*) IntPtr.Zero;
        }

        /// <summary>
        /// Adopts an existing native pointer; passing IntPtr.Zero gives a handle that already
        /// counts as released.
        /// </summary>
        public unsafe NativeMapperHandle(IntPtr handle)
        {
            this.mapperPointer = (NativeMapper*) handle;
        }

        public unsafe IntPtr Handle
        {
            get
            {
                return (IntPtr) this.mapperPointer;
            }
        }

        /// <summary>
        /// Passes disposing to native code once and then clears the pointer, so later calls do
        /// nothing.
        /// </summary>
        public unsafe void Release(bool disposing)
        {
            if (!this.IsReleased)
            {
                NativeMethods2.GBFreeMapper((IntPtr) this.mapperPointer, disposing);
                this.mapperPointer = (NativeMapper*) IntPtr.Zero;
            }
        }

        public unsafe bool IsReleased
        {
            get
            {
                // True when the pointer is zero, i.e. after Release has run or for a handle
                // built with no pointer.
                return (((IntPtr) this.mapperPointer) == IntPtr.Zero);
            }
        }

        public unsafe bool IsTileMapper
        {
            get
            {
                return (!this.IsReleased && (*this.mapperPointer).isTileMapper);
            }
            set
            {
                if (!this.IsReleased)
                {
                    (*this.mapperPointer).isTileMapper = value;
                }
            }
        }

        public unsafe int ClipBorderPixels
        {
            get
            {
                if (!this.IsReleased)
                {
                    return (*this.mapperPointer).clipBorderPixels;
                }
                return 0;
            }
            set
            {
                if (!this.IsReleased)
                {
                    (*this.mapperPointer).clipBorderPixels = value;
                }
            }
        }

        /// <summary>
        /// Bytes per row, computed as width times four: a width of 256 gives 1024.
        /// </summary>
        public unsafe int Stride
        {
            get
            {
                return ((*this.mapperPointer).width * 4);
            }
        }

        public unsafe IntPtr OffBits
        {
            get
            {
                return (*this.mapperPointer).offbits;
            }
        }

        public unsafe IntPtr Mask
        {
            get
            {
                return (*this.mapperPointer).mask;
            }
        }

        public unsafe IntPtr Overlay
        {
            get
            {
                return (*this.mapperPointer).overlay;
            }
        }

        /// <summary>
        /// Comes from the native GBGetMapperStatus call rather than from a field of the structure.
        /// </summary>
        public unsafe int ByteSize
        {
            get
            {
                return NativeMethods2.GBGetMapperStatus((IntPtr) this.mapperPointer);
            }
        }
    }
}
