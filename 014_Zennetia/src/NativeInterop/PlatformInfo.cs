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
    }
}
