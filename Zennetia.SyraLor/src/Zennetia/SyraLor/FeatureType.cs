namespace Zennetia.SyraLor
{
    using System;
    
    /// <summary>
    ///<para>Eg. importing MapInfo .tab files, FeatureType_gen.h, CZIPLoader.cpp doesn't log changes to this enum or its file</para>
    ///</summary>
    [Zennetia.SyraLor.Internal.MakeNativeEnum("FeatureType_gen.h", "FeatureType", "FT_")]
    [Flags()]
    [Zennetia.SyraLor.Internal.Unobfuscated()]
    public enum FeatureType
    {
        
        /// <summary>
        /// -1 sets every bit, so All contains each flag, including ones added later.
        /// </summary>
        All = -1,
        
        /// <summary>
        /// Generated into the native header with the FT_ prefix, so values must stay in step with
        /// it.
        /// </summary>
        None = 0,
        
        Line = 1,
        
        Polygon = 2,
        
        Point = 4,
        
        RampEnd = 8,
        
        PointAddress = 16,
        
        LabelTree = 32,
    }
}
