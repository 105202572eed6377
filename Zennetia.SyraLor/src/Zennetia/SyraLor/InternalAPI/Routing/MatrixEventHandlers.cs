namespace Zennetia.SyraLor.InternalAPI.Routing
{
    /// <summary>
    /// Handles the event raised when a matrix has been calculated.
    /// </summary>
    public delegate void MatrixCalculatedHandler(object sender, MatrixEventArgs args);

    /// <summary>
    /// Handles the event raised while a matrix is being calculated.
    /// </summary>
    public delegate void MatrixCalculatingHandler(object sender, MatrixEventArgs args);
}
