namespace Zennetia.SyraLor
{
    using System;
    
    
    /// <summary>
    ///<para>Specifies whether to create a foreground or background thread.</para>
    ///</summary>
    [Obsolete("GBThread does not support non-background threads")]
    public enum BackgroundThread
    {
        
        /// <summary>
        ///<para>Create a background thread.</para>
        ///</summary>
        True = 0,
    }
}
