using System;
using System.Xml.Serialization;

namespace Zalnetec.Library.Data {
  [Serializable]
  public abstract class StateObject : PropertyChangedNotifier {
    private bool hasDirtyComponents = false;
    /// <summary>
    /// New objects start dirty. Only MarkAsNotDirty or a subclass clears the flag.
    /// </summary>
    private bool isDirty = true;
    private DateTime lastChange = DateTime.MinValue;

    [XmlIgnore]
    public virtual bool IsDirty {
      get { return isDirty; }
    }

    /// <summary>
    /// Prüft, ob sich die Werte geändert haben und setzt IsDirty, sofern das Objekt nicht bereits in ein anderen Zustand befindet (aber nicht zürück)
    /// </summary>
    public virtual void SetDirty(ValueType oldValue, ValueType newValue) {
      // SetDirty only ever sets the flag. Once the object is dirty, no further comparison is made.
      if (IsDirty) {
        return;
      }
      if (oldValue != null) {
        // Value types are compared with Equals, so a boxed 5 against 5 is not a change.
        if (oldValue.Equals(newValue) == false) {
          isDirty = true;
        }
      }
      else if (newValue != null) {
        isDirty = true;
      }
    }

    public virtual void SetDirty(object oldValue, object newValue) {
      if (IsDirty) {
        return;
      }
      if (oldValue != null) {
        // Compares object references, so two distinct string instances with the same text count as
        // a change.
        if (oldValue != newValue) {
          isDirty = true;
        }
      }
      else if (newValue != null) {
        isDirty = true;
      }
    }

    public virtual void SetDirty() {
      isDirty = true;
    }


    [XmlIgnore]
    public virtual bool HasDirtyComponents
    {
      get { return hasDirtyComponents; }
      protected set { hasDirtyComponents = value; }
    }

    /// <summary>
    /// Ermittelt oder setzt den Zeitpunkt der letzten Änderung zyklischer Art für das Container-Objekt.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public DateTime LastChange
    {
      get { return lastChange; }
      // Not updated by SetDirty. Callers maintain it themselves.
      set { lastChange = value; }
    }

    /// <summary>
    /// Markiert das Element als nicht geändert.
    /// </summary>
    public virtual void MarkAsNotDirty() {
      isDirty = false;
      HasDirtyComponents = false;
    }
  }
}
