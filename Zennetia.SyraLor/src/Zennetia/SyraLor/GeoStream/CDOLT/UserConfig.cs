/*
 * Holds one user's layers and GeoStream server setting as an XML file. It uses the same file
 * pattern as LayerConfig: Load returns null for a missing file, Create returns an unsaved new
 * config only when the file is absent, and Save keeps a .bak copy before overwriting. Layer
 * lookups compare names case-insensitively with the invariant culture, so "Roads" and "ROADS" are
 * the same layer. AddLayer uses that lookup to replace an existing layer of the same name or else
 * add the new one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Reflection;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.CDOLT
{
    [XmlRoot("UserData")]
    public class UserConfig
    {
        /// <summary>
        /// These defaults mean a new config has an empty server string and no layers, rather than
        /// nulls.
        /// </summary>
        private UserConfig() 
        {
            GeoStreamServer = string.Empty;
            Layers = new List<CDOLTLayer>();
        }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlArrayItem("Layer")]
        public List<CDOLTLayer> Layers { get; set; }

        [XmlAttribute, OptionalMember]
        public string GeoStreamServer { get; set; }

        /// <summary>
        /// The file path that Load or Create set and that Save writes to; it is not stored in the
        /// XML.
        /// </summary>
        [XmlIgnore]
        string _fileName;

        public static UserConfig Load(string userDataFileName)
        {
            UserConfig config = null;
            if (File.Exists(userDataFileName))
            {
                using (XmlReader reader = XmlReader.Create(userDataFileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UserConfig));
                    config = (UserConfig)serializer.Deserialize(reader);
                    config._fileName = userDataFileName;
                }
            }
            return config;
        }

        public static UserConfig Create(string userDataFileName)
        {
            UserConfig config = null;
            if (!File.Exists(userDataFileName))
            {
                config = new UserConfig();
                config._fileName = userDataFileName;
                config.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            }
            return config;
        }

        public void AddLayer(CDOLTLayer layer)
        {
            // Adding a layer whose name matches one already present replaces that layer, so the
            // name appears in the list only once.
            if (Contains(layer.LayerName))
            {
                ReplaceLayer(layer.LayerName, layer);
            }
            else
            {
                Layers.Add(layer);
            }
        }

        public bool RemoveLayer(string layerName)
        {
            CDOLTLayer l = null;
            // Only the first layer whose name matches, ignoring case, is removed.
            foreach( CDOLTLayer _l in Layers)
            {
                if( string.Compare( _l.LayerName, layerName, true, CultureInfo.InvariantCulture  )== 0)
                {
                    l = _l;
                    break;
                }
            }
            if (l != null)
            {
                Layers.Remove(l);
            }

            return l != null;
        }

        public void ReplaceLayer(string oldLayer, CDOLTLayer newLayer)
        {
            CDOLTLayer l = this.GetLayer(oldLayer);
            if (l == null)
            {
                // An unknown oldLayer name leaves the list unchanged and does not add newLayer.
                return;
            }

            Layers.Remove(l);
            // The replacement goes to the end of the list, not to the removed layer's position.
            Layers.Add(newLayer);
        }

        public bool Contains(string layerName)
        {
            foreach (CDOLTLayer l in Layers)
            {
                if (string.Compare(l.LayerName, layerName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first layer whose name matches, ignoring case, or null when none matches.
        /// </summary>
        public CDOLTLayer GetLayer(string layerName)
        {
            foreach (CDOLTLayer l in Layers)
            {
                if (string.Compare(l.LayerName, layerName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return l;
                }
            }

            return null;
        }

        public void Save()
        {
            if (System.IO.File.Exists(_fileName))
            {
                // The backup replaces any earlier .bak, so only the state before the latest save
                // is kept.
                string backupName = System.IO.Path.ChangeExtension(_fileName, "bak");
                if (System.IO.File.Exists(backupName))
                {
                    System.IO.File.Delete(backupName);
                }
                System.IO.File.Copy(_fileName, backupName);
            }
            using (TextWriter textWriter = new StreamWriter(_fileName))
            {
                XmlSerializer userdataSerializer = new XmlSerializer(typeof(UserConfig));
                userdataSerializer.Serialize(textWriter, this);
            }
        }
    }
}
