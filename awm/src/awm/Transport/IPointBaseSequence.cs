using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Transport
{
    /// <summary>
    /// Verwaltungsklasse für einzelne PointBase-Instanzen
    /// </summary>
    /// <typeparam name="T">Art des Punktes</typeparam>
    public interface IPointBaseSequence<T> : IList<T> where T: PointBase
    {
        /// <summary>
        /// Adds or removes several points in one call; GetRange returns the points between two
        /// indices.
        /// </summary>
        void Remove(IReadOnlyCollection<T> range);

        void Add(IReadOnlyCollection<T> items);

        IReadOnlyCollection<T> GetRange(int from, int to);
    }
}
