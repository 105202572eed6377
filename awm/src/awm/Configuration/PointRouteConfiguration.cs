/*
 * Holds the point route settings on top of the shared track settings: a detail zoom threshold,
 * tail lengths and styling, visited-path highlighting and a nested release configuration. Colours
 * are held as System.Drawing.Color, but the Color properties carry XmlIgnore, so XML serialization
 * stores them through their name strings instead. The backed properties raise change notifications
 * for bound views. The auto-properties and VisitedPathColor raise none.
 */
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks.Turns;
using Zalnetec.Library;
using Zalnetec.Library.Visuals.Extensions;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Stellt die Konfiguration für die Kollektortour dar.
    /// </summary>
    public class PointRouteConfiguration : TrackBaseConfiguration
    {
        // Fields
        //
        private bool defaultHighlightVisitedPath;
        /// <summary>
        /// The effective default is 10, because the constructor assigns VisitedPathThickness after
        /// this initializer runs.
        /// </summary>
        private Int32 visitedPathThickness = 20;
        private Color lineColorTailMode = Color.Blue;
        private Single lineThicknessTailMode = 10.0F;
        private PointRouteReleaseConfiguration pointRouteReleaseConfiguration = new PointRouteReleaseConfiguration();

        // Methods
        //
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public PointRouteConfiguration()
        {
            DetailedRenderingZoomLevelThreshold = 10;
            RenderLinks = true;
            LengthBackTail = 40;
            LengthFrontTail = 80;
            PointRouteReleaseConfiguration = new PointRouteReleaseConfiguration();
            // Alpha 150 of 255 makes the default visited-path colour partially transparent light
            // green.
            VisitedPathColor = Color.FromArgb(150, Color.LightGreen);
            VisitedPathThickness = 10;
        }

        // Properties
        //
        public Double DetailedRenderingZoomLevelThreshold { get; set; }

        /// <summary>
        /// Like DetailedRenderingZoomLevelThreshold above, these auto-properties raise no change
        /// notification when set.
        /// </summary>
        public Boolean RenderLinks { get; set; }
        public Int32 LengthFrontTail { get; set; }
        public Int32 LengthBackTail { get;  set; }
        public Int32 VisitedPathThickness
        {
            get
            {
                return visitedPathThickness;
            }
            set
            {
                visitedPathThickness = value;
                OnPropertyChanged("VisitedPathThickness");
            }
        }
        public bool DefaultHighlightVisitedPath
        {
            get
            {
                return defaultHighlightVisitedPath;
            }
            set
            {
                defaultHighlightVisitedPath = value;
                OnPropertyChanged("DefaultHighlightVisitedPath");
            }
        }
        /// <summary>
        /// Skipped by XML serialization, which persists VisitedPathColorName instead. Setting this
        /// property directly notifies no one.
        /// </summary>
        [XmlIgnore]
        public Color VisitedPathColor { get; set; }
        public String VisitedPathColorName
        {
            get
            {
                return VisitedPathColor.Name;
            }
            set
            {
                // Goes through the auto-property, then notifies for both the name and the Color,
                // so bindings on either one refresh.
                VisitedPathColor = value.ToColor();
                OnPropertyChanged("VisitedPathColorName");
                OnPropertyChanged("VisitedPathColor");
            }
        }
        /// <summary>
        /// Read-only, so the tail colour can only change through LineColorTailModeName, which is
        /// also the form that gets serialized.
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
        public PointRouteReleaseConfiguration PointRouteReleaseConfiguration
        {
            get
            {
                return pointRouteReleaseConfiguration;
            }
            set
            {
                pointRouteReleaseConfiguration = value;
                OnPropertyChanged("PointRouteReleaseConfiguration");
            }
        }
        // Methods
        //
        /// <summary>
        /// Validierung der Einstellungen.
        /// </summary>
        public override void Validate()
        {
            // TrackBaseConfiguration.Validate is empty, so no value of this class is checked.
            base.Validate();
        }
    }
}
