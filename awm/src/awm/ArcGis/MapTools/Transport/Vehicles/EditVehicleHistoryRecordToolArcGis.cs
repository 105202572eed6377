/*
 * A selection-only tool for vehicle history records with selection permitted from the start. Its
 * search ignores Candidates and instead runs over the history of every active vehicle, gathered
 * afresh on each click.
 */
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Vehicles
{
    /// <summary>
    /// Enables selection of <see cref="VehicleHistoryRecord"/>
    /// </summary>
    public class EditVehicleHistoryRecordToolArcGis : PointObjectToolArcGis<VehicleHistoryRecord>
    {
        public EditVehicleHistoryRecordToolArcGis(string name, EsriRenderingService renderingService, int clickRadius) : base(name, renderingService, clickRadius)
        {
            HasSelectUac = true;
        }

        /// <inheritdoc />
        protected override void SelectImplementation(MapPoint p, IList<VehicleHistoryRecord> candidates)
        {
            // The passed candidates are discarded, so Candidates plays no part in which record is
            // selected.
            base.SelectImplementation(p, 
                Impl.Instance.Resources.GetAllActive<Vehicle>()
                    .SelectMany(v => v.History)
                    .ToList());
        }
    }
}
