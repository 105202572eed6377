/*
 * Native LinkClassifierParams layout: a route count per class tile, a bounding area, and three
 * short-valued export switches.
 */
namespace Zennetia.SyraLor.Internal
{
    [MakeNativeStruct("routing/linkclassification/linkclassifierparams.h", "LinkClassifierParams")]
    public struct LinkClassifierParams
    {
        public uint RoutesPerClassTile;
        public Rectangle Area;
        public short RawExport;
        public short RtreeExport;
        public short WktExport;
    }
}
