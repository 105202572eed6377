/*
 * A use case that refreshes the address data of a chosen set of arcs. Validate rejects a null or
 * empty list before anything runs. Implementation then passes each arc in turn to
 * SyralorHelper.UpdateAddressInformation, reports progress after every arc and announces
 * completion at the end.
 */
using zalnetec.awm.Syralor;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public class ArcAddressInformationUpdate : UseCase
    {
        private IEnumerable<Arc> arcs;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public ArcAddressInformationUpdate()
            : base("Adressdaten von Streckenabschnitten aktualisieren", false)
        {
            arcs = new List<Arc>();
        }

        /// <summary>
        /// Liste der Streckenabschnitte.
        /// </summary>
        public IEnumerable<Arc> Arcs
        {
            get
            {
                return arcs;
            }
            set
            {
                arcs = value;
            }
        }

        public override void Validate()
        {
            if (Arcs == null)
            {
                throw new ValidationException("Die Liste der Streckenabschnitte ist leer");
            }

            // Count() walks the whole sequence, so a lazily built sequence is enumerated here and
            // again during Implementation.
            if(Arcs.Count() == 0)
            {
                throw new ValidationException("Es wurden keine Streckenabschnitte ausgewählt");
            }
        }

        /// <summary>
        /// Aktualisiert die Adressinformationen von Streckenabschnitten.
        /// </summary>
        protected override void Implementation()
        {
            OnMessageAnnounced("Aktualisiere Adressinformationen");

            int counter = 0;
            int total = Arcs.Count();

            foreach (Arc arc in Arcs)
            {
                SyralorHelper.UpdateAddressInformation(arc);
                // Progress is reported before the counter is incremented, so with three arcs the
                // reported values are 0, 1 and 2 out of 3.
                OnProgressChanged(counter, total, true);
                counter++;
            }
            
            OnFinished("Adressinformationen wurden aktualisiert");
        }
    }
}
