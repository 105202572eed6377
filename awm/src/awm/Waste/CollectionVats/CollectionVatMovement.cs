/*
 * Records one vat relocation: the vat, the time, and where it came from and went to, with each
 * side held as a collection point or a depot. Every setter passes the old and new value to
 * SetDirty before storing, then raises a property-change notification, so the change tracking of
 * LayerObject sees each edit. OldLocation and NewLocation reduce each side to one AddressLocation,
 * and the point wins over the depot. ToString builds a German sentence from the same fields.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using System;

namespace zalnetec.awm.Waste.CollectionVats
{
  public class CollectionVatMovement : LayerObject
  {
    private CollectionVat vat;
    public CollectionVat Vat
    {
      get { return vat; }
      set { SetDirty(vat, value); vat = value; OnPropertyChanged("Vat"); }
    }

    public AddressLocation OldLocation
    {
      get
      {
        // The helper's Move leaves both old fields null for a vat whose Id is -1, so in that case
        // this returns null.
        if(OldPoint != null)
        {
          return OldPoint;
        }
        if (OldVatDepot != null)
        {
          return OldVatDepot;
        }
        return null;
      }
    }

    public AddressLocation NewLocation
    {
      get
      {
        // The helper's Delete calls Move with no depot and no point, so a deletion movement has a
        // null NewLocation.
        if (NewPoint != null)
        {
          return NewPoint;
        }
        if (NewVatDepot != null)
        {
          return NewVatDepot;
        }
        return null;
      }
    }

    private CollectionPoint oldPoint;
    public CollectionPoint OldPoint
    {
      get { return oldPoint; }
      set { SetDirty(oldPoint, value); oldPoint = value; OnPropertyChanged("OldPoint"); }
    }

    private CollectionPoint newPoint;
    public CollectionPoint NewPoint
    {
      get { return newPoint; }
      set { SetDirty(newPoint, value); newPoint = value; OnPropertyChanged("NewPoint"); }
    }

    private CollectionVatDepot oldVatDepot;
    public CollectionVatDepot OldVatDepot
    {
      get { return oldVatDepot; }
      set { SetDirty(oldVatDepot, value); oldVatDepot = value; OnPropertyChanged("OldVatDepot"); }
    }

    private CollectionVatDepot newVatDepot;
    public CollectionVatDepot NewVatDepot
    {
      get { return newVatDepot; }
      set { SetDirty(newVatDepot, value); newVatDepot = value; OnPropertyChanged("NewVatDepot"); }
    }

    private DateTime timestamp;
    public DateTime Timestamp
    {
      get { return timestamp; }
      set { SetDirty(timestamp, value); timestamp = value; OnPropertyChanged("Timestamp"); }
    }

    private int idMovement = -1;
    public int IdMovement
    {
      get { return idMovement; }
      set { SetDirty(idMovement, value); idMovement = value; OnPropertyChanged("IdMovement"); }
    }

    public override string ToString()
    {
      // Any side without a point is labelled "Behälterlager" even when its depot is null too, as
      // in a deletion. The name then comes from ToStringIfNotNull on null.
      return $"Behälter {vat.ToStringIfNotNull()} wurde am {timestamp.ToString("dd.MM.yyyy HH:mm:ss")} von {(OldPoint != null ? "Sammelstelle" : "Behälterlager" )} '{(OldPoint != null ? OldPoint.ToStringIfNotNull() : OldVatDepot.ToStringIfNotNull())}'" +
             $" nach {(NewPoint != null ? "Sammelstelle" : "Behälterlager")} '{(NewPoint != null ? NewPoint.ToStringIfNotNull() : NewVatDepot.ToStringIfNotNull())}' verschoben";

    }
  }
}
