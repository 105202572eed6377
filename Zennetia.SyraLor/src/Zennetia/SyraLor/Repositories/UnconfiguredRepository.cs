using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// The repository of a server thread before a request has chosen its data set: it holds no
    /// data, so it has no countries, regions or copyright.
    /// </summary>
    internal class UnconfiguredRepository : Repository
    {
        internal static readonly UnconfiguredRepository Instance = new UnconfiguredRepository();

        public override int DatasetHashCode
        {
            get { return 0; }
        }

        public override string VendorVersion
        {
            get { return string.Empty; }
        }

        public override bool HasGlobalData
        {
            get { return false; }
        }

        public override string CopyrightString
        {
            get { return string.Empty; }
        }

        public override Country[] Countries
        {
            get { return new Country[0]; }
        }

        public override string[] Regions
        {
            get { return new string[0]; }
        }

        public override bool HasCountry(Country country)
        {
            return false;
        }

        public override DrivingSide GetDrivingSide(Country country)
        {
            return DrivingSide.Unknown;
        }
    }
}
