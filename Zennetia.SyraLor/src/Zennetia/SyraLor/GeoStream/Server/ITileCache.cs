using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>Interface for a tile cache dealing with objects of type T.</summary>
    /// <remarks>
    /// A tile cache is a key-value store with an expiry date for each value.
    /// It also has a notion of the creation date of a value.
    /// </remarks>
    public interface ITileCache<T>
    {
        /// <summary> Puts the specified data into the cache along with its
        /// expiry date and the current date as the creation date.
        /// </summary>
        /// <param name="key">The key to put the data under.
        /// </param>
        /// <param name="expiry"> The expiry date for this tile. The tile will not
        /// be served after this date. Pass in DateTime.MaxValue for
        /// the tile to never expire.
        /// </param>
        /// <param name="tile"> The value to store in the cache.
        /// </param>
        void Put(string key, DateTime expiry, T tile);

        /// <summary>
        /// Puts the specified data into the cache along with its
        /// expiry date, the current date as the creation date and the specified tags.
        /// </summary>
        /// <param name="key">The key to put the data under.</param>
        /// <param name="expiry"> The expiry date for this tile. The tile will not
        /// be served after this date. Pass in DateTime.MaxValue for
        /// the tile to never expire.</param>
        /// <param name="tile">The value to store in the cache.</param>
        /// <param name="tags">The tags to associate with this tile.</param>
        void Put(string key, DateTime expiry, T tile, Dictionary<string, string> tags);

        /// <summary>Puts the specified data into the cache along with its
        /// expiry date.
        /// </summary>
        /// <param name="key">The key to put the data under.
        /// </param>
        /// <param name="creationDate"> The creation date of the tile.
        /// </param>
        /// <param name="tile"> The value to store in the cache.
        /// </param>
        void PutWithCreationDate(string key, DateTime creationDate, T tile);

        /// <summary> Tries to retrieve the specified value from the cache.
        /// If the data is not there or is expired, it should return false.
        /// </summary>
        /// <param name="key"> The key to retrieve the data from the cache for.
        /// </param>
        /// <param name="tile"> A reference variable that will have the retrieved object
        /// if the retrievel succeeds.
        /// </param>
        /// <returns> True if the value was found in the cache, false otherwise.
        /// </returns>
        bool TryGet(string key, out T tile);

        /// <summary> Tries to retrieve the specified value from the cache.
        /// If the data is not there or is expired, it should return false.
        /// If any tags are associated with the tile, then they will
        /// be set to true.
        /// </summary>
        /// <param name="key">The key to retrieve the data from the cache for.</param>
        /// <param name="tile">A reference variable that will have the retrieved object
        /// if the retrievel succeeds.</param>
        /// <param name="hasTags">True if the object had tags associated with it.</param>
        /// <returns>True if the value was found in the cache, false otherwise.</returns>
        bool TryGet(string key, out T tile, out bool hasTags);

        /// <summary>
        /// Same as TryGet with tags, but tileCreationFunc turns the cached stream into a T. The out
        /// modifier on the delegate's T lets a function made for a derived type stand in for a
        /// base-type one.
        /// </summary>
        bool TryGet(string key, TileCreationFunc<T> tileCreationFunc, out T tile, out bool hasTags);

        /// <summary> Tries to retrieve the specified value from the cache.
        /// If the data is not there or is created before a specific date, return false
        /// </summary>
        /// <param name="key"> The key to retrieve the data from the cache for.
        /// </param>
        /// <param name="minCreationDate"> The date before which this cache considers items deprecated.
        /// If the tile was created before this date, this cache will not serve it.
        /// </param>
        /// <param name="tile"> A referece variable that will have the retreived object
        /// it the retrieval succeeds.
        /// </param>
        /// <param name="creationDate"> True of the will only be true if this cache succeeds in 
        /// retreiving the tile.  This will be set to the time the item was created.
        /// </param>
        /// <returns> True if the value was found in the cache, flase otherwise.
        /// </returns>
        bool TryGet(string key, DateTime minCreationDate, out T tile, out DateTime creationDate);

        /// <summary> Tries to retreive the specified value from the cache.
        /// If the data is not there or is created before a specific date, return false.
        /// </summary>
        /// <param name="key"> The key to retrieve the data from the cache for.
        /// </param>
        /// <param name="minCreationDate"> The date before which this cache considers items deprecated.
        /// If the tile was created before this date, this cache will not serve it.
        /// </param>
        /// <param name="tile"> A reference variable that will have the retreived object
        /// if the retrieval succeeds.
        /// </param>
        /// <param name="creationDate"> True if the tile will only be true if this cache suceeds in 
        /// retreiving the tile.  THis will be set to the time the item was created.
        /// </param>
        /// <param name="wasExpired"> True if the item was expired when retrieved.
        /// </param>
        /// <returns> True if the value was found in the cache, false otherwise.
        /// </returns>
        bool TryGet(string key, DateTime minCreationDate, out T tile, out DateTime creationDate, out bool wasExpired);

        /// <summary>Tries to retrieve the specified value from the cache.
        /// If the data is not there or created before a specific date, return false
        /// </summary>
        /// <param name="key">The key to retrieve the data for the cache for.</param>
        /// <param name="minCreationDate">The date before which this cache considers items deprecated.
        /// If the tile was created before this date this cache will not serve it.</param>
        /// <param name="acceptExpired">True if expired tiles should be returned.</param>
        /// <param name="tile">A referece value that will have the retreived object
        /// if the retrieval succeeds.</param>
        /// <param name="creationDate">True if the tile will only be true if this cache succeeds in 
        /// retreiving the tile.  THis will be set to the time the item was created.</param>
        /// <param name="wasExpired">True if the item was expired when retrieved.</param>
        /// <returns>True if the value was found in the cache, false otherwise.</returns>
        bool TryGet(string key, DateTime minCreationDate, bool acceptExpired, out T tile, out DateTime creationDate, out bool wasExpired);

        /// <summary>
        /// Tests whether data exists for the specified key.
        /// </summary>
        /// <param name="key">The key to retrieve the data from the cache for.</param>
        /// <returns>True if the value was found in the cache, false otherwise.  Expired tiles will return false.</returns>
        bool Contains(string key);

        /// <summary>
        /// Gets the value of the specified tag.
        /// </summary>
        /// <param name="key">The key specifying the tile that is tagged</param>
        /// <param name="tagName">The name of the tag to retrieve</param>
        /// <returns>The value of the tag, or null if no such tag exists</returns>
        string GetTag(string key, string tagName);

        /// <summary>
        /// Deletes the specified tag from the tile.
        /// </summary>
        /// <param name="key">The key specifying the tile that is tagged</param>
        /// <param name="tagName">The name of the tag to retrieve</param>
        void DeleteTag(string key, string tagName);

        /// <summary> Gets all of the keys that currently exist in the cache.
        /// </summary>
        /// <returns> An object list with strings representing the keys that exist in
        /// the cache.
        /// </returns>
        List<string> ListObjects(string key);

        /// <summary> A dictionary of numerical parameters to monitor and have streamed
        /// into a stats database. These must be monotonically increasing,
        /// so they can be reduced as a difference or divided into some other parameter.
        /// For example, data transfer quantity, memory allocated, cache hit count.
        /// </summary>
        Dictionary<string, object> StreamingParameters { set; }
    }
}
