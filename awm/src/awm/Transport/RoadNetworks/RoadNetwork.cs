using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Collections;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// RoadNetwork abstrahiert ein Liniennetz.
    /// </summary>
    [Serializable]
    [FriendlyName( "Das", "Streckennetz", "Die", "Streckennetze" )]
    public class RoadNetwork : Network
    {
        private double rasterSize;

        /// <summary>
        /// These queries call GetAllArcs with true, which the other properties also pass when they
        /// check arcs.
        /// </summary>
        public bool HasDisabledArcs
        {
            get
            {
                return this.GetAllArcs( true ).Any( a => a.IsDisabled );
            }
        }

        /// <summary>
        /// True as soon as a single arc's external id carries the Gip2 postfix.
        /// </summary>
        public bool CanUpdateWithGip
        {
            get
            {
                return this.GetAllArcs( true ).Any( arc => Zalnetec.Utils.ExternalIds.ExternalIdHelperService.HasExternalIdPostfix( arc.ExternalId, RoadNetworkExternalIdPostfix.Gip2 ) );
            }
        }

        public bool CanUpdateWithOsm
        {
            get
            {
                return this.GetAllArcs( true ).Any( arc => Zalnetec.Utils.ExternalIds.ExternalIdHelperService.HasExternalIdPostfix( arc.ExternalId, RoadNetworkExternalIdPostfix.Osm ) );
            }
        }

        public bool CanUpdateWithMunichLaneModel
        {
            get
            {
                return this.GetAllArcs( true ).Any( arc => Zalnetec.Utils.ExternalIds.ExternalIdHelperService.HasExternalIdPostfix( arc.ExternalId, RoadNetworkExternalIdPostfix.MunichLaneModel ) );
            }
        }

        /// <summary>
        /// The hierarchy state gets extended with the dirty state of all arcs in this collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.Browsable( false )]
        public override bool HasDirtyComponents
        {
            get
            {
                // Dirty if the network itself or any one arc is dirty; stops at the first dirty
                // arc.
                if (base.HasDirtyComponents)
                {
                    return true;
                }

                foreach (var arc in this)
                {
                    if (arc.IsDirty || arc.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                return false;
            }
            protected set
            {
                base.HasDirtyComponents = value;
            }
        }

        public double RasterSize
        {
            get
            {
                return rasterSize;
            }
            set
            {
                // SetDirty receives the old and new value before the field is overwritten, so it
                // can compare them.
                this.SetDirty( rasterSize, value );
                this.rasterSize = value;
                this.OnPropertyChanged( "RasterSize" );
            }
        }

        private LatLon rasterCenter = LatLon.Empty;

        public LatLon RasterCenter
        {
            get
            {
                return rasterCenter;
            }
            set
            {
                this.SetDirty( rasterCenter, value );
                this.rasterCenter = value;
                this.OnPropertyChanged( "RasterCenter" );
            }
        }

        /// <summary>
        /// Entferne ein Streckensegement aus dem Netz. Wird auch die Interessstelle in keinem Segement mehr verwendet, da sie aus dem Netz gelöscht werden
        /// </summary>
        /// <param name="removedArc"></param>
        /// <returns></returns>
        public override bool Remove(Arc removedArc)
        {
            // Connection cleanup runs only if the arc was actually in the network; otherwise
            // nothing changes and false comes back.
            if (base.Remove(removedArc))
            {
                //remove reverse direction
                if (removedArc.Reverse != null)
                {
                    // Unlinks the paired arc from this one but leaves that arc in the network.
                    removedArc.Reverse.Reverse = null;
                }

                //user may be wondering, but we delete this arc from all other arcs that use it in their previous arc list.
                foreach (var otherArc in this)
                {
                    otherArc.RemoveConnection( removedArc );
                }

                removedArc.RemoveConnections();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Entfernt die übergebenen Bogen aus dem Netz.
        /// </summary>
        /// <param name="removedArcs">Die Bogen, die entfernt werden sollen.</param>
        public override void Remove( IReadOnlyCollection<Arc> removedArcs )
        {
            // Unlike the single-arc overload, this leaves the Reverse links of the removed arcs in
            // place.
            base.Remove( removedArcs );
            foreach (var arc in removedArcs)
            {
                //user may be wondering, but we delete this arc from all other arcs that use it in their previous arc list.
                foreach (var otherArc in this)
                {
                    otherArc.RemoveConnection( arc );
                }

                arc.RemoveConnections();
            }
        }

        public override string ToString()
        {
            return string.Format( "{0} [{1}]", Name, this.Count );
        }

        /// <summary>
        /// Alle Routen-Gruppen-Namen des Netzes ermitteln
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetRouteGroupNames()
        {
            // Always returns an empty set.
            return new HashSet<string>();
        }

        public override void Add(Arc arc)
        {
            // Adding an arc also adds its reverse arc, so two-way roads enter the network as a
            // pair.
            base.Add( arc );
            if (arc.Reverse != null)
            {
                base.Add( arc.Reverse );
            }
        }

        public override void Add(IReadOnlyCollection<Arc> arcsToAdd)
        {
            base.Add( arcsToAdd );
            // Only non-null reverses are added as the second batch.
            base.Add( arcsToAdd.Select( x => x.Reverse ).Where( x => x != null ).ToList() );
        }

        /// <summary>
        /// For callers that add each direction on its own and must not add the reverse twice.
        /// </summary>
        public void AddWithoutReverse(Arc a)
        {
            base.Add( a );
        }

        /// <summary>
        /// Signalisiert, dass sich das Straßen-Netz geändert hat.
        /// </summary>
        public void NotifyChanges()
        {
            this.OnPropertyChanged( "NotifyChanges" );
        }
    }
}
