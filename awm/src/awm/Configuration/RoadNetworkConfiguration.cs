using zalnetec.awm.Transport;
using Zalnetec.Library.Visuals.Extensions;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration für das Rendering vom Wegenetz.
    /// </summary>
    public class RoadNetworkConfiguration : LineBaseConfiguration
    {
        // FIELD
        PointBaseRenderConfiguration waypointRendering = new PointBaseRenderConfiguration(PointBaseType.WEGPUNKT, 0, Color.Blue);
        /// <summary>
        /// Field defaults are the only defaults; the empty constructor changes nothing.
        /// </summary>
        bool truckAttributeWarnings = true;
        int roadSize = 3;
        int anchorNodeDistance = 5;
        /// <summary>
        /// In metres, while AnchorNodeDistance and SplitIntersectionSearchRadius are in pixels.
        /// </summary>
        double unlinkedArcsSearchRadius = 4;
        /// <summary>
        /// The three side colours have no Color setter; they change only through their *Name
        /// properties, which are the values written to XML.
        /// </summary>
        Color lineColorRightSide = Color.Red;
        Color lineColorBothSides = Color.Blue;
        Color lineColorDisabled = Color.Gray;
        int preferredLineThickness = 4;
        int pointRenderingZoomLevelThreshold = 10;
        int splitIntersectionSearchRadius = 25;
        int backwardsPreferredHighlightTrackThickness = 10;

        // CONSTRUCTORS
        public RoadNetworkConfiguration() { }

        // PROPERTIES
        /// <summary>
        /// Rendering der Wegpunkte
        /// </summary>
        public PointBaseRenderConfiguration WaypointRendering
        {
            get
            {
                return waypointRendering;
            }
            set
            {
                waypointRendering = value;
                OnPropertyChanged("WaypointRendering");
            }
        }
        /// <summary>
        /// Soll bei der Mausselektion auf Fahrzeugattribute geprüft werden?
        /// </summary>
        public bool TruckAttributeWarnings
        {
            get
            {
                return truckAttributeWarnings;
            }
            set
            {
                truckAttributeWarnings = value;
                OnPropertyChanged("TruckAttributeWarnings");
            }
        }
        /// <summary>
        /// Liniendicke der Straßen, in Pixel.
        /// </summary>
        public Int32 RoadSize
        {
            get
            {
                return roadSize;
            }
            set
            {
                roadSize = value;
                OnPropertyChanged("RoadSize");
            }
        }
        /// <summary>
        /// Distanz vom Ende des Bogens, an den der Mittelpunkt der Pfeillinie anfängt, in Pixel.
        /// </summary>
        public Int32 AnchorNodeDistance
        {
            get
            {
                return anchorNodeDistance;
            }
            set
            {
                anchorNodeDistance = value;
                OnPropertyChanged("AnchorNodeDistance");
            }
        }
        /// <summary>
        /// Radius für die Suche nach nicht verlinkten Bögen, in Meter.
        /// </summary>
        public Double UnlinkedArcsSearchRadius
        {
            get
            {
                return unlinkedArcsSearchRadius;
            }
            set
            {
                unlinkedArcsSearchRadius = value;
                OnPropertyChanged("UnlinkedArcsSearchRadius");
            }
        }
        /// <summary>
        /// Linienfarbe, wenn nur rechte Seite befahren werden soll.
        /// </summary>
        [XmlIgnore]
        public Color LineColorRightSide
        {
            get
            {
                return lineColorRightSide;
            }
        }
        /// <summary>
        /// Equivalent zu LineColorRightSide, aber als string für die XML Serialisierung.
        /// </summary>
        public String LineColorRightSideName
        {
            get
            {
                return lineColorRightSide.Name;
            }
            set
            {
                // Both names are raised because the string and the Color property share one field.
                lineColorRightSide = value.ToColor();
                OnPropertyChanged("LineColorRightSideName");
                OnPropertyChanged("LineColorRightSide");
            }
        }
        /// <summary>
        /// Linienfarbe, wenn beide Seiten befahren werden soll.
        /// </summary>
        [XmlIgnore]
        public Color LineColorBothSides
        {
            get
            {
                return lineColorBothSides;
            }
        }
        /// <summary>
        /// Equivalent zu LineColorBothSides, aber als string für die XML Serialisierung.
        /// </summary>
        public String LineColorBothSidesName
        {
            get
            {
                return lineColorBothSides.Name;
            }
            set
            {
                lineColorBothSides = value.ToColor();
                OnPropertyChanged("LineColorBothSidesName");
                OnPropertyChanged("LineColorBothSides");
            }
        }
        /// <summary>
        /// Linienfarbe, wenn keine Seiten befahren wird.
        /// </summary>
        [XmlIgnore]
        public Color LineColorDisabled
        {
            get
            {
                return lineColorDisabled;
            }
        }
        /// <summary>
        /// Equivalent zu LineColorDisabled, aber als string für die XML Serialisierung.
        /// </summary>
        public String LineColorDisabledName
        {
            get
            {
                return lineColorDisabled.Name;
            }
            set
            {
                lineColorDisabled = value.ToColor();
                OnPropertyChanged("LineColorDisabledName");
                OnPropertyChanged("LineColorDisabled");
            }
        }
        /// <summary>
        /// Liniendicke der Straßen in Pixel, auf denen Leistungen vor Ort freigegeben wurden.
        /// </summary>
        public Int32 PreferredLineThickness
        {
            get
            {
                return preferredLineThickness;
            }
            set
            {
                preferredLineThickness = value;
                OnPropertyChanged("PreferredLineThickness");
            }
        }
        /// <summary>
        /// Ab diesem Zoomlevel wird das Rendering der Punkte erst detailierter.
        /// </summary>
        public Int32 PointRenderingZoomLevelThreshold
        {
            get
            {
                return pointRenderingZoomLevelThreshold;
            }
            set
            {
                pointRenderingZoomLevelThreshold = value;
                OnPropertyChanged("PointRenderingZoomLevelThreshold");
            }
        }
        /// <summary>
        /// Radius bei der Suche nach einem Knoten, an dem aufgeteilt werden kann (direkt an oder auf den Arcs), in Pixel.
        /// </summary>
        public Int32 SplitIntersectionSearchRadius
        {
            get
            {
                return splitIntersectionSearchRadius;
            }
            set
            {
                splitIntersectionSearchRadius = value;
                OnPropertyChanged("SplitIntersectionSearchRadius");
            }
        }
        /// <summary>
        /// Liniendicke der Bögen, auf denen mit Fahrzeugkoordinaten bevorzugt rückwärts gefahren wird, in Pixel.
        /// </summary>
        public Int32 BackwardsPreferredHighlightTrackThickness
        {
            get
            {
                return backwardsPreferredHighlightTrackThickness;
            }
            set
            {
                backwardsPreferredHighlightTrackThickness = value;
                OnPropertyChanged("BackwardsPreferredHighlightTrackThickness");
            }
        }

        /// <summary>
        /// Kopiert die Instanz in eine neue Instanz des RoadNetworkConfiguration.
        /// </summary>
        /// <returns></returns>
        public RoadNetworkConfiguration Copy()
        {
            // Colours are copied by name, so a colour is recreated from its string.
            // WaypointRendering is copied by reference, so both instances share and mutate the
            // same render settings.
            return new RoadNetworkConfiguration()
            {
                AnchorNodeDistance = this.AnchorNodeDistance,
                BackwardsPreferredHighlightTrackThickness = this.BackwardsPreferredHighlightTrackThickness,
                LineColorBothSidesName = this.LineColorBothSidesName,
                LineColorDisabledName = this.LineColorDisabledName,
                LineColorName = this.LineColorName,
                LineColorRightSideName = this.LineColorRightSideName,
                LineThickness = this.LineThickness,
                PointRenderingZoomLevelThreshold = this.PointRenderingZoomLevelThreshold,
                PreferredLineThickness = this.PreferredLineThickness,
                RoadSize = this.RoadSize,
                SplitIntersectionSearchRadius = this.SplitIntersectionSearchRadius,
                TruckAttributeWarnings = this.TruckAttributeWarnings,
                UnlinkedArcsSearchRadius = this.UnlinkedArcsSearchRadius,
                WaypointRendering = this.WaypointRendering,
            };
        }

        /// <summary>
        /// Nothing is checked, so negative thicknesses and radii are accepted.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
