/*
 * Merges one or more stored road networks, named in RoadNetworks, into the network named by Target
 * through the resource manager. Validate checks the choice: at least one source, a non-empty
 * target that is not among the sources, and no involved network loaded. Implementation then hands
 * each source name in list order to the resource manager and reports progress after each merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Controllers;
using Zalnetec.Library;
using zalnetec.awm.Data;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public class RoadNetworkMerge : UseCase
    {
        public RoadNetworkMerge(ResourceManager resources)
            : base("Zwei oder mehr Streckennetze vereinen", false)
        {
            // Starts empty, so Validate fails until at least one source name is added.
            this.RoadNetworks = new List<string>();
            this.Resources = resources;
        }

        public ResourceManager Resources
        {
            get;
            protected set;
        }

        public List<string> RoadNetworks { get; set; }

        public string Target { get; set; }

        /// <summary>
        /// Sources and target must be unloaded and distinct, so the merge works on stored data
        /// only.
        /// </summary>
        public override void Validate()
        {
            if (this.RoadNetworks.Count == 0)
            {
                throw new ValidationException("Es muss mindestens ein Streckennetz ausgewählen werden.");
            }

            if (String.IsNullOrEmpty(Target))
            {
                throw new ValidationException("Es muss ein Zielstreckennetz ausgewählt werden.");
            }

            // List<string>.Contains compares case-sensitively, so a target that differs from a
            // source only in letter case passes this check.
            if (RoadNetworks.Contains(Target))
            {
                throw new ValidationException("Das Zielstreckennetz darf nicht in den ausgewählten Streckennetzen enthalten sein.");
            }

            if (this.Resources.IsLoaded<RoadNetwork>(this.Target))
            {
                throw new ValidationException("Das Zielstreckennetz darf nicht geladen sein!");
            }

            foreach (var network in this.RoadNetworks)
            {
                if (this.Resources.IsLoaded<RoadNetwork>(network))
                {
                    throw new ValidationException("Die Quellnetzwerke dürfen nicht geladen sein!");
                }
            }
        }

        protected override void Implementation()
        {
            for (int i = 0; i < this.RoadNetworks.Count; i++)
            {
                // Each source is merged by name on its own; a name listed twice is passed twice.
                Resources.MergeRoadNetworkInto(RoadNetworks[i], Target);
                // Reports i before the increment, so progress never reaches the total inside the
                // loop.
                OnProgressChanged(i, RoadNetworks.Count, true);
            }

            // Target fills the {0} placeholder of the finish message.
            OnFinished("Die ausgewählten Streckennetze wurden in das Streckennetz '{0}' integriert!", new object[] { Target });
        }
    }
}
