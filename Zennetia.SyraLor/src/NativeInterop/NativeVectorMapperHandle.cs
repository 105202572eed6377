/*
 * Holds a pointer to a native NativeVectorMapper structure and treats a zero pointer as released.
 * Release passes the pointer to GBFreeVectorMapper once and then zeroes it, so calling Release
 * again frees nothing twice.
 */
namespace NativeInterop
{
    using System;
    using System.Runtime.CompilerServices;
    using Zennetia.SyraLor.Mapping;

    internal class NativeVectorMapperHandle : INativeHandleHolder
    {
        protected unsafe NativeVectorMapper* vectorMapperPointer;

        public unsafe NativeVectorMapperHandle()
        {
            this.vectorMapperPointer = (NativeVectorMapper*) IntPtr.Zero;
        }

        /// <summary>
        /// Adopts an existing native pointer; passing IntPtr.Zero gives a handle that IsReleased
        /// already reports as released.
        /// </summary>
        public unsafe NativeVectorMapperHandle(IntPtr handle)
        {
            this.vectorMapperPointer = (NativeVectorMapper*) handle;
        }

        public unsafe IntPtr Handle
        {
            get
            {
                return (IntPtr) this.vectorMapperPointer;
            }
        }

        /// <summary>
        /// Hands disposing to native code once, then clears the pointer so repeated calls have no
        /// effect.
        /// </summary>
        public unsafe void Release(bool disposing)
        {
            if (!this.IsReleased)
            {
                NativeMethods2.GBFreeVectorMapper((IntPtr) this.vectorMapperPointer, disposing);
                this.vectorMapperPointer = (NativeVectorMapper*) IntPtr.Zero;
            }
        }

        public unsafe bool IsReleased
        {
            get
            {
                return (((IntPtr) this.vectorMapperPointer) == IntPtr.Zero);
            }
        }
    }
}
