/*
 * Holds one static list of copied route sections that every caller shares. When null has been
 * assigned, the getter hands out a new empty list each time without storing it.
 */
using System.Collections.Generic;

namespace zalnetec.awm.Transport.ArcRoutes
{
    public static class ArcRouteClipboardService
    {
        private static List<ArcRouteSection> clipboard = new List<ArcRouteSection>();

        public static List<ArcRouteSection> Clipboard
        {
            get
            {
                if (clipboard != null)
                {
                    return clipboard;
                }
                else
                {
                    return new List<ArcRouteSection>();
                }
            }
            set
            {
                clipboard = value;
            }
        }
    }
}
