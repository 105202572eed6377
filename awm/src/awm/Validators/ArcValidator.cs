/*
 * Validates a road-network arc. The arc needs begin and end intersections, which are handed to the
 * intersection validator, and every waypoint node must point back to this arc before the node
 * validator checks it. Error messages name the arc by an address string built from street, zip
 * code and city, followed by its Id.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zennetia.SyraLor;

namespace zalnetec.awm.Validators
{
    public class ArcValidator : IValidator<Arc>
    {
        readonly NodeValidator nodeValidator;
        readonly IntersectionValidator intersectionValidator;
        public ArcValidator(NodeValidator nodeValidator, IntersectionValidator intersectionValidator)
        {
            this.nodeValidator = nodeValidator;
            this.intersectionValidator = intersectionValidator;
        }

        public void Validate(Arc item)
        {
            if (item.Begin == null)
                throw new ValidationException(string.Format("Der Streckenabschnitt {0} ({1}) hat keinen Startpunkt", GetAddressForArc(item), ((IdObject)item).Id), "Begin");

            if (item.End == null)
                throw new ValidationException(string.Format("Der Streckenabschnitt {0} ({1}) hat keinen Endpunkt", GetAddressForArc(item), ((IdObject)item).Id), "End");

            intersectionValidator.Validate(item.Begin);
            intersectionValidator.Validate(item.End);

            // Each node's back-reference is tested before that node is validated, so a node that
            // belongs to another arc throws without reaching the node validator.
            foreach (var iNode in item.Nodes)
            {
                if (iNode.Arc != item)
                    throw new ValidationException(string.Format("Der Streckenabschnitt {0} ({1}) enthält einen Wegpunkt, der zu einem anderen Streckenabschnitt gehört", GetAddressForArc(item), ((IdObject)item).Id), "Node.Arc");
                nodeValidator.Validate(iNode);
            }
        }
        /// <summary>
        /// Builds "street, zip city", adding the comma only when a street and at least one later
        /// part exist; for example, street "Hauptstr.", an empty zip code and city "Ulm" give
        /// "Hauptstr., Ulm".
        /// </summary>
        static string GetAddressForArc(Arc item)
        {
            string address = item.Address.Street;
            if (!string.IsNullOrEmpty(item.Address.Street) && (!string.IsNullOrEmpty(item.Address.Zipcode) || !string.IsNullOrEmpty(item.Address.City)))
            {
                address += ",";
            }
            if (!string.IsNullOrEmpty(item.Address.Zipcode))
            {
                address += " " + item.Address.Zipcode;
            }
            if (!string.IsNullOrEmpty(item.Address.City))
            {
                address += " " + item.Address.City;
            }
            return address;
        }
    }
}
