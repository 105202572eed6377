/*
 * Extends the point base configuration with a line color and thickness. The color can be set only
 * through its name, which is the serialized form. LineColor is a read-only, XML-ignored view of
 * the same value.
 */
using System.Xml.Serialization;
using System.Drawing;
using Zalnetec.Library.Configuration;
using Zalnetec.Library.Visuals.Extensions;

namespace zalnetec.awm.Configuration
{
    public abstract class LineBaseConfiguration : PointBaseConfiguration
    {
        private Color lineColor = Color.Blue;
        private float lineThickness = 2;

        [XmlIgnore()]
        public Color LineColor
        {
            get
            {
                return lineColor;
            }
        }
        
        public string LineColorName
        {
            get
            {
                return lineColor.Name;
            }
            set
            {
                // Both names are raised so that bindings on either the name or the Color view
                // refresh.
                lineColor = value.ToColor();
                OnPropertyChanged("LineColorName");
                OnPropertyChanged("LineColor");
            }
        }

        public float LineThickness
        {
            get
            {
                return lineThickness;
            }
            set
            {
                lineThickness = value;
                OnPropertyChanged("LineThickness");
            }
        }
    }
}
