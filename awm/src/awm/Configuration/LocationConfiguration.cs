using Zalnetec.Library.Configuration;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Configuration
{
	/// <summary>
	/// LocationConfiguration
	/// </summary>
	public class LocationConfiguration : ConfigurationBase
    {
        private int fontSize = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationConfiguration"/> class.
        /// </summary>
        public LocationConfiguration()
        {
            // Repeats the field default of 10 through the setter, which also raises a change
            // notice.
            FontSize = 10; 
        }

        /// <summary>
        /// FontSize
        /// </summary>
        public int FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }
    }
}
