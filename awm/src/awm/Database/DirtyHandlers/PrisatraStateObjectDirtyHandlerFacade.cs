/*
 * Sends the clearing of dirty state to a handler registered for a type, looked up first by the
 * type argument T and then by the object's runtime type. An object with no registered handler just
 * clears its own flag.
 */
using System;
using System.Collections.Generic;
using Zalnetec.Library.Data;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.PointRoutes;

namespace zalnetec.awm.Database.DirtyHandlers
{
    public class PrisatraStateObjectDirtyHandlerFacade
    {
        /// <summary>
        /// Filled once by the static constructor. A key must match a type exactly, since a
        /// subclass's base types are never searched.
        /// </summary>
        private static Dictionary<Type, IPrisatraStateObjectDirtyHandler> handlers;

        static PrisatraStateObjectDirtyHandlerFacade()
        {
            handlers = new Dictionary<Type, IPrisatraStateObjectDirtyHandler>();
            handlers.Add(typeof(Scenario), new ScenarioDirtyHandler());
            handlers.Add(typeof(PointRoute), new PointRouteDirtyHandler());
        }

        public static void MarkAsNotDirty<T>(T stateObject) where T : StateObject
        {
            Type type = null;

            if (handlers.ContainsKey(typeof(T)))
            {
                type = typeof(T);
            }
            else if (handlers.ContainsKey(stateObject.GetType()))
            {
                type = stateObject.GetType();
            }

            if (type != null)
            {
                handlers[type].MarkAsNotDirty(stateObject);
            }
            else
            {
                stateObject.MarkAsNotDirty();
            }
        }
    }
}
