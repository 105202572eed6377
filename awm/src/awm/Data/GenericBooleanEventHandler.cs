/*
 * Typed event-handler delegate whose handler returns a boolean result to the caller.
 */
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Data
{
    public delegate bool GenericBooleanEventHandler<T>(object sender, T obj);
}
