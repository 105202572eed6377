namespace Zennetia.SyraLor
{
    
    
    /// <summary>
    ///<para>Specifies how to handle clicking and dragging on an IMapControl based control.</para>
    ///</summary>
    public enum DragBehavior
    {
        
        /// <summary>
        ///<para>No behavior is done for events involving the drag.</para>
        ///</summary>
        None = 0,
        
        /// <summary>
        ///<para>A box will be drawn and Box behavior events bubbled.</para>
        ///</summary>
        Box = 1,
        
        /// <summary>
        ///<para>The map will be dragged around and PanChanged events bubbled.</para>
        ///</summary>
        Hand = 2,
    }
}
