/*
 * Holds the point size and line thickness used for regions, defaulting to 4 and 2. Each setter
 * stores the value without checking it and raises a change notification under the property's own
 * name.
 */
using Zalnetec.Library.Configuration;

namespace zalnetec.awm.Configuration
{
    public class RegionsConfiguration : ConfigurationBase
    {
        // FIELDS
        int pointSize = 4;
        int lineThickness = 2;

        // CONSTRUCTORS
        public RegionsConfiguration()
        {
        }

        // PROPERTIES
        public int PointSize
        {
            get
            {
                return pointSize;
            }
            set
            {
                pointSize = value;
                OnPropertyChanged("PointSize");
            }
        }

        public int LineThickness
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
