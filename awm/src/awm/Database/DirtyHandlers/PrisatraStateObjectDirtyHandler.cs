/*
 * Adapts the untyped handler interface to a typed one: MarkAsNotDirty casts the state object to T
 * and passes it to the subclass's HandleMarkAsNotDirty.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.PointRoutes;

namespace zalnetec.awm.Database.DirtyHandlers
{
    public abstract class PrisatraStateObjectDirtyHandler<T> : IPrisatraStateObjectDirtyHandler where T : StateObject
    {
        protected abstract void HandleMarkAsNotDirty(T stateObject);

        public void MarkAsNotDirty(StateObject stateObject)
        {
            HandleMarkAsNotDirty((T)stateObject);
        }
    }
}
