/*
 * Checks that a scenario can be simulated. The scenario needs a network, and each link it returns
 * must point to a collection point, a network node and an arc. Checking stops at the first
 * failure, which throws a ValidationException naming the link id.
 */
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library;

namespace zalnetec.awm.Simulations.Validators
{
    public class SimulationScenarioValidator
    {
        public void Validate(Scenario scenario)
        {
            if (scenario.Network == null)
            {
                throw new ValidationException("Das Szenario aus der Simulation enthält kein Streckennetz!");
            }

            // The cast only selects which GetLinks overload receives the null region argument.
            foreach (ScenarioLink link in scenario.GetLinks((zalnetec.awm.Geographic.Regions.GeographicRegion)null))
            {
                // CollectionPoint is checked before Node and Arc because both later messages print
                // the collection point and its id.
                if (link.CollectionPoint == null)
                {
                    throw new ValidationException($"Der SzenarioLink mit der ID {link.Id} hat keine Zuordnung zu einer Sammelstelle!");
                }

                if (link.Node == null)
                {
                    throw new ValidationException($"Der SzenarioLink mit der ID {link.Id} verweist auf die Sammelstelle {link.CollectionPoint.ToFullString()} [{link.CollectionPoint.Id}], hat jedoch keine Verknüpfung auf einen Wegpunkt im Streckennetz!");
                }

                if (link.Arc == null)
                {
                    throw new ValidationException($"Der SzenarioLink mit der ID {link.Id} verweist auf die Sammelstelle {link.CollectionPoint.ToFullString()} [{link.CollectionPoint.Id}], hat jedoch keine Verknüpfung auf einen Streckenabschnitt im Streckennetz!");
                }
            }
        }
    }
}
