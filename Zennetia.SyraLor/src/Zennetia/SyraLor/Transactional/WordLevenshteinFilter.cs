/*
 * Builds a query clause limiting a column by a word-level Levenshtein distance, and accepts only
 * string columns.
 */
namespace Zennetia.SyraLor.Transactional
{
    using System;
    using Zennetia.SyraLor.Indexes;

    public class WordLevenshteinFilter : ColumnFilter
    {
        private WordLevenshtein wordLevenshtein;
        private uint maxDistance;
        public WordLevenshteinFilter(string column, WordLevenshtein lev,
                                     uint maxDistance)
            : base(column)
        {
            wordLevenshtein = lev;
            this.maxDistance = maxDistance;
        }

        internal override string
            ToQueryString(string prefix, DataType relativeType)
        {
            // For column "name", a handle printing as 7 and maxDistance 2, this gives
            // "wordlevenshtein(name, 7) <= 2".
            return String.Format("wordlevenshtein({0}, {1}) <= {2}",
                                 m_column, wordLevenshtein.Handle,
                                 maxDistance);
        }

        internal override bool ValidateColumnType(Record record)
        {
            object val = record[ColumnKey];
            // Any non-string value makes this throw, so the method never returns false.
            if (!(val is string))
                throw new System.NotSupportedException("Cannot have an " +
                        "WordLevenshteinFilter on a column of type " +
                        val.GetType());

            return true;
        }
    }
}
