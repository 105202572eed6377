/*
 * A layer object type that adds no members of its own to LayerObject.
 */
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste.Management
{
    public class IndustryBranch : LayerObject
    {
    }
}
