using Zalnetec.Library.Configuration;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration zur automatischen Ergänzung von Dokumentationsblättern.
    /// </summary>
    public class NotesConfiguration : ConfigurationBase
    {
        /// <summary>
        /// Off by default, so the processed date is left as entered unless this is switched on.
        /// </summary>
        private bool autoSetProcessedDate = false;

        /// <summary>
        /// Should the processed date be adjusted by importer, editor and printer.
        /// </summary>
        public bool AutoSetProcessedDate
        {
            get
            {
                return autoSetProcessedDate;
            }
            set
            {
                autoSetProcessedDate = value;
                OnPropertyChanged("AutoSetProcessedDate");
            }
        }

    }
}
