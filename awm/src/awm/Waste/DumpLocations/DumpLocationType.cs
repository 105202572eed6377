/*
 * Layer object type for dump locations that carries only a bitmap icon.
 */
using System.Drawing;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste.DumpLocations
{
    public class DumpLocationType : LayerObject
    {
        public Bitmap Icon { get; set; }
    }
}
