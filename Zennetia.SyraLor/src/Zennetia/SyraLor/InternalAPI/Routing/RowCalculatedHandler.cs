namespace Zennetia.SyraLor.InternalAPI.Routing
{

    /// <summary>
    /// This is the row calculated event handler delegate. 
    /// </summary>
    public delegate void RowCalculatedHandler(object sender, RowCalculatedEventArgs args);
}
