/*
 * Base class for optimizations: it holds database connection settings and an overwrite flag, and
 * turns both into an XML document. Each property setter hands the old and new value to SetDirty,
 * then stores the value, then raises a change notification. Serialize names the root element after
 * the runtime subclass. It nests the database settings in a child element, and subclasses can
 * override it to add their own data.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Data;
using System;
using System.Xml;
using zalnetec.awm.Protocols.Iop;

namespace zalnetec.awm.Optimizations
{
    [Serializable()]
    [FriendlyName("Die", "Optimierung", "Die", "Optimierungen")]
public abstract class AbstractOptimization : StateObject, IOptimusSerialization
    {
        private DatabaseAccessConfiguration databaseAccess;
        private bool overwriteResults = false;

        public DatabaseAccessConfiguration DatabaseAccess
        {
            get
            {
                return databaseAccess;
            }
            set
            {
                // SetDirty must run before the assignment, because it is the only point where the
                // old value is still in the field.
                this.SetDirty(databaseAccess, value);
                databaseAccess = value;
                OnPropertyChanged("DatabaseAccess");
            }
        }

        public bool OverwriteResults
        {
            get
            {
                return overwriteResults;
            }
            set
            {
                SetDirty(overwriteResults, value);
                overwriteResults = value;
                OnPropertyChanged("OverwriteResults");
            }
        }

		/// <summary>
		/// DatabaseAccess must be set before this is called, since its properties are read without
		/// a null check. The root element takes the concrete type's name, so a subclass named X
		/// yields an element named X.
		/// </summary>
		public virtual XmlDocument Serialize()
        {
            XmlDocument optimusDocument = new XmlDocument();
            XmlElement optimusElement = optimusDocument.CreateElement(GetType().Name);
            // bool.ToString() writes "True" or "False".
            optimusElement.SetAttribute("overwriteResults", OverwriteResults.ToString());

            XmlElement databaseAccessConfigurationElement = optimusDocument.CreateElement("DatabaseAccess");
            databaseAccessConfigurationElement.SetAttribute("databaseHostname", databaseAccess.DatabaseHostname);
            databaseAccessConfigurationElement.SetAttribute("databaseUsername", databaseAccess.DatabaseUsername);
            databaseAccessConfigurationElement.SetAttribute("databasePassword", databaseAccess.DatabasePassword);
            databaseAccessConfigurationElement.SetAttribute("databaseName", databaseAccess.DatabaseName);

            optimusDocument.AppendChild(optimusElement);
            optimusElement.AppendChild(databaseAccessConfigurationElement);

            return optimusDocument;
        }
    }
}
