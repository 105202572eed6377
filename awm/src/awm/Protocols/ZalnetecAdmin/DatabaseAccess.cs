/*
 * XML-serializable connection and login settings. XmlRoot fixes the root element name, and each
 * public property maps to an element of the same name.
 */
using System.Xml.Serialization;

namespace zalnetec.awm.Protocols.ZalnetecAdmin
{
    [XmlRoot("DatabaseAccess")]
    public class DatabaseAccess
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
    }
}
