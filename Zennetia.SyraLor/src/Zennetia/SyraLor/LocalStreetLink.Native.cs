using System;
using System.Runtime.InteropServices;
using NativeInterop;

namespace Zennetia.SyraLor
{
    // Reading a link from the engine: its record (numbers, flags, point deltas), names and
    // postcodes, read once on first use.
    partial class LocalStreetLink
    {
        void EnsureInitialized()
        {
            if (_initialized)
                return;
            lock (this)
            {
                if (_initialized)
                    return;
                var link = new UnmanagedStreetLink();
                link.Allocate();
                try
                {
                    NativeMethods2.GetStreetLink(linkid, linkno, ref link);
                    var names = new string[Math.Max(0, link.NumNames)];
                    for (int i = 0; i < names.Length; i++)
                        names[i] = StringUtil.FromNativeUtf8(Marshal.ReadIntPtr(link.Names, i * IntPtr.Size));
                    _names = names;
                    _lzip = link.LZip == IntPtr.Zero ? string.Empty : StringUtil.FromNativeUtf8(link.LZip);
                    _rzip = link.RZip == IntPtr.Zero ? string.Empty : StringUtil.FromNativeUtf8(link.RZip);
                    _unmanaged = link;
                    // The points are decoded while the engine still holds the link's record.
                    ExtractPoints();
                    NativeMethods2.FreeStreetLink(ref link);
                }
                finally
                {
                    link.Free();
                }
                _initialized = true;
            }
        }
    }
}
