namespace Zennetia.SyraLor
{
    using System;
    
    /// <summary>
    ///<para>A set of flags indicating the features which must be supported by the current
    ///    MapRenderer for an Extension to work with it</para>
    ///</summary>
    [Flags()]
    public enum FeatureSupport
    {
        /// <summary>
        /// Flags: an extension that needs mapping and reverse geocoding requires 3 (1 | 2).
        /// </summary>
        SupportNone = 0,
        SupportMapping = 1,
        SupportReverseGeocoding = 2,
        SupportForwardGeocoding = 4,
        SupportRouting = 8,
    }
}
