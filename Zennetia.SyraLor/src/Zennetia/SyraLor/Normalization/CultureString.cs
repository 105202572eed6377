/*
 * Pairs a name with a culture code and gives the pair value equality, so two instances match only
 * when both strings are equal. Normalization, NormalizationSet and NormalizationIndex use it for
 * defaults and aliases.
 */
#region

using Zennetia.SyraLor.Internal;

#endregion

namespace Zennetia.SyraLor.Normalization
{
    [Unobfuscated]
    internal struct CultureString
    {
        public const string DefaultCulture = "ENG";

        public readonly string Name;
        public readonly string Culture;

        public CultureString(string name)
        {
            Name = name;
            Culture = DefaultCulture;
        }

        public CultureString(string name, string culture)
        {
            Name = name;
            Culture = culture;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CultureString)) return false;

            var other = (CultureString) obj;
            return other.Name == Name && other.Culture == Culture;
        }

        public static bool operator ==(CultureString first, CultureString second)
        {
            return first.Equals(second);
        }

        public static bool operator !=(CultureString first, CultureString second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            // Equal values share both strings and so hash alike. Swapped name and culture give the
            // same hash but still compare unequal.
            return Name.GetHashCode() ^ Culture.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Name, Culture);
        }
    }
}
