/*
 * Caches Version values by string key, expiring them after the inherited lifetime.
 */
namespace NativeInterop
{
    class VersionCache : TimedCache<string, System.Version> { }
}
