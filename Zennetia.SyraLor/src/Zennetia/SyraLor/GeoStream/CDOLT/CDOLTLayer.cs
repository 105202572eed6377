/*
 * Holds one custom data layer's description as XML: it is built from an uploaded CustomLayer plus
 * the paths of its data file and style file, and ToCustomLayer turns it back into that form. The
 * layer's access record, a LayerConfig, is opened lazily through Config from the file named by
 * LayerConfigName in the custom data folder. Rename changes the layer name and, when a config
 * exists, moves that config to a file named after the owner and the new name. XAttributes and
 * XElements catch any XML attributes and elements the serializer does not map, so they are kept
 * when the layer is read and written back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Internal;
using System.IO;


namespace Zennetia.SyraLor.GeoStream.CDOLT
{
    [XmlRoot("Layer")]
    public class CDOLTLayer
    {
        /// <summary>
        /// Every public constructor chains here, so Indexes always starts as an empty list rather
        /// than null.
        /// </summary>
        private CDOLTLayer() { Indexes = new List<Index>(); }

        public CDOLTLayer(string layerName) : this()
        {
            // A null or empty name is rejected with an exception, so a layer built this way always
            // has a name.
            if (string.IsNullOrEmpty(layerName))
            {
                throw new ArgumentNullException("Layer must have a valid name.");
            }

            LayerName = layerName;
        }

        public CDOLTLayer(CustomLayer dtoLayer, string GBFSFilePath, string CAMFilePath)
            : this()
        {
            LayerName = dtoLayer.Name;
            DisplayName = dtoLayer.DisplayName;
            // Only the file names are kept and the directories are dropped, e.g. a style path
            // "uploads\roads.cam" is stored as "roads.cam".
            StyleName = Path.GetFileName(CAMFilePath);
            FileName = Path.GetFileName(GBFSFilePath);

            long hash = 0;
            // If the DTO hash is missing or not a valid 64-bit number, TryParse leaves hash at 0,
            // so 0 is stored instead of an exception being thrown.
            Int64.TryParse(dtoLayer.DatasetHash, out hash);
            DatasetHash = hash;
            // The stamp is the current UTC time in ticks, and ToCustomLayer sends it back as a
            // decimal string.
            LastUpdate = DateTime.Now.ToUniversalTime().Ticks;
            ReverseGeocodeTableName = dtoLayer.ReverseGeocodeTableName;
            FormatString = dtoLayer.FormatString;

            if (dtoLayer.BoundingRegion != null)
            {
                BoundingRegion = dtoLayer.BoundingRegion;
            }

            if (dtoLayer.DefaultIndex != null)
            {
                DefaultIndex = dtoLayer.DefaultIndex;
                // The default index becomes the only entry in Indexes; without a default index,
                // Indexes stays the empty list from the private constructor.
                Indexes = new List<Index>();
                Indexes.Add(DefaultIndex);
            }

            // Columns and Tables stay null when the DTO has none or an empty array, which makes
            // IsValid false for a layer without columns.
            if (dtoLayer.Columns != null && dtoLayer.Columns.Length > 0)
            {
                Columns = dtoLayer.Columns;
            }

            if (dtoLayer.Tables != null && dtoLayer.Tables.Length > 0)
            {
                Tables = dtoLayer.Tables;
            }
        }

        [XmlAttribute]
        public string LayerName { get; set; }


        [XmlAttribute]
        public bool ReadOnly { get; set; }

        [XmlAttribute, OptionalMember]
        public string LayerConfigName { get; set; }

        /// <summary>
        /// Cache for Config; it is filled on the first read and then returned unchanged.
        /// </summary>
        [XmlIgnore]
        private LayerConfig _config;

        public LayerConfig Config
        {
            get
            {
                if (_config == null)
                {
                    // A layer with no config name has no access record, and null is returned every
                    // time without touching the disk.
                    if (string.IsNullOrEmpty(LayerConfigName))
                    {
                        return null;
                    }

                    string configFileName = LayerConfigName;
                    string layerConfigFile = Path.Combine(CDOLT.CustomDataFolder, configFileName);
                    if (File.Exists(layerConfigFile))
                    {
                        _config = LayerConfig.Load(layerConfigFile);
                    }
                    else
                    {
                        // A missing file gives a new config held only in memory; nothing is
                        // written until that config's Save is called.
                        _config = LayerConfig.Create(layerConfigFile);
                    }
                }
                return _config;
            }
        }

        public void Rename(string newName)
        {
            // The comparison is exact, so a change of case only, such as "roads" to "Roads", still
            // renames.
            if (newName == LayerName)
            {
                return;
            }
            LayerConfig oldConfig = Config;
            if (oldConfig == null)
            {
                LayerName = newName;
                return;
            }
            // For example, owner 42 and new name "Roads" give "42_Roads.config"; the config's
            // Rename deletes the old file and saves under this name.
            string configFileName = string.Format("{0}_{1}.config", oldConfig.Owner, newName);
            oldConfig.Rename(configFileName);
            LayerConfigName = configFileName;
            LayerName = newName;
        }

        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public string StyleName { get; set; }
        public long DatasetHash { get; set; }
        public long LastUpdate { get; set; }
        public BoundingBox BoundingRegion { get; set; }
        public CustomDataColumn[] Columns { get; set; }
        public Index DefaultIndex { get; set; }
        public List<Index> Indexes { get; set; }
        public CustomDataTable[] Tables { get; set; }
        public string ReverseGeocodeTableName { get; set; }
        public string FormatString { get; set; }

        public bool IsValid()
        {
            // A layer counts as valid only when it has a name and at least one column.
            return !string.IsNullOrEmpty(LayerName) && Columns != null && Columns.Length > 0;
        }

        [XmlAnyAttribute]
        public XmlAttribute[] XAttributes;

        [XmlAnyElement]
        public System.Xml.XmlElement[] XElements;

        public CustomLayer ToCustomLayer()
        {
            CustomLayer layer = new CustomLayer();
            layer.BoundingRegion = this.BoundingRegion;
            layer.Columns = this.Columns;
            layer.DatasetHash = this.DatasetHash.ToString();
            layer.DefaultIndex = this.DefaultIndex;
            // Indexes is copied into a new array, so later changes to the returned layer's Indices
            // do not touch this layer's list.
            layer.Indices = Indexes.ToArray();
            layer.LastUpdate = this.LastUpdate.ToString();
            layer.Name = this.LayerName;
            layer.DisplayName = this.DisplayName;
            layer.FormatString = this.FormatString;
            layer.ReverseGeocodeTableName = this.ReverseGeocodeTableName;
            layer.Tables = this.Tables;
            return layer;
        }
    }
}
