/*
 * Three int fields, route class, radius and index count, for native NewClassificationData.
 */
namespace Zennetia.SyraLor.Internal
{
    [MakeNativeStruct("routing/network/new_classification_data_gen.h", "NewClassificationData")]
    public struct NewClassificationData
    {
        public int RouteClass;
        public int Radius;
        public int NumIndexes;
    }
}
