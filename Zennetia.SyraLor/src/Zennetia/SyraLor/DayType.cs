namespace Zennetia.SyraLor
{
    using System;
    
    /// <summary>
    ///The DayType class is used with the 
    ///<see cref="T:Zennetia.SyraLor.TimeFrame" /> 
    ///class to define the day on which the profile will commence calculation.
    ///</summary>
    [Zennetia.SyraLor.Internal.MakeNativeEnum("daytype.h", "DayType", "DayType")]
    public enum DayType
    {
        
        /// <summary>
        ///The hour of profile will commence calculations on this day of the week.
        ///</summary>
        DayOfWeek = 0,
        
        /// <summary>
        ///The hour of profile will commence calculations on this day of the month (DD).
        ///</summary>
        DayOfMonth = 1,
    }
}
