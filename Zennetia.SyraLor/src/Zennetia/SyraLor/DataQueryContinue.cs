namespace Zennetia.SyraLor
{
    /// <summary>
    /// A filter's answer while a query delivers results.
    /// </summary>
    public enum DataQueryContinue
    {
        /// <summary>Go on: more results are wanted.</summary>
        KeepGoing = 0,

        /// <summary>Stop at once, after this result.</summary>
        Stop = 1,

        /// <summary>
        /// Enough results: finish the area being searched, but search no larger area after it.
        /// </summary>
        FinishStep = 2,
    }
}
