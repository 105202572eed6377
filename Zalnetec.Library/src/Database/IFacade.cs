/*
 * Describes database access for LayerObject types: getting a connection, loading one object by id
 * or by name, reading and updating an object cache, getting a typed Broker, and deleting or saving
 * single items, item collections or id collections. Most Get, Delete and Save overloads come in
 * pairs, one taking a caller-supplied IDbConnection and one without, so a caller can run several
 * calls on a single connection it holds.
 */
using Zalnetec.Library.Data.Layers;
using System.Collections.Generic;
using System.Data;

namespace Zalnetec.Library.Database
{
    public interface IFacade
    {
        /// <summary>
        /// openConnection defaults to true.
        /// </summary>
        IDbConnection GetConnection(bool openConnection = true);
        T Get<T>(IDbConnection connection, int id) where T : LayerObject;
        T Get<T>(IDbConnection connection, string name) where T : LayerObject;
        T GetFromCache<T>(int id) where T : LayerObject;
        void RemoveFromCache<T>(T item) where T : LayerObject;
        void RemoveFromCache<T>(IReadOnlyCollection<T> items) where T : LayerObject;
        /// <summary>
        /// Removes cache entries by id alone, without needing the objects.
        /// </summary>
        void RemoveFromCache<T>(IReadOnlyCollection<int> ids) where T : LayerObject;
        Broker<T> GetBroker<T>() where T : LayerObject;
        void AddToCache<T>(T item) where T : LayerObject;
        void AddToCache<T>(IReadOnlyCollection<T> items) where T : LayerObject;
        void Delete<T>(T item) where T : LayerObject;
        void Delete<T>(int id) where T : LayerObject;
        void Delete<T>(IDbConnection connection, T item) where T : LayerObject;
        void Delete<T>(IDbConnection connection, int id) where T : LayerObject;
        void Delete<T>(IReadOnlyCollection<T> items) where T : LayerObject;
        void Delete<T>(IReadOnlyCollection<int> id) where T : LayerObject;
        void Delete<T>(IDbConnection connection, IReadOnlyCollection<T> items) where T : LayerObject;
        void Delete<T>(IDbConnection connection, IReadOnlyCollection<int> id) where T : LayerObject;
        void Save<T>(T item) where T : LayerObject;
        void Save<T>(IDbConnection connection, T item) where T : LayerObject;
        void Save<T>(IReadOnlyCollection<T> items) where T : LayerObject;
        void Save<T>(IDbConnection connection, IReadOnlyCollection<T> items) where T : LayerObject;
    }
}
