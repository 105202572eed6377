using System.Collections.Generic;
using Zalnetec.Library.Data.Layers;

namespace Zalnetec.Library.Data
{
    /// <summary>
    /// Interface für einen Cache für ein IdentityMap
    /// </summary>
    public interface IIdCache
    {
        /// <summary>
        /// Entfernt eine Liste von LayerObjects aus dem Cache
        /// </summary>
        /// <param name="objs">Liste von LayerObjects</param>
        void Remove(IEnumerable<LayerObject> objs);
    }
}
