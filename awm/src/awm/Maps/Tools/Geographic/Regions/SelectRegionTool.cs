/*
 * Map tool that finds which of a given set of regions contain a clicked point. It reports them
 * together through the RegionsSelected event, and a click inside none of them raises nothing.
 */
using System.Collections.Generic;
using zalnetec.awm.Geographic.Regions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Geographic.Regions
{
    public class SelectRegionTool : MapTool
    {
        public event System.Action<ICollection<GeographicRegion>> RegionsSelected;
        protected void RaiseRegionsSelected(ICollection<GeographicRegion> regions)
        {
            if (RegionsSelected != null)
                RegionsSelected(regions);
        }

        IEnumerable<GeographicRegion> candidates = null;

        public SelectRegionTool(IEnumerable<GeographicRegion> candidates) : base("Region auswählen")
        {
            this.candidates = candidates;
        }

        public override void LeftMouseClick(System.Drawing.Point p, Zennetia.SyraLor.LatLon c)
        {
            List<GeographicRegion> selection = new List<GeographicRegion>();
            foreach (var region in candidates)
            {
                // The cheap bounding-box test comes first, so the full containment check only runs
                // for regions whose box holds the point.
                if(region.GetBoundingBox().Contains(c) && region.Contains(c))
                    selection.Add(region);
            }
            if (selection.Count > 0)
                RaiseRegionsSelected(selection);
        }
    }
}
