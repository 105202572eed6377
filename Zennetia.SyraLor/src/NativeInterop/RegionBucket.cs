using System.Collections.Generic;
using Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// A region (city, suburb, state, ...) of the location index of one country data set.
    /// </summary>
    internal class RegionBucket
    {
        internal RegionBucket(CountryData country)
        {
            CountryData = country;
        }

        /// <summary>
        /// The data set the region belongs to.
        /// </summary>
        internal CountryData CountryData { get; private set; }

        /// <summary>
        /// The offset of the region's node in the index.
        /// </summary>
        internal int Offset { get; set; }

        /// <summary>
        /// The offset of the parent region's node in the index.
        /// </summary>
        internal int ParentOffset { get; set; }

        /// <summary>
        /// The administrative level of the region.
        /// </summary>
        internal int Level { get; set; }

        /// <summary>
        /// 0 for a city, negative for a suburb, positive for larger regions.
        /// </summary>
        internal int Kind { get; set; }

        internal string Name { get; set; }

        /// <summary>
        /// The id of the region in its index: its offset.
        /// </summary>
        internal int Id
        {
            get { return Offset; }
        }

        /// <summary>
        /// The key the region is filed under in the mile marker and postcode tables.
        /// </summary>
        internal string ZipKey
        {
            get { return Name; }
        }

        /// <summary>
        /// The side of the street table the region's names are kept on.
        /// </summary>
        internal int Side { get; set; }

        /// <summary>
        /// The union of the region's bounding boxes.
        /// </summary>
        internal BoundingBox Bounds
        {
            get
            {
                BoundingBox bounds = new BoundingBox();
                foreach (BoundingBox box in CountryData.GetBoundingBoxes(this))
                {
                    bounds.Add(box.P1);
                    bounds.Add(box.P2);
                }
                return bounds;
            }
        }

        /// <summary>
        /// The region containing this one, or null for a top region.
        /// </summary>
        internal RegionBucket Parent
        {
            get
            {
                if (ParentOffset <= 0 || ParentOffset == Offset)
                    return null;
                return CountryData.GetRegionByOffset(new RegionBucket(CountryData) { Offset = ParentOffset });
            }
        }

        /// <summary>
        /// The names of the region and the regions containing it, smallest first.
        /// </summary>
        internal IList<string> GetNames()
        {
            return GetReversedNames();
        }

        /// <summary>
        /// The names of the region and the regions containing it; the largest region is last.
        /// </summary>
        internal List<string> GetReversedNames()
        {
            List<string> names = new List<string>();
            for (RegionBucket region = this; region != null; region = region.Parent)
                names.Add(region.Name);
            return names;
        }

        /// <summary>
        /// Whether two regions are different ones; two nulls are the same.
        /// </summary>
        internal static bool NotEqual(RegionBucket first, RegionBucket second)
        {
            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
                return !ReferenceEquals(first, second);
            return first.Offset != second.Offset || !Equals(first.CountryData, second.CountryData);
        }
    }
}
