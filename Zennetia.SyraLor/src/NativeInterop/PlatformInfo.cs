namespace NativeInterop
{
    using System;

    internal static class PlatformInfo
    {
        /// <summary>
        /// Only PlatformID.Unix counts; other non-Windows values return false.
        /// </summary>
        public static bool IsUnix
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    return true;
                return false;
            }
        }

        public static bool IsWindows
        {
            get
            {
                // WinCE and Xbox are not counted as Windows.
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32S:
                    case PlatformID.Win32Windows:
                    case PlatformID.Win32NT:
                        return true;
                    default:
                        return false;
                }
            }
        }
    
        /// <summary>
        /// True when running on Mono.
        /// </summary>
        public static bool IsMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        /// <summary>
        /// XOR drawing (rubber bands, drag outlines) is done in managed code where GDI's raster
        /// operations are not available: off Windows and on Mono.
        /// </summary>
        public static bool UseManagedXor
        {
            get { return !IsWindows || IsMono; }
        }

        /// <summary>
        /// The native library is loaded explicitly (LoadLibrary) before its entry points are bound,
        /// which is done on Windows.
        /// </summary>
        public static bool LazyLoadLibrary
        {
            get { return IsWindows; }
        }
    }
}
