namespace Zennetia.SyraLor
{
    
    
    /// <summary>
    ///<para>Indicates the style of the horizon.</para>
    ///</summary>
    public enum HorizonRenderType
    {
        
        /// <summary>
        ///<para>Shadows or muted colors of other map elements will draw over the top
        ///    of the horizon meaning it will appear slightly behind other elements.</para>
        ///</summary>
        Faded = 0,
        
        /// <summary>
        ///<para>No shading of other map elements will occur over the top of the horizon
        ///    and the color provided is the definitive color of the horizon.</para>
        ///</summary>
        SolidBox = 1,
    }
}
