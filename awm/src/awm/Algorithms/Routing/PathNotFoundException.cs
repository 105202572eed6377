/*
 * Signals that no route connects two nodes. The nodes are kept in From and To and named in a
 * German message built from their ToString. The parameterless constructor leaves From and To null.
 */
using zalnetec.awm.Transport;
using System;
using System.Linq;

namespace zalnetec.awm.Algorithms.Routing
{
    [Serializable]
    public class PathNotFoundException : Exception
    {
        public PathNotFoundException()
        {
        }

        public PathNotFoundException(Node from, Node to)
            : base(string.Format("Es konnte kein Pfad von {0} nach {1} gefunden werden", from.ToString(), to.ToString()))
        {
            this.From = from;
            this.To = to;

        }

        public Node From { get; private set; }
        public Node To { get; private set; }
    }
}
