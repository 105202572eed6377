using System;
using System.Diagnostics;

namespace zalnetec.awm
{
    /// <summary>
    /// Opens the pages of the awm help wiki and the live support.
    /// </summary>
    public static class HelpService
    {
        /// <summary>
        /// base address of the help wiki
        /// </summary>
        public static string HelpBaseUrl { get; set; } = "https://wiki.vendor.example/index.php/";

        /// <summary>
        /// opens the given page of the help wiki (blanks become underscores, e.g. "Tourstandorte erstellen" or "Standorte#Standort_löschen")
        /// </summary>
        public static void ShowHelpPage(string page)
        {
            Process.Start(HelpBaseUrl + Uri.EscapeUriString((page ?? string.Empty).Replace(' ', '_')));
        }

        /// <summary>
        /// opens the live support page of the help wiki
        /// </summary>
        public static void LaunchInstantHelp()
        {
            ShowHelpPage("Live-Support");
        }
    }
}
