/*
 * Keeps one native routing handle, created on the first read of Handle and released through
 * RoutingClearNetwork when the object is disposed or finalized. A read after release creates a
 * fresh handle.
 */
using System;
using JetBrains.Annotations;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    internal class NativeHandleOwner : NativeResource
    {
        private System.IntPtr _handle = System.IntPtr.Zero;
        internal override System.IntPtr Handle
        {
            get
            {
                // Zero means "not created yet", so the native create call runs only while no live
                // handle is held.
                if(_handle == System.IntPtr.Zero)
                {
                    _handle = NativeRouting2.CreateHandle();
                }
                return _handle;
            }
        }

        internal NativeHandleOwner()
        {
        }

        private void Release(bool disposing)
        {
            if(_handle != System.IntPtr.Zero)
            {
                NativeRouting2.RoutingClearNetwork(_handle);
                _handle = System.IntPtr.Zero;
            }
            System.GC.SuppressFinalize(this);
        }

        public override void Dispose()
        {
            Release(true);
        }

        ~NativeHandleOwner()
        {
            Release(false);
        }
    }
}
