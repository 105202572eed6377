/*
 * Number of loaders. Each value equals its count, so (int)Loaders.Drei is 3, running from Keiner
 * at 0 to Fünf at 5.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Simulations.Crews
{
    /// <summary>
    /// Anzahl der Lader.
    /// </summary>
    public enum Loaders
    {
        Keiner = 0,
        Einer = 1,
        Zwei = 2,
        Drei = 3,
        Vier = 4,
        Fünf = 5,
    }
}
