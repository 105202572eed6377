/*
 * Validates a cluster before it is stored. It must belong to a set, and if it has a route, the
 * database facade reports which of the route's arcs no longer exist. When such arcs are found, a
 * message box asks the user whether to remove them. Yes edits the route and lets validation pass;
 * No aborts it with a ValidationException.
 */
using zalnetec.awm.Database;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace zalnetec.awm.Validators
{
    public class ClusterValidator : LayerObjectValidator<Cluster>
    {
        PrisatraDatabaseFacade facade;

        public ClusterValidator(PrisatraDatabaseFacade facade)
        {
            // Clusters may be unnamed, so the base class skips its name check.
            this.ValidateName = false;
            this.facade = facade;
        }

        protected override void ValidateSpecific(Cluster item)
        {
            if (item.Set == null)
                throw new ValidationException("Der Cluster besitzt kein ClusterSet", "Set");

            //Do not validate a cluster which has no route
            if (item.Route == null)
                return;

            // Kontrolle der Arcs in Clustern
            List<Arc> notExistingArcs = facade.CheckIfAllUsedArcsStillExist(item.Route);
            if (notExistingArcs.Count > 0)
            {
                int anzahl = notExistingArcs.Count;
                StringBuilder msg = new StringBuilder();
                msg.AppendLine("Die Route enthält Streckenabschnitte, die im Hintergrund aus dem Streckennetz von einem anderen Benutzer gelöscht wurden. Wir können die Route so nicht speichern und müssen die Abschnitte aus der Route entfernen, dadurch entstehen Lücken, die Sie erst nach einem Neustart der Software wieder reparieren können. Folgende Streckenabschnitte sind davon betroffen:");
                // At most the first ten missing arcs are listed, each as Id, street and city; with
                // 13 missing arcs, ten lines appear followed by "...und 3 weitere!".
                foreach (var missingArc in notExistingArcs.GetRange(0, Math.Min(notExistingArcs.Count, 10)))
                {
                    msg.AppendLine(string.Format("# {2} {0} in {1}", missingArc.Address.Street, missingArc.Address.City, ((Zalnetec.Library.Data.IdObject)missingArc).Id));
                }
                if (anzahl > 10)
                    msg.AppendLine("...und " + (anzahl - 10).ToString() + " weitere!");
                msg.AppendLine("Wollen Sie die Routen jetzt automatisch bereinigen?");
                if (MessageBox.Show(msg.ToString(), "Fehler", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    foreach (var arc in notExistingArcs)
                    {
                        item.Route.Remove(arc);
                    }
                    // After the removals, the route status is updated with false and the method
                    // returns normally, so the save can continue.
                    item.UpdateRouteStatus(false);
                }
                else
                {
                    throw new ValidationException("Das Speichern wurde aufgrund des zuvor genannten Problems mit der Inkonsistenz im Streckennetz abgebrochen");
                }
            }
        }
    }
}
