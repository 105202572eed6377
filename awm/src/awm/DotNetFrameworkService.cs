using System;
using Microsoft.Win32;

namespace zalnetec.awm
{
    /// <summary>
    /// Checks the installed .NET Framework against the version awm is built for.
    /// </summary>
    public static class DotNetFrameworkService
    {
        /// <summary>
        /// Release value of .NET Framework 4.8 in the registry
        /// </summary>
        private const int RequiredRelease = 528040;

        /// <summary>
        /// throws an exception naming the problem if .NET Framework 4.8 or later is not installed
        /// </summary>
        public static void CheckInstalledFrameworkVersion()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                object release = key?.GetValue("Release");
                if (release == null)
                {
                    throw new Exception("Die installierte Version des .NET Frameworks konnte nicht ermittelt werden. awm benötigt .NET Framework 4.8.");
                }
                if ((int)release < RequiredRelease)
                {
                    throw new Exception("awm benötigt .NET Framework 4.8. Bitte installieren Sie die aktuelle Version des .NET Frameworks.");
                }
            }
        }
    }
}
