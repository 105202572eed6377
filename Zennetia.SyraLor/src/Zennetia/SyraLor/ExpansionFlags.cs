namespace Zennetia.SyraLor
{
    using System;
    
    /// <summary>
    ///The Expansion Flags for ReverseLink.
    ///Used to control the links connecting to the initial link.
    ///</summary>
    public enum ExpansionFlags
    {
        
        /// <summary>
        ///Continue to the next link on street change.
        ///</summary>
        ContinuesOnSyraLorStreetChange = 1,
        
        /// <summary>
        ///Continue to the next link on posted speed limit change.
        ///</summary>
        ContinuesOnSpeedLimitChange = 2,
        
        /// <summary>
        ///Continue to the next link on a directional change in the 
        ///name of the street.
        ///</summary>
        ContinuesOnCompassNameChange = 4,
        
        /// <summary>
        ///Continue on a name change of the street.
        ///</summary>
        ContinuesOnNameChange = 8,
        
        /// <summary>
        ///Continue on this street, even if limit on number of expansion links has been reached.
        ///</summary>
        ContinuesWhenHittingLinkCap = 16,
    }
}
