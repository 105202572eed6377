/*
 * A fixed set of two named merge choices for point objects: averaged and not merged. The private
 * constructor allows no others, and each closed type T has its own instances. Values lists None
 * first.
 */
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Gis;
using zalnetec.awm.Data;

namespace zalnetec.awm.Gis
{
    public sealed class PositionMergeStrategy<T> : MergeStrategy where T : PointObject
    {
        private PositionMergeStrategy(string name) : base(name) { }

        public static PositionMergeStrategy<T> Middle = new PositionMergeStrategy<T>("Gemittelt");
        public static PositionMergeStrategy<T> None = new PositionMergeStrategy<T>("Nicht vereinen");

        public static PositionMergeStrategy<T>[] Values = new[] { None, Middle };
    }
}
