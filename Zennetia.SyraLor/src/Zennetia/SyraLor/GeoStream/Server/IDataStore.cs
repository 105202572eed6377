/*
 * Defines a keyed store of T with a per-key expiry on Put, TryGet lookups, single or batch deletes
 * and prefix listing.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface IDataStore<T>
    {
        void Delete(string key);
        void Delete(List<string> keys);
        List<string> ListObjects(string prefix, TimeSpan recencyFilter);
        void Put(string key, DateTime expiry, T content);
        bool TryGet(string key, out T content);
    }
}
