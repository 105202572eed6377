/*
 * Repository kinds with explicit values 1 to 6, so zero matches no member.
 */
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Syralor
{
    public enum SyralorRepositoryType
    {
        Local = 1,
        Geostream = 2,
        GeostreamAerial = 3,
        Basemap = 4,
        BasemapAerial = 5,
        BasemapAerialWithoutLabels = 6
    }
}
