/*
 * Abstract base for track-style layers that adds per-point-type render settings and
 * direction-arrow options to the line settings. The render settings live in one list, which
 * InitializePointBaseRenderConfigurations refills with fixed defaults and the PointBaseType
 * indexer reads and replaces entries in. The list starts empty, so indexer lookups return null
 * until it is initialized or filled. Arrow setters and replacing the whole list raise change
 * notifications, and Validate checks nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport;
using System.Drawing;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration von Tracks.
    /// </summary>
    public abstract class TrackBaseConfiguration : LineBaseConfiguration
    {
        // FIELDs
        private List<PointBaseRenderConfiguration> pointBaseTypeConfigurations = new List<PointBaseRenderConfiguration>();
        private bool renderArrows;
        private float arrowWidth;
        private float arrowHeight;

        // CONSTRUCTORS
        public TrackBaseConfiguration()
        {
            // Runs before any subclass constructor body, so subclasses can overwrite this
            // thickness of 2, as VehicleFleetConfiguration does with 3.
            LineThickness = 2;
        }

        // METHODS
        /// <summary>
        /// Fügt der Liste PointBaseRenderConfigurations für alle in PointBaseType aufgeführten Typen hinzu.
        /// </summary>
        public void InitializePointBaseRenderConfigurations()
        {
            // Clearing first keeps repeated calls from duplicating entries. It also drops any
            // entries added or replaced through the indexer.
            pointBaseTypeConfigurations.Clear();
            // Waypoints get size 0 and the other types sizes 4, 8 or 12, 15 entries in all. Each
            // call creates new objects, so references held to earlier entries are no longer part
            // of the list.
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.WEGPUNKT, 0, Color.Blue));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.KOMMENTAR, 4, Color.LightBlue));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.GEFAHRENSTELLE, 4, Color.Red));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.BEIDSEITIG, 4, Color.Blue));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.RECHTSSEITIG, 4, Color.Red));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.RÜCKWÄRTS, 4, Color.Yellow));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.VORWÄRTS, 4, Color.Orange));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.EINBAHN, 4, Color.LightBlue));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.BEIFAHRER_AUSSTIEG, 8, Color.Gray));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.ENTLADESTELLE, 12, Color.Brown));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.ENTLADESTELLE_BEGINN, 4, Color.Brown));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.ENTLADESTELLE_ENDE, 4, Color.Brown));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.RECHTSSEITIG_BEGINN, 4, Color.Red));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.BEIDSEITIG_BEGINN, 4, Color.Blue));
            pointBaseTypeConfigurations.Add(new PointBaseRenderConfiguration(PointBaseType.SAMMLUNG_ENDE, 4, Color.Gray));
        }

        // PROPERTIES
        public List<PointBaseRenderConfiguration> PointBaseTypeConfigurations
        {
            get
            {
                return pointBaseTypeConfigurations;
            }
            set
            {
                // Only replacing the whole list notifies bindings. Changes through the indexer or
                // InitializePointBaseRenderConfigurations raise no notification.
                pointBaseTypeConfigurations = value;
                OnPropertyChanged("PointBaseTypeConfigurations");
            }
        }

        public PointBaseRenderConfiguration this[PointBaseType type]
        {
            get
            {
                // Returns the first entry of the given type, or null when none exists, for example
                // before the list has been initialized.
                return pointBaseTypeConfigurations.FirstOrDefault(c => c.Type == type);
            }
            set
            {
                // Removes only the first match that the getter finds, then appends the new value
                // at the end. For example, setting this[RÜCKWÄRTS] after initialization removes
                // the yellow size-4 entry and adds the new one as the last of 15.
                PointBaseRenderConfiguration oldConfiguration = this[type];

                if (oldConfiguration != null)
                    pointBaseTypeConfigurations.Remove(oldConfiguration);

                pointBaseTypeConfigurations.Add(value);
            }
        }

        /// <summary>
        /// Sollen Pfeile gerendert werden, die die Richtung angeben?
        /// </summary>
        public bool RenderArrows
        {
            get
            {
                return renderArrows;
            }
            set
            {
                renderArrows = value;
                OnPropertyChanged("RenderArrows");
            }
        }
        /// <summary>
        /// Die Breite der gezeichneten Pfeile im Verhältnis zur Route, in Prozent als Dezimalzahl (Bsp 1 ist 100%).
        /// </summary>
        public float ArrowWidth
        {
            get
            {
                return arrowWidth;
            }
            set
            {
                arrowWidth = value;
                OnPropertyChanged("ArrowWidth");
            }
        }
        /// <summary>
        /// Die Länge der gezeichneten Pfeile im Verhältnis zur Route, in Prozent als Dezimalzahl (Bsp 1 ist 100%).
        /// </summary>
        public float ArrowHeight
        {
            get
            {
                return arrowHeight;
            }
            set
            {
                arrowHeight = value;
                OnPropertyChanged("ArrowHeight");
            }
        }

        /// <summary>
        /// Empty, so subclasses that call base.Validate get no checks from this level.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
