/*
 * Filters point lists by their PointBaseType and thins lists by keeping points at a fixed step.
 * Each method builds and returns a new List, so the source collection is never modified. The
 * single-type helpers wrap the type in a one-element list and pass it to the plural versions.
 */
using Zalnetec.Library.Extensions;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Trackings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport
{
    public static class PointBaseExtensions
    {
        public static IList<T> WithPointBaseType<T>(this IEnumerable<T> list, PointBaseType type) where T : PointBase
        {
            // List<PointBaseType> satisfies both the IReadOnlyCollection and IList parameters of
            // the plural methods.
            return WithPointBaseTypes(list, new List<PointBaseType>() { type });
        }

        public static IList<T> NotWithPointBaseType<T>(this IEnumerable<T> list, PointBaseType type) where T : PointBase
        {
            return NotWithPointBaseTypes(list, new List<PointBaseType>() { type });
        }

        public static IList<T> WithPointBaseTypes<T>(this IEnumerable<T> list, IReadOnlyCollection<PointBaseType> types) where T : PointBase
        {
            return list.Where(i => types.Contains(i.Type)).ToList();
        }

        /// <summary>
        /// The result keeps the source order; an empty list or an empty type list returns the same
        /// items or none, respectively.
        /// </summary>
        public static IList<T> NotWithPointBaseTypes<T>(this IEnumerable<T> list, IList<PointBaseType> types) where T : PointBase
        {
            var result = new List<T>();

            foreach (var item in list)
            {
                if (!types.Contains(item.Type))
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Keeps every density-th item and always the last one; a density of zero or less keeps
        /// everything. For example, 10 items with density 3 keep indexes 0, 3, 6 and 9.
        /// </summary>
        public static IList<T> FilterByDensity<T>(this IList<T> list, int density) where T : PointObject
        {
            // Setting density to 1 keeps the modulo below from dividing by zero and keeps every
            // item.
            if (density <= 0)
            {
                density = 1;
            }
            var result = new List<T>();
            for (int i = 0; i < list.Count; i++)
            {
                // The last item is added even when it falls off the step. For example, 10 items
                // with density 4 keep indexes 0, 4, 8 and 9.
                if (i % density == 0 || i == list.Count - 1)
                {
                    result.Add(list[i]);
                }
            }
            return result;
        }

    }
}
