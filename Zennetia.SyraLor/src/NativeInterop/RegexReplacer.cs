using System.Text.RegularExpressions;

namespace NativeInterop
{
    /// <summary>
    /// Replaces every match of a pattern (a custom index normaliser of a repository manifest).
    /// </summary>
    internal class RegexReplacer
    {
        private Regex regex;
        private string pattern;

        public string Pattern
        {
            get { return pattern; }
            set
            {
                pattern = value;
                regex = new Regex(value, RegexOptions.CultureInvariant);
            }
        }

        public string ReplaceWith { get; set; }

        internal string Apply(string value)
        {
            return regex == null ? value : regex.Replace(value, ReplaceWith ?? string.Empty);
        }
    }
}
