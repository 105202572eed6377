/*
 * Contract for storing string-keyed values of a reference type and finding matches for a key
 * within a maximum edit distance, shaped by options, cost flags and two switches.
 */
using System.Collections.Generic;
using static Zennetia.SyraLor.MathUtil;

namespace NativeInterop
{
    internal interface IFuzzyMatcher<T> where T : class
    {
        void AddEntry(string key, T value);
        List<FuzzyMatch<T>> FindMatches(string key, int maxDistance, EditDistanceOptions options, EditDistanceFlags costs, bool firstOption, bool secondOption);
    }
}
