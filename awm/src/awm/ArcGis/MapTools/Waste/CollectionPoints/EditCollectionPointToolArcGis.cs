/*
 * A collection point editing tool whose create, move and delete rights come from the
 * Collectionpoints permissions, with selection always allowed and draw mode denied. Creating
 * builds a new collection point at the click, gives it the first private-category type, and fills
 * in address and name from reverse geocoding when the result is valid. Each selection refreshes
 * the hint, which then shows the address of the last selected point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.ArcGis.MapTools.Waste.CollectionPoints
{
    /// <summary>
    /// Enables editing of <see cref="CollectionPoint"/>.
    /// </summary>
    public class EditCollectionPointToolArcGis : PointObjectToolArcGis<CollectionPoint>
    {
        public EditCollectionPointToolArcGis(string name, EsriRenderingService renderingService, int clickRadius) : base(name, renderingService, clickRadius)
        {
            HelpPage = "Sammelstellen erstellen, verschieben und löschen";
            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("Collectionpoints.Create");
            HasMoveUac = Impl.Instance.IsUacAllowed("Collectionpoints.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("Collectionpoints.Delete");
            HasDrawUac = false;
        }
        
        /// <inheritdoc />
        public override void Deactivate()
        {
            // The base On... methods draw highlights under Owner when there is one, while the base
            // Deactivate clears only those under the tool itself.
            if(Owner != null)
                RenderingService.ClearHighlightedPoints(Owner);

            base.Deactivate();
        }

        /// <inheritdoc />
        protected override void OnSelected(ICollection<CollectionPoint> items)
        {
            base.OnSelected(items);
            ShowHint();
        }

        /// <inheritdoc />
        protected override void CreateImplementation(MapPoint p)
        {
            var collectionPoint = CollectionPointHelper.Create();
            collectionPoint.Position = new PointObject(p).Position;

            // FirstOrDefault leaves Type null when no private-category type exists.
            var collectionPointType = Impl.Instance.Resources
                .GetAll<CollectionPointType>(t => t.Category == CollectionPointTypeCategory.Privat).FirstOrDefault();
            collectionPoint.Type = collectionPointType;

            var geocodingService = new ZalnetecGeoCodingService(100d);
            var address = geocodingService.ReverseGeoCode(collectionPoint.Position);
            // With an invalid address, Address and Name keep whatever CollectionPointHelper.Create
            // gave them.
            if (address.IsValid())
            {
                new AddressHelper().AutoCorrectWritingStyleForCulture(address,
                    PrisatraLibraryConfiguration.Instance.DefaultCountryCode);

                collectionPoint.Address = address;
                
                // Set Name to Address
                collectionPoint.Name = address.ToString();
            }
            collectionPoint.IsActive = true;

            // Unlike the base version, the point is not added to Candidates; OnCreated makes it
            // the selection, highlights it and raises Created.
            OnCreated(collectionPoint);
        }

        /// <inheritdoc />
        protected override string GetHint()
        {
            var hint = base.GetHint();

            // display last selected object
            if (SelectedObjects.Any() && SelectedObjects.Last() != null)
            {
                // OnSelected calls ShowHint, so the address shown follows each new selection.
                hint = $"{hint} ({SelectedObjects.Last().Address})";
            }

            return hint;
        }
    }
}
