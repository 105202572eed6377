/*
 * Data shapes for custom data layers, exchanged through the project's JSON serializer: a layer
 * holds columns, indexes, tables and metadata, and each index refers to one column. Members marked
 * Serialize are exchanged, and those also marked OptionalMember may be absent. The only logic is
 * on CustomLayer, where UseReverseGC is derived from the reverse geocode table name and
 * FormatGISObjectToString fills a brace template with attribute values from a GISObject.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    using System;
    using System.Collections.Generic;
    
    [Zennetia.SyraLor.Internal.JSONSerializable(UseAssembly = "CustomData")]
    public class CustomDataTable
    {
        public CustomDataTable()
        {
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string Name { get; set; }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string TableName { get; set; }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string GeometryType { get; set; }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public CustomDataColumn[] Columns { get; set; }
    }
    
    [Zennetia.SyraLor.Internal.JSONSerializable(UseAssembly = "CustomData")]
    public class CustomDataColumn
    {
        private string m_Name;
        
        private ColumnType m_DataType;
        
        private string m_DisplayName;
        
        public CustomDataColumn()
        {
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public ColumnType DataType
        {
            get { return this.m_DataType; }
            set { this.m_DataType = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string DisplayName
        {
            get { return this.m_DisplayName; }
            set { this.m_DisplayName = value; }
        }
    }
    
    /// <summary>
    /// Lo and Hi are stored as plain doubles; nothing here checks that Lo is below Hi.
    /// </summary>
    [Zennetia.SyraLor.Internal.JSONSerializable(UseAssembly = "CustomData")]
    public class Index
    {
        private string m_Name;
        
        private double m_Lo;
        
        private double m_Hi;
        
        private CustomDataColumn m_Column;
        
        public Index()
        {
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public double Lo
        {
            get { return this.m_Lo; }
            set { this.m_Lo = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public double Hi
        {
            get { return this.m_Hi; }
            set { this.m_Hi = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public CustomDataColumn Column
        {
            get { return this.m_Column; }
            set { this.m_Column = value; }
        }
    }
    
    [Zennetia.SyraLor.Internal.JSONSerializable(UseAssembly = "CustomData")]
    public class CustomLayer
    {
        private string m_Name;
        
        private string m_DisplayName;

        private Index m_DefaultIndex;
        
        private CustomDataColumn[] m_Columns;

        private Index[] m_Indices;
        
        private CustomDataTable[] m_Tables;

        private string m_reverseGeoCodeTableName;
        
        private string m_DatasetHash;

        private Zennetia.SyraLor.BoundingBox m_BoundingRegion;
        
        private string m_LastUpdate;
        
        public CustomLayer()
        {
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }

        [Zennetia.SyraLor.Internal.OptionalMember]
        [Zennetia.SyraLor.Internal.Serialize]
        public string DisplayName
        {
            get { return this.m_DisplayName; }
            set { this.m_DisplayName = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public Index DefaultIndex
        {
            get { return this.m_DefaultIndex; }
            set { this.m_DefaultIndex = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public CustomDataColumn[] Columns
        {
            get { return this.m_Columns; }
            set { this.m_Columns = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public Index[] Indices
        {
            get { return this.m_Indices; }
            set { this.m_Indices = value; }
        }
        
        [Zennetia.SyraLor.Internal.OptionalMember]
        [Zennetia.SyraLor.Internal.Serialize]
        public CustomDataTable[] Tables
        {
            get { return this.m_Tables; }
            set { this.m_Tables = value; }
        }

        /// <summary>
        /// Derived and not marked Serialize, so it is recomputed from ReverseGeocodeTableName each
        /// time and never sent on its own.
        /// </summary>
        public bool UseReverseGC
        {
            get { return !string.IsNullOrEmpty(this.ReverseGeocodeTableName); }
        }

        [Zennetia.SyraLor.Internal.Serialize, Zennetia.SyraLor.Internal.OptionalMember]
        public string ReverseGeocodeTableName
        {
            get { return this.m_reverseGeoCodeTableName; }
            set { this.m_reverseGeoCodeTableName = value; }
        }

        [Zennetia.SyraLor.Internal.Serialize]
        public string DatasetHash
        {
            get { return this.m_DatasetHash; }
            set { this.m_DatasetHash = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize, Zennetia.SyraLor.Internal.OptionalMember]
        public Zennetia.SyraLor.BoundingBox BoundingRegion
        {
            get { return this.m_BoundingRegion; }
            set { this.m_BoundingRegion = value; }
        }
        
        [Zennetia.SyraLor.Internal.Serialize]
        public string LastUpdate
        {
            get { return this.m_LastUpdate; }
            set { this.m_LastUpdate = value; }
        }

        [Zennetia.SyraLor.Internal.OptionalMember, Zennetia.SyraLor.Internal.Serialize] 
        public string FormatString { get; set; }

        /// <summary>
        /// Each brace token is looked up by the text inside the braces, and a missing value becomes
        /// an empty string. For example, with FormatString "{Name} ({Id})", Name "Main St" and no
        /// Id, the tokens map to "Main St" and "", and the result is "Main St ()".
        /// </summary>
        public string FormatGISObjectToString(GISObject data)
        {
            string remainingStr = FormatString;
            string finalResultStr = FormatString;
            Dictionary<string, string> replaceMappings = new Dictionary<string, string>();
            int start = remainingStr.IndexOf('{', 0);
            int end = remainingStr.IndexOf('}', 0);
            while (start != -1 && end != -1)
            {
                // Token spans from the first '{' to the first '}' of the remaining text, braces
                // included, and serves as the search key for the replacement pass.
                string token = remainingStr.Substring(start, end-start+1);
                string valueToGet = token.Trim(new char[] { '{', '}' });
                if (data[valueToGet] != null)
                {
                    replaceMappings[token] = data[valueToGet].ToString();
                }
                else {
                    replaceMappings[token] = string.Empty;
                }
                // Scanning continues after the closing brace, so tokens are found left to right
                // without rereading text already handled.
                remainingStr = remainingStr.Substring(end + 1);
                start = remainingStr.IndexOf('{', 0);
                end = remainingStr.IndexOf('}', 0);
            }
            // Replace substitutes every occurrence, so a token that appears twice in the template
            // is filled in both places from one mapping entry.
            foreach (string key in replaceMappings.Keys)
            {
                finalResultStr = finalResultStr.Replace(key, replaceMappings[key]);
            }
            return finalResultStr;
        }
    }
}
