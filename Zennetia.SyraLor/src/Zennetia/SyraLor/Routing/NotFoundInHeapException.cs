/*
 * Exception that carries the intersection a route's heap lookup missed. Its Message is built on
 * each read, naming the intersection's runtime type or stating that the intersection was null.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [Serializable]
    public class NotFoundInHeapException : Exception
    {
        Intersection intersection;

        internal NotFoundInHeapException(Intersection i)
        {
            intersection = i;
        }

        internal Intersection Intersection
        {
            get
            {
                return intersection;
            }
        }

        public override string Message
        {
            get
            {
                // No message is passed to the base class, so this override supplies all of the
                // text.
                if (intersection == null)
                {
                    return string.Format("Intersection not found in route's heap and intersection is null");
                }
                else
                {
                    return string.Format("Not found in heap {0}", intersection.GetType().FullName);
                }
            }
        }
    }
}
