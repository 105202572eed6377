using zalnetec.awm.Transport;
using Zalnetec.Library.Visuals.Extensions;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration für den Kollektorbereich.
    /// </summary>
    public class ScenarioConfiguration : LineBaseConfiguration
    {
        // FIELDS
        int collectionPointSize = 8;
        /// <summary>
        /// The Color.Empty defaults never take effect; the constructor sets every colour.
        /// </summary>
        Color collectionPointColor = Color.Empty;
        int unlinkedCollectionPointSize = 8;
        Color unlinkedCollectionPointColor = Color.Empty;
        int defectCollectionPointSize = 8;
        Color defectCollectionPointColor = Color.Empty;

        // CONSTRUCTORS
        public ScenarioConfiguration()
        {
            // WaypointRendering comes from the base class and must already exist here, because the
            // base constructor runs first.
            WaypointRendering.Color = Color.Black;
            WaypointRendering.Size = 6;
            // The base line colour is set by name, since LineColorName is the serialized form.
            LineColorName = Color.Black.Name;
            LineThickness = 1;
            CollectionPointSize = 10;
            CollectionPointColor = Color.Lime;
            UnlinkedCollectionPointColor = Color.Pink;
            UnlinkedCollectionPointSize = 20;
            DefectCollectionPointColor = Color.Red;
            DefectCollectionPointSize = 20;
        }

        // PROPERTIES
        /// <summary>
        /// Die Größe eines gerenderten Standortes, in Pixel.
        /// </summary>
        public int CollectionPointSize
        {
            get
            {
                return collectionPointSize;
            }
            set
            {
                collectionPointSize = value;
                OnPropertyChanged("CollectionPointSize");
            }
        }
        /// <summary>
        /// Die Farbe eines gerenderten Standortes.
        /// </summary>
        [XmlIgnore]
        public Color CollectionPointColor
        {
            get
            {
                return collectionPointColor;
            }
            set
            {
                collectionPointColor = value;
                OnPropertyChanged("CollectionPointColor");
            }
        }
        /// <summary>
        /// Equivalent zu CollectionPointColor, aber als string für die XML Serialisierung.
        /// </summary>
        public String CollectionPointColorName
        {
            get
            {
                return collectionPointColor.Name;
            }
            set
            {
                // Goes through the Color property so that both CollectionPointColor and
                // CollectionPointColorName raise notifications.
                CollectionPointColor = value.ToColor();
                OnPropertyChanged("CollectionPointColorName");
            }
        }
        /// <summary>
        /// Die Größe eines gerenderten, nicht verlinkten Standortes, in Pixel.
        /// </summary>
        public int UnlinkedCollectionPointSize
        {
            get
            {
                return unlinkedCollectionPointSize;
            }
            set
            {
                unlinkedCollectionPointSize = value;
                OnPropertyChanged("UnlinkedCollectionPointSize");
            }
        }
        /// <summary>
        /// Die Farbe eines gerenderten, nicht verlinkten Standortes.
        /// </summary>
        [XmlIgnore]
        public Color UnlinkedCollectionPointColor
        {
            get
            {
                return unlinkedCollectionPointColor;
            }
            set
            {
                unlinkedCollectionPointColor = value;
                OnPropertyChanged("UnlinkedCollectionPointColor");
            }
        }
        /// <summary>
        /// Equivalent zu UnlinkedCollectionPointColor, aber als string für die XML Serialisierung.
        /// </summary>
        public String UnlinkedCollectionPointColorName
        {
            get
            {
                return unlinkedCollectionPointColor.Name;
            }
            set
            {
                UnlinkedCollectionPointColor = value.ToColor();
                OnPropertyChanged("UnlinkedCollectionPointColorName");
            }
        }
        /// <summary>
        /// Die Größe eines defekten gerenderten Standortes, in Pixel.
        /// </summary>
        public int DefectCollectionPointSize
        {
            get
            {
                return defectCollectionPointSize;
            }
            set
            {
                defectCollectionPointSize = value;
                OnPropertyChanged("DefectCollectionPointSize");
            }
        }
        /// <summary>
        /// Die Farbe eines defekten gerenderten Standortes.
        /// </summary>
        [XmlIgnore]
        public Color DefectCollectionPointColor
        {
            get
            {
                return defectCollectionPointColor;
            }
            set
            {
                defectCollectionPointColor = value;
                OnPropertyChanged("DefectCollectionPointColor");
            }
        }
        /// <summary>
        /// Equivalent zu DefectCollectionPointColor, aber als string für die XML Serialisierung.
        /// </summary>
        public String DefectCollectionPointColorName
        {
            get
            {
                return defectCollectionPointColor.Name;
            }
            set
            {
                DefectCollectionPointColor = value.ToColor();
                OnPropertyChanged("DefectCollectionPointColorName");
            }
        }

        /// <summary>
        /// No checks: sizes of zero or less are kept as given.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
