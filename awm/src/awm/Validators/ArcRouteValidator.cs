/*
 * Checks each section of an arc route: every section must have an arc, and when a road network was
 * given, that arc must also belong to the network. Sections are checked in list order, and the
 * first failure throws.
 */
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;
using System;
using System.Linq;

namespace zalnetec.awm.Validators
{
    public class ArcRouteValidator : LayerObjectValidator<ArcRoute>
    {
        RoadNetwork network;
        /// <summary>
        /// Built this way, network stays null and the membership test is skipped for every section.
        /// </summary>
        public ArcRouteValidator() { }
        public ArcRouteValidator(RoadNetwork network)
        {
            this.network = network;
        }

        protected override void ValidateSpecific(ArcRoute item)
        {
            for (int i = 0; i < item.Sections.Count; i++)
            {
                Validate(item.Sections[i]);
                if(network != null && !network.Contains(item.Sections[i].Arc))
                {
                    throw new ValidationException("Der Streckenabschnitt {0} {1} ist nicht im Streckennetz enthalten");
                }
            }
        }

        private void Validate(ArcRouteSection section)
        {
            if (section.Arc == null)
                throw new ValidationException("Ein Routenabschnitt besitzt keine Kante", "Arc");
        }
    }
}
