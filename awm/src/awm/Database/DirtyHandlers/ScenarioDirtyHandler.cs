/*
 * Clears the dirty state of a scenario and its creation parameters. It also clears every link the
 * scenario returns for each of its collection points, so all of them read as unchanged together.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Planning.Scenarios;

namespace zalnetec.awm.Database.DirtyHandlers
{
    public class ScenarioDirtyHandler : PrisatraStateObjectDirtyHandler<Scenario>
    {
        protected override void HandleMarkAsNotDirty(Scenario stateObject)
        {
            Scenario scenario = stateObject as Scenario;

            scenario.MarkAsNotDirty();
            scenario.CreationParameters.MarkAsNotDirty();

            foreach (var collectionPoint in scenario.CollectionPoints)
            {
                foreach (ScenarioLink scenarioLink in scenario.GetLinks(collectionPoint))
                {
                    scenarioLink.MarkAsNotDirty();
                }
            }
        }
    }
}
