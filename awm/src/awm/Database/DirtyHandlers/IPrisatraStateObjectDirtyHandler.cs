/*
 * Contract with one operation marking a given state object as not dirty.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Data;

namespace zalnetec.awm.Database.DirtyHandlers
{
    public interface IPrisatraStateObjectDirtyHandler
    {
        void MarkAsNotDirty(StateObject stateObject);
    }
}
