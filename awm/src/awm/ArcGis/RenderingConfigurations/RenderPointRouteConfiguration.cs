using zalnetec.awm.Configuration;

namespace zalnetec.awm.ArcGis.RenderingConfigurations
{
    /// <summary>
    /// Route display options; only links and driver notifications get a non-false default.
    /// </summary>
    public class RenderPointRouteConfiguration
    {
        public RenderPointRouteConfiguration()
        {
            // Read from the library configuration at construction time, not on each access.
            RenderLinks = PrisatraLibraryConfiguration.Instance.PointRoutes.RenderLinks;
            RenderDriverNotifications = true;
        }

        /// <summary>
        /// Sammelpunkte rendern ja/nein.
        /// </summary>
        public bool RenderLinks { get; set; }
        /// <summary>
        /// Kennzeichnet Umkehr-Locations der Tour (Sammelpunkt vor/nach denen gewendet wird).
        /// </summary>
        public bool RenderTurns { get; set; }
        /// <summary>
        /// Schiefen Strich hinter den letzten Standort des Fahrzeugs rendern
        /// </summary>
        public bool RenderTail { get; set; }
        /// <summary>
        /// Nummern der Sammelpunkte rendern?
        /// </summary>
        public bool RenderCollectionPointNumbers { get; set; }

        /// <summary>
        /// Set to true in the constructor, while the other flags stay false.
        /// </summary>
        public bool RenderDriverNotifications { get; set; }
    }
}
