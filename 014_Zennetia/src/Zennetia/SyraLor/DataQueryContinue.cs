namespace Zennetia.SyraLor
{
    /// <summary>
    /// A filter's answer while a query delivers results: go on, or stop after this result.
    /// </summary>
    public enum DataQueryContinue
    {
        KeepGoing = 0,
        Stop = 1,
    }
}
