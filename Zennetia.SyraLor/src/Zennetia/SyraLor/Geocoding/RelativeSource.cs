/*
 * Recognises relative queries by finding the earliest of a fixed set of connecting words and
 * splitting the query around it. "near", "close to", "around" and "on" mark a Near query, and "in"
 * marks an In query. A subclass then decides through IsValidOuterQuery whether the part before the
 * word is something it can search for. Searches it takes on ignore every result type except the
 * Relative ones.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.Geocoding
{
    public abstract class RelativeSource : LocationSearchSource
    {
        public enum RelativeQueryType { Near, In }
        /// <summary>
        /// Keys carry a space on each side, so they match whole words only: "cabin" does not match
        /// " in ".
        /// </summary>
        static Dictionary<string, RelativeQueryType> relativeTokens;

        static RelativeSource()
        {
            relativeTokens = new Dictionary<string, RelativeQueryType>();
            relativeTokens[" near "] = RelativeQueryType.Near;
            relativeTokens[" close to "] = RelativeQueryType.Near;
            relativeTokens[" around "] = RelativeQueryType.Near;
            relativeTokens[" on "] = RelativeQueryType.Near;
            relativeTokens[" in "] = RelativeQueryType.In;
        }

        protected RelativeSource() { }
        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            return new NativeInterop.LocalRelativePoiSearchOperation(args as LocationSearchArgs);
        }
        public abstract bool IsValidOuterQuery(string outerQuery, RelativeQueryType relativeType, LocationSearchBaseArgs args);

        public sealed override bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            if (args is LocationSearchArgs)
            {
                LocationSearchArgs n_args = args as LocationSearchArgs;

                string outerQuery, innerQuery;
                RelativeQueryType relativeType;

                return TrySplitOuterQuery(n_args.Query, out outerQuery, out innerQuery, out relativeType) &&
                    IsValidOuterQuery(outerQuery, relativeType, args);
            }
            return false;
        }

        public override LocationSearch.ResultType HandledResultTypes { get { return LocationSearch.ResultType.RelativePointOfInterest; } }

        /// <summary>
        /// Example: in "Cafes in Town near Park", " in " is found before " near ". This gives outer
        /// "cafes", inner "Town near Park" and type In.
        /// </summary>
        internal static bool TrySplitOuterQuery(string query, out string outerQuery, out string innerQuery, out RelativeQueryType relativeType)
        {
            // splits the query into the inner and outer parts.
            query = query.Trim();
            string relativeToken = string.Empty;
            int indexOfToken = -1;
            foreach (string token in relativeTokens.Keys)
            {
                // Matching is done on a lower-cased copy, and the index found is then used to cut
                // the original query.
                int check = query.ToLower().IndexOf(token, StringComparison.Ordinal);
                if (check > 0)
                {
                    if (check < indexOfToken || indexOfToken < 0)
                    {
                        indexOfToken = check;
                        relativeToken = token;
                    }
                }
            }
            if (indexOfToken > 0)
            {
                // The outer part is lower-cased, while the inner part keeps its case.
                outerQuery = query.Substring(0, indexOfToken).ToLower().Trim();
                innerQuery = query.Substring(indexOfToken + relativeToken.Length).Trim();
                relativeType = relativeTokens[relativeToken];
                if (innerQuery.Length > 0)
                {
                    return true;
                }
            }

            // Without a token, the whole query becomes the outer part and the type defaults to
            // Near.
            outerQuery = query;
            innerQuery = string.Empty;
            relativeType = RelativeQueryType.Near;
            return false;
        }

        public override int PriorityForSearch(LocationSearchBaseArgs args) { return 70; }

        public override LocationSearch.ResultType GetIgnoredTypesForApplicableSearches(LocationSearchBaseArgs args)
        {
            return ~LocationSearch.ResultType.Relative & LocationSearch.ResultType.All;
        }
    }
}
