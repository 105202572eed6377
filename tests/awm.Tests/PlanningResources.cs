using zalnetec.awm;
using zalnetec.awm.Database;
using Zalnetec.Library.Database;

namespace awm.Tests
{
    // The program's resources as Impl.CreateWithWebService sets them up after the login: a
    // ResourceManager over the database facade. The facade connects only when something is loaded
    // or saved, so the objects of a test live in its caches and layers, in memory.
    internal static class PlanningResources
    {
        static readonly object gate = new object();

        internal static ResourceManager Get()
        {
            lock (gate)
            {
                if (Impl.Instance == null) typeof(Impl).GetProperty(nameof(Impl.Instance)).SetValue(null, new Impl());
                if (Impl.Instance.Resources == null) Impl.Instance.Resources = new ResourceManager(new PrisatraDatabaseFacade(new DatabaseAccessConfiguration()));
                return Impl.Instance.Resources;
            }
        }
    }
}
