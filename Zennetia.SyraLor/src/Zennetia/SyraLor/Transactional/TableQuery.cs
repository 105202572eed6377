using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Transactional
{
    /// <summary>
    /// A request of the engine for the features of a table (while it renders or searches a
    /// transactional repository), and the place the answer goes.
    /// </summary>
    internal unsafe class TableQuery
    {
        private readonly NativeTableQuery* query;

        internal TableQuery(NativeTableQuery* query)
        {
            this.query = query;
            TableName = query->m_tableName == IntPtr.Zero ? string.Empty : StringUtil.FromNativeUtf8(query->m_tableName);
            if (TableName.StartsWith("gbtx_", StringComparison.Ordinal))
                TableName = TableName.Substring(5);
        }

        /// <summary>
        /// The table asked for, without its gbtx_ prefix.
        /// </summary>
        internal string TableName { get; private set; }

        internal bool WantPolygons
        {
            get { return (query->m_featureMask & FeatureType.Polygon) != 0; }
        }

        internal bool WantPoints
        {
            get { return (query->m_featureMask & FeatureType.Point) != 0; }
        }

        /// <summary>
        /// Hands the features to the engine, in memory of the query's allocator.
        /// </summary>
        internal void AddData(List<GISObject> features)
        {
            var array = (GBMarshalHelper.NativeFeature**)GBMarshalHelper.Alloc(query->m_alloc, IntPtr.Size * Math.Max(1, features.Count));
            for (int i = 0; i < features.Count; i++)
                array[i] = features[i].ToNative(query->m_alloc);
            query->m_features = array;
            query->m_numFeatures = features.Count;
        }
    }
}
