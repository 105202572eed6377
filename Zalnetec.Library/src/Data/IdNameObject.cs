/*
 * Gives IdObject a change-tracked name. Setting Name turns null into an empty string and ignores
 * unchanged values. It asks the optional IsNameUnique callback before accepting the value, then
 * marks the object dirty, stores the name, calls RenamedIdNameObject with the old name and raises
 * PropertyChanged. A rejected name throws DuplicateNameException and leaves the stored name
 * untouched.
 */
using System;
using System.Data;
using System.Xml.Serialization;

namespace Zalnetec.Library.Data
{
  /// <summary>
  /// Basisklasse für ein Objekt mit Namen.
  /// </summary>
  [Serializable]
  public class IdNameObject : IdObject
  {
    #region Events

    /// <summary>
    /// Set by an owner such as UniqueNameLayer; when it is null, every name is accepted.
    /// </summary>
    public delegate bool IsNameUniqueDelegate(string newName);
    [XmlIgnore]
    public IsNameUniqueDelegate IsNameUnique;

    public delegate void RenamedLayerObjectDelegate(string oldName);
    [XmlIgnore]
    public RenamedLayerObjectDelegate RenamedIdNameObject;

    #endregion
    #region Properties
    private string name = string.Empty;

    /// <summary>
    /// Ermittelt oder setzt den Namen.
    /// </summary>
    /// <value>Der Name.</value>
    public virtual string Name
    {
      get
      {
        return name;
      }
      set
      {
        string newName = value;
        if (newName == null)
        {
          newName = string.Empty;
        }

        if (name.Equals(newName) == false)
        {
          if (IsNameUnique == null || IsNameUnique(newName))
          {
            string oldName = name;
            // Runs before the assignment so the old and new values can still be compared.
            SetDirty(name, newName);
            name = newName;

            if (RenamedIdNameObject != null)
            {
              // Runs after the new name is stored, so the handler can read the new name from the
              // object and re-key it by the old one.
              RenamedIdNameObject(oldName);
            }
            OnPropertyChanged("Name");
          }
          else
            throw new DuplicateNameException(string.Format("{0} mit dem Namen existiert bereits und kann daher nicht in '{1}' umbenannt werden.", GetType().GetFriendlyName(true), newName));
        }
      }
    }
    #endregion
    #region Hilfsroutinen

    public override string ToString()
    {
      return Name;
    }
    #endregion
  }
}
