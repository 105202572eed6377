namespace Zennetia.SyraLor
{
    using System;
    
    /// <summary>
    /// Generated as a native enum with the Log prefix, so values must stay in step with the native
    /// header.
    /// </summary>
    [Zennetia.SyraLor.Internal.MakeNativeEnum("logset_gen.h", "LogSet", "Log")]
    [Flags()]
    internal enum DebugLogSet
    {
        
        None = 0,
        
        Other = 1,
        
        GeoCoder = 2,
        
        MemoryUsage = 4,
        
        Metrics = 8,
        
        Counter = 16,
        
        Route = 32,
        
        Renderers = 64,
        
        Allocators = 128,
        
        GeoStream = 256,
        
        Transactional = 512,
        
        Navigation = 1024,
        
        Mapping = 2048,
        
        /// <summary>
        /// 65535 sets bits 0 to 15, which covers every value from Other (1) to Mapping (2048).
        /// </summary>
        AllCommon = 65535,
        
        /// <summary>
        /// The detail categories start at bit 16, above the AllCommon mask.
        /// </summary>
        RouteDetail = 65536,
        
        Confidence = 131072,
        
        GeoStreamDebug = 262144,
        
        Projection = 524288,
        
        Directions = 1048576,
        
        GeoCoderDetail = 2097152,
        
        Repository = 4194304,
        
        // Just used for HTTP logging, via interop -- apparently it's too much to log at the
        // HTTP level under default settings.
        Interop = 268435456,
        
        /// <summary>
        /// 536870912 is bit 29.
        /// </summary>
        LinkClassifier = 536870912,
        
        // This should now cover all possibilities.
        AllInsane = 268435455,
    }
}
