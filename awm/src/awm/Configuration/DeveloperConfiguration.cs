using System;
using System.Xml.Serialization;
using Zalnetec.Library;
using Zalnetec.Library.Configuration;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals.Extensions;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration für Visualisierungsparameter und Entwicklerparameter
    /// </summary>
    public class DeveloperConfiguration : ConfigurationBase
    {
        /// <summary>
        /// The three recipient fields start with the same default address. Validation checks only
        /// the log and bug-report recipients, never the report recipient.
        /// </summary>
        private string bugreportRecipient = "reports@mail.example";
        private string logRecipient = "reports@mail.example";
        private string reportRecipient = "reports@mail.example";
        /// <summary>
        /// This resolves to the current user's roaming application-data folder, so each Windows
        /// user gets a separate log folder.
        /// </summary>
        private string loggingDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "PrisatraLogs");
        /// <summary>
        /// Logs are kept for seven days unless this is changed. Validation rejects zero and any
        /// negative value.
        /// </summary>
        private int archiveTimeForLogs = 7;
        private string awmWebDownloadUrl = "https://portal.example/api/files/";
        private string awmWebServiceUrl = "https://portal.example/api/awm-desktop/";

        /// <summary>
        /// Gets or sets the bugreport recipient. This property is ignored by the XML serializer, because this value should be encrypted
        /// </summary>
        /// <value>The bugreport recipient.</value>
        [XmlIgnore()]
        public string BugreportRecipient
        {
            get
            {
                return bugreportRecipient;
            }
            set
            {
                bugreportRecipient = value;
                OnPropertyChanged("BugreportRecipient");
            }
        }

        /// <summary>
        /// Gets or sets the log recipient. This value is ignored by the XML serializer, because the value should be encrypted.
        /// </summary>
        /// <value>The log recipient.</value>
        [XmlIgnore()]
        public string LogRecipient
        {
            get
            {
                return logRecipient;
            }
            set
            {
                logRecipient = value;
                OnPropertyChanged("LogRecipient");
            }
        }

        /// <summary>
        /// Gets or sets the report recipient. This property is ignored by the XML serializer, because this value should be encrypted
        /// </summary>
        /// <value>The report recipient.</value>
        [XmlIgnore()]
        public string ReportRecipient
        {
            get
            {
                return reportRecipient;
            }
            set
            {
                reportRecipient = value;
                OnPropertyChanged("ReportRecipient");
            }
        }

        /// <summary>
        /// Gets or sets the logging directory.
        /// </summary>
        /// <value>The logging directory.</value>
        [XmlIgnore()]
        public string LoggingDirectory
        {
            get
            {
                return loggingDirectory;
            }
            set
            {
                loggingDirectory = value;
                OnPropertyChanged("LoggingDirectory");
            }
        }

        /// <summary>
        /// Gets or sets how long the log files should be kept in days.
        /// </summary>
        /// <value>The days to keep the log files.</value>
        [XmlIgnore()]
        public int ArchiveTimeForLogs
        {
            get
            {
                return archiveTimeForLogs;
            }
            set
            {
                archiveTimeForLogs = value;
                OnPropertyChanged("ArchiveTimeForLogs");
            }
        }

        /// <summary>
        /// Web URL used for artifact downloads.
        /// </summary>
        public string AwmWebDownloadUrl
        {
            get
            {
                return awmWebDownloadUrl;
            }
            set
            {
                awmWebDownloadUrl = value;
                OnPropertyChanged("AwmWebDownloadUrl");
            }
        }

        /// <summary>
        /// Web URL used for API requests.
        /// </summary>
        public string AwmWebServiceUrl
        {
            get
            {
                return awmWebServiceUrl;
            }
            set
            {
                awmWebServiceUrl = value;
                OnPropertyChanged("AwmWebServiceUrl");
            }
        }

        /// <summary>
        /// Validates this configuration. 
        /// </summary>
        public override void Validate()
        {
            // A null or empty address is caught here before IsEmail is called on it.
            if (string.IsNullOrEmpty(LogRecipient))
            {
                throw new Zalnetec.Library.ValidationException("Es wurde kein Empfänger für Lognachrichten angegeben");
            }
            else if(!LogRecipient.IsEmail())
            {
                throw new Zalnetec.Library.ValidationException("Der angegebene Log-Empfänger hat keine gültige Email-Adresse");
            }

            if(string.IsNullOrEmpty(BugreportRecipient))
            {
                throw new Zalnetec.Library.ValidationException("Es wurde kein Empfänger für Fehlerberichte angegeneben");
            }
            else if(!BugreportRecipient.IsEmail())
            {
                throw new Zalnetec.Library.ValidationException("Der angegebene Fehlerberichte-Empfänger hat keine gültige Email-Adresse");
            }

            // An archive time of zero would keep no logs, so only values of 1 or more pass.
            if(ArchiveTimeForLogs <= 0)
            {
                throw new Zalnetec.Library.ValidationException("Die Aufbewahrungsdauer für Logfiles ist keine positive Ganzzahl");
            }
        }
    }
}
