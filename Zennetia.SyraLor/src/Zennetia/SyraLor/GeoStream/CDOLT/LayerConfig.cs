/*
 * Stores, as an XML file in the custom data folder, which user ids may use a layer and which id
 * owns it. Load returns null when the file is missing, and Create returns a new in-memory config
 * only when the file does not exist yet. Neither writes anything, so a caller must call Save after
 * changes. Save first copies the current file to a .bak next to it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Reflection;

namespace Zennetia.SyraLor.GeoStream.CDOLT
{
    [XmlRoot("LayerData")]
    public class LayerConfig
    {
        private LayerConfig() {
            Users = new List<ulong>();
        }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public bool HasOwner { get; set; }

        [XmlAttribute]
        public ulong Owner { get; set; }

        [XmlArrayItem("User")]
        public List<ulong> Users { get; set; }

        [XmlIgnore]
        public string FileName { get; set; }

        public static LayerConfig Load(string layerDataFileName)
        {
            LayerConfig layerConfig = null;
            if (File.Exists(layerDataFileName))
            {
                using (XmlReader reader = XmlReader.Create(layerDataFileName))
                {
                    XmlSerializer userdataSerializer = new XmlSerializer(typeof(LayerConfig));
                    layerConfig = (LayerConfig)userdataSerializer.Deserialize(reader);
                    layerConfig.FileName = layerDataFileName;
                }
            }
            return layerConfig;
        }

        public static LayerConfig Create(string layerDataFileName)
        {
            LayerConfig layerConfig = null;
            if (!File.Exists(layerDataFileName))
            {
                layerConfig = new LayerConfig();
                layerConfig.FileName = layerDataFileName;
                // ToString(4) stamps all four version parts, major.minor.build.revision.
                layerConfig.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            }
            return layerConfig;
        }

        public void AddUser(ulong user)
        {
            // The Contains check keeps each user id in the list at most once.
            if (!Users.Contains(user))
            {
                Users.Add(user);
            }
        }

        public bool RemoveUser(ulong user)
        {
            // Returns false when the id is not in the list.
            return Users.Remove(user);
        }

        /// <summary>
        /// The argument is a file name inside the custom data folder, not a layer name; the old
        /// file is deleted before the new one is written.
        /// </summary>
        public void Rename(string newName)
        {
            if (File.Exists(this.FileName))
            {
                File.Delete(this.FileName);
            }
            this.FileName = Path.Combine(CDOLT.CustomDataFolder, newName);
            this.Save();
        }

        public void Save()
        {
            if (System.IO.File.Exists(FileName))
            {
                // For example, "42_Roads.config" is backed up as "42_Roads.bak", replacing any
                // earlier backup.
                string backupName = System.IO.Path.ChangeExtension(FileName, "bak");
                if (System.IO.File.Exists(backupName))
                {
                    System.IO.File.Delete(backupName);
                }
                System.IO.File.Copy(FileName, backupName);
            }
            // The StreamWriter overwrites the whole file with the serialized object.
            using (TextWriter textWriter = new StreamWriter(FileName))
            {
                XmlSerializer userdataSerializer = new XmlSerializer(typeof(LayerConfig));
                userdataSerializer.Serialize(textWriter, this);
            }
        }
    }
}
