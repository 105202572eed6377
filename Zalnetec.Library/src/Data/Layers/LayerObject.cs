using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zalnetec.Library.Extensions;

namespace Zalnetec.Library.Data.Layers {
  /// <summary>
  /// Layerobjekt für alle Layer-Tabellen, das enthält einen Namen und einen Inaktiv-Flag.
  /// </summary>
  [Serializable]
  public class LayerObject : IdNameObject, IComparable<LayerObject> {

    protected bool isActive;

    /// <summary>
    /// Ermittelt oder setzt einen Wert, ob das Layerobjekt aktiviert ist.
    /// </summary>
    [Browsable(false)]
    public virtual bool IsActive {
      get {
        return isActive;
      }
      set {
        // Notifies only on a real change and does not mark the object dirty. A new object starts
        // inactive.
        if (isActive != value) {
          isActive = value;
          OnPropertyChanged("IsActive");
        }
      }
    }

    public int CompareTo(LayerObject other) {
      // A null other throws NullReferenceException. string.CompareTo compares culture-sensitively.
      return Name.ToStringIfNotNull().CompareTo(other.Name.ToStringIfNotNull());
    }

    /// <summary>
    /// Statisches LayerObject-Element, welches immer als leeres Element auftreten soll (kann bspw. im GridView genutzt werden)
    /// </summary>
    public static readonly LayerObject EmptyLayerObject = new LayerObject();

  }
}
