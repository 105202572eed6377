/*
 * Tracking layer settings that extend the track base with a detail zoom threshold, a waypoint
 * compression distance, tail-mode lengths and styling, and a highlight thickness. The constructor
 * replaces several zero defaults. Validate then requires three numeric values to be positive and
 * throws a ValidationException with a message and a key for the first that is not.
 */
using Zalnetec.Library;
using Zalnetec.Library.Visuals.Extensions;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration für Tracking.
    /// </summary>
    public class TrackingConfiguration : TrackBaseConfiguration
    {
        /// <summary>
        /// Starts at 0, which Validate would reject, but the constructor sets it to 7.
        /// </summary>
        private Double detailedRenderingZoomLevelThreshold;
        private Color lineColorTailMode = Color.Blue;
        private Single lineThicknessTailMode = 10.0F;

        // Methods
        //
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public TrackingConfiguration()
        {
            // With these values, 7, 5 and 10, a new instance passes Validate as-is.
            DetailedRenderingZoomLevelThreshold = 7;
            MinWaypointDistanceForCompression = 5;
            LineThicknessHighlightBackwardsPreferred = 10;
            RenderArrows = false;
            LengthBackTail = 30;
            LengthFrontTail = 200;
        }

        // Properties
        //
        public Double DetailedRenderingZoomLevelThreshold
        {
            get
            {
                return detailedRenderingZoomLevelThreshold;
            }
            set
            {
                detailedRenderingZoomLevelThreshold = value;
                OnPropertyChanged("DetailedRenderingZoomLevelThreshold");
            }
        }
        public Int32 MinWaypointDistanceForCompression { get; set; }
        public Int32 LineThicknessHighlightBackwardsPreferred { get; set; }

        /// <summary>
        /// TailMode, zeigt die letzten k Punkte in einer unterschiedlichen Farbe an.
        /// </summary>
        public Int32 LengthFrontTail { get; set; }
        /// <summary>
        /// TailMode, zeigt die letzten k Punkte in einer unterschiedlichen Farbe an.
        /// </summary>
        public Int32 LengthBackTail { get; set; }
        /// <summary>
        /// Read-only, so it changes only through LineColorTailModeName, the string form that XML
        /// serialization stores.
        /// </summary>
        [XmlIgnore]
        public Color LineColorTailMode
        {
            get
            {
                return lineColorTailMode;
            }
        }
        public String LineColorTailModeName
        {
            get
            {
                return lineColorTailMode.Name;
            }
            set
            {
                lineColorTailMode = value.ToColor();
                OnPropertyChanged("LineColorTailModeName");
                OnPropertyChanged("LineColorTailMode");
            }
        }

        /// <summary>
        /// Dicke der Linie in der Tail-Mode, in Pixel.
        /// </summary>
        public Single LineThicknessTailMode
        {
            get
            {
                return lineThicknessTailMode;
            }
            set
            {
                lineThicknessTailMode = value;
                OnPropertyChanged("LineThicknessTailMode");
            }
        }

        // Methods
        //
        public override void Validate()
        {

            // The base check is empty, so only the three tests below apply. They run in order, and
            // the first value that fails throws.
            base.Validate();

            // The key passed with this error is not the property's name, unlike the keys in the
            // two checks that follow.
            if (DetailedRenderingZoomLevelThreshold <= 0)
            {
                throw new ValidationException("Der Wert muss größer als 0 sein", "TrackingWaypointRenderingZoomLevelThreshold");
            }

            if (MinWaypointDistanceForCompression <= 0)
            {
                throw new ValidationException("Der Wert muss größer als 0 sein", "MinWaypointDistanceForCompression");
            }

            if (LineThicknessHighlightBackwardsPreferred <= 0)
            {
                throw new ValidationException("Der Wert muss größer als 0 sein", "LineThicknessHighlightBackwardsPreferred");
            }
        }
    }
}
