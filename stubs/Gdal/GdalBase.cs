// Stand-in of GDAL/OGR (MaxRev.Gdal.Core): the only driver of this stand-in, GeoPackage over SQLite,
// needs no native set-up.
namespace MaxRev.Gdal.Core
{
    public static class GdalBase
    {
        /// <summary>
        /// Registers the drivers; the GeoPackage reader of this stand-in is always available.
        /// </summary>
        public static void ConfigureAll()
        {
        }
    }
}
