using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// A user table of a repository, as its manifest describes it (/manifest/custom/table): its
    /// name, the kind of geometry it holds (line, point or polygon), its columns and its indexes.
    /// </summary>
    public class CustomTable
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public CustomColumn[] Columns { get; set; }

        public Dictionary<string, CustomIndex> Indices { get; set; }
    }

    /// <summary>
    /// A column of a user table.
    /// </summary>
    public class CustomColumn
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// An index of a user table on one column. Values are normalised with the index's
    /// normalisers, in order, before they are looked up.
    /// </summary>
    public class CustomIndex
    {
        private readonly List<RegexReplacer> normalizers = new List<RegexReplacer>();

        public string Name { get; set; }

        public string TableName { get; set; }

        public string Type { get; set; }

        public string Column { get; set; }

        internal void AddNormalizer(RegexReplacer normalizer)
        {
            normalizers.Add(normalizer);
        }

        /// <summary>
        /// The value as the index stores it.
        /// </summary>
        internal string SerializeOut(string value)
        {
            foreach (var normalizer in normalizers)
                value = normalizer.Apply(value);
            return value;
        }
    }
}
