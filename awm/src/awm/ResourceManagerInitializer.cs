/*
 * A UseCase that prepares the ResourceManager. It first runs the database updates and, only if
 * they succeed, loads each entity type in a fixed sequence with FetchAll, announcing a message and
 * a rising progress value before each load. Success ends with OnFinished. A failed update raises
 * OnAborted from the updater's event and stops before any data is loaded. Validate requires
 * Manager to be set.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Database.Updates;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.RuleEngine.Models;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Database.Updates;
using System;
using System.Windows.Controls;

namespace zalnetec.awm
{
    public class ResourceManagerInitializer : UseCase
    {
        #region ctor
        public ResourceManagerInitializer()
            : base("Ressourcenmanager initialisieren", false)
        {
        }
        #endregion

        #region s/g
        /// <summary>
        /// Must be set by the caller before execution; Validate rejects null.
        /// </summary>
        public ResourceManager Manager { get; set; }

        /// <summary>
        /// Set by the updater's failure handler during InstallUpdates and read right after that
        /// call.
        /// </summary>
        private bool updatesFailed;
        #endregion

        #region implements UseCase
        public override void Validate()
        {
            if (Manager == null)
            {
                throw new Zalnetec.Library.ValidationException("Es wurde kein ResourceManager gefunden.");
            }
        }

        protected override void Implementation()
        {
            OnMessageAnnounced("Suche Updates");
            // Reset so that a repeated run is not stopped by an earlier failure.
            updatesFailed = false;
            InstallUpdates();
            // Returns without OnFinished: Aborted has already been raised, so listeners get only
            // the abort.
            if (updatesFailed)
            {
                return;
            }

            OnMessageAnnounced("Kreuzungen werden geladen...");
            // Progress is in percent, rising from 5 to 100, and is set just before the load it
            // describes; 84 therefore stays shown while the rule conditions load.
            OnProgressChanged(5);
            Manager.FetchAll<Transport.Intersections.Intersection>();

            OnMessageAnnounced("Fraktionen werden geladen...");
            OnProgressChanged(10);
            Manager.FetchAll<Waste.Fraction>();

            OnMessageAnnounced("Fahrzeuge werden geladen...");
            OnProgressChanged(20);
            Manager.FetchAll<Vehicles.Vehicle>();

            OnMessageAnnounced("Fahrzeugstandorte werden geladen...");
            OnProgressChanged(30);
            Manager.FetchAll<Vehicles.VehicleLocation>();

            OnMessageAnnounced("Tourstandorte werden geladen...");
            OnProgressChanged(32);
            Manager.FetchAll<Geographic.Locations.TourLocation>();

            OnMessageAnnounced("Entladestellen-Typen werden geladen...");
            OnProgressChanged(33);
            Manager.FetchAll<Waste.DumpLocations.DumpLocationType>();

            OnMessageAnnounced("Entladestellen werden geladen...");
            OnProgressChanged(35);
            Manager.FetchAll<Waste.DumpLocations.DumpLocation>();

            OnMessageAnnounced("Kommentare werden geladen...");
            OnProgressChanged(40);
            Manager.FetchAll<Geographic.Notes.Note>();

            OnMessageAnnounced("Regionen werden geladen...");
            OnProgressChanged(50);
            Manager.FetchAll<Geographic.Regions.GeographicRegion>();

            OnMessageAnnounced("Touren werden geladen...");
            OnProgressChanged(60);
            Manager.FetchAll<Tour>();

            OnMessageAnnounced("Behältergrößen werden geladen...");
            OnProgressChanged(63);
            Manager.FetchAll<Waste.CollectionVats.BinValues>();

            OnMessageAnnounced("Behältertypen werden geladen...");
            OnProgressChanged(68);
            Manager.FetchAll<Waste.Management.BinType>();

            OnMessageAnnounced("Sammeltarife werden geladen...");
            OnProgressChanged(70);
            Manager.FetchAll<Waste.Management.CollectionTariff>();

            OnMessageAnnounced("Branchenverzeichnis wird geladen...");
            OnProgressChanged(71);
            Manager.FetchAll<Waste.Management.IndustryBranch>();

            OnMessageAnnounced("Behälter werden geladen...");
            OnProgressChanged(73);
            Manager.FetchAll<Waste.CollectionVats.CollectionVat>();

            OnMessageAnnounced("Behälterlager werden geladen...");
            OnProgressChanged(74);
            Manager.FetchAll<Waste.CollectionVatDepots.CollectionVatDepot>();

            OnMessageAnnounced("Sammelstellentypen werden geladen...");
            OnProgressChanged(76);
            Manager.FetchAll<Waste.CollectionPoints.CollectionPointType>();

            OnMessageAnnounced("Servicegrade werden geladen...");
            OnProgressChanged(78);
            Manager.FetchAll<Waste.CollectionService>();

            OnMessageAnnounced("Sammelstellen werden geladen...");
            OnProgressChanged(80);
            Manager.FetchAll<Waste.CollectionPoints.CollectionPoint>();

            OnMessageAnnounced("Regeldefinitionen werden geladen...");
            OnProgressChanged(84);
            Manager.FetchAll<Condition>();

            OnProgressChanged(100);
            OnMessageAnnounced("ResourceManager wurde erfolgreich initialisiert...");
            // Reached only when every FetchAll above has returned without throwing.
            OnFinished("");
        }

        private void InstallUpdates()
        {
            // The cast requires Manager.Database to be an PrisatraDatabaseFacade. Any other facade
            // throws InvalidCastException before an update is looked for.
            AwmDatabaseUpdater updater = new AwmDatabaseUpdater(((PrisatraDatabaseFacade)Manager.Database).AccessInformation);
            // Forwards the updater's messages to this use case's own listeners.
            updater.MessageAnnounced += (sender, args) => { OnMessageAnnounced(args); };
            updater.UpdatingStarted += (o, args) => { OnMessageAnnounced("Erforderliche Updates werden installiert"); };
            // The flag is set before OnAborted, so Implementation stops after InstallUpdates
            // returns.
            updater.UpdatingFailed += (o, failedEventArgs) => { updatesFailed = true; OnAborted(new Exception("Fehler beim Ausführen der Updates: " + failedEventArgs.Message)); };
            updater.UpdatingFinished += (o, finishedEventArgs) =>
            {
                OnMessageAnnounced(finishedEventArgs.Message);
            };
            OnMessageAnnounced("Suche Updates");
            // Implementation checks updatesFailed right after this call returns.
            updater.InstallUpdates();
        }
        #endregion
    }
}
