namespace Zennetia.SyraLor
{
    using System;
    
    /// <summary>
    ///<para>The method used by <c><see cref="M:Zennetia.SyraLor.Configuration.GetTimeDelegate(Zennetia.SyraLor.GetTimeDelegate)" /></c> as the default for newly constructed objects</para>
    ///</summary>
    /// <returns>the current time (if non-UTC assumed local time)</returns>
    /// <sample>mapping-4-1.cs</sample>
    public delegate System.DateTime GetTimeDelegate();
}
