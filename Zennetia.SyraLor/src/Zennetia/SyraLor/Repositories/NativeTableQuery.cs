/*
 * Native TableQuery layout, packed to 8 bytes: an allocator, a table name, a feature mask, and an
 * array of feature pointers with its count.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// Native layout of a query against a map table.
    /// </summary>
    [MakeNativeStruct("tablequery_gen.h", "TableQuery", pack = 8)]
    internal struct NativeTableQuery
    {
        [NativeInterop.TypeName("Allocator*")]
        internal IntPtr m_alloc;

        [NativeInterop.TypeName("const char*")]
        internal IntPtr m_tableName;

        internal FeatureType m_featureMask;

        /// <summary>
        /// Reading this pointer field requires an unsafe context.
        /// </summary>
        [NativeInterop.TypeName("NativeFeature**")]
        internal unsafe GBMarshalHelper.NativeFeature** m_features;

        internal int m_numFeatures;
    }
}
