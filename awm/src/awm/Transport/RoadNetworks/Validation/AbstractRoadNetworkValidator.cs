/*
 * Base class for road network checks. A subclass supplies the search in Implementation, and
 * Validate stores whatever it returns in Problems, replacing any earlier result. The constructor
 * fixes the network, the name, the message for a clean result and whether disabled arcs count. It
 * starts with an empty problem list and the status NotYetValidated. The non-generic
 * IRoadNetworkValidator view exposes the same Problems, typed as the common problem base class.
 */
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    public abstract class AbstractRoadNetworkValidator<T> : Verbose, IRoadNetworkValidator where T : AbstractRoadNetworkValidationProblem
    {
        #region Properties
        /// <summary>
        /// Whether disabled arcs are taken into account
        /// </summary>
        public bool UseDisabledArcs { get; private set; }
        /// <summary>
        /// Validator name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Network to be analysed
        /// </summary>
        public RoadNetwork Network { get; private set; }
        /// <summary>
        /// List of problems that were found by the analysis
        /// </summary>
        public IEnumerable<T> Problems { get; protected set; }
        
        #endregion

        /// <summary>
        /// Passes false to the Verbose base constructor. Problems starts as an empty list, so it
        /// can be read before Validate runs.
        /// </summary>
        public AbstractRoadNetworkValidator(RoadNetwork network, bool useDisabledArcs, string name, string noProblemsMessage) : base(false)
        {
            Network = network;
            Name = name;
            NoProblemMessage = noProblemsMessage;
            Problems = new List<T>();
            Status = RoadNetworkValidationStatus.NotYetValidated;
            UseDisabledArcs = useDisabledArcs;
        }

        protected abstract IEnumerable<T> Implementation();
        public void Validate()
        {
            Problems = Implementation();
        }
        public RoadNetworkValidationStatus Status { get; protected set; }
        public string NoProblemMessage
        {
            get; protected set;
        }
        IEnumerable<AbstractRoadNetworkValidationProblem> IRoadNetworkValidator.Problems => Problems;

        public override string ToString()
        {
            return Name;
        }
    }
}
