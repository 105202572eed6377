namespace NativeInterop
{
    /// <summary>
    ///Represents a method that determines when to cancel an abortable operation.
    ///</summary>
    /// <returns>
    ///True to abort the operation, or false to continue as normal.
    ///</returns>
    /// <param name="e">Argument information about the current status of the abortable operation.</param>
    internal delegate bool EventFilter(FetchRequest e);
}
