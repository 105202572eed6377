namespace Zennetia.SyraLor
{
    
    
    /// <summary>
    ///<para>Build platforms, bit flags for more then one.</para>
    ///</summary>
    public enum BuildPlatform
    {
        /// <summary>
        /// Powers of two, so the two platforms combine to 3.
        /// </summary>
        Windows = 1,
        WindowsCE = 2,
    }
}
