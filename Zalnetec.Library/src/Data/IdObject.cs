using System;
using System.ComponentModel;

namespace Zalnetec.Library.Data
{
  [Serializable]
  public abstract class IdObject : StateObject, ICachable {

    #region Properties
    private int id;

    /// <summary>
    /// -1 marks an object that has not been saved to the database yet.
    /// </summary>
    public const int NoId = -1;

    public IdObject()
    {
      // New objects start without an ID.
      id = NoId;
      IsPropertyChangedNotificationEnabled = true;
    }


    /// <summary>
    /// Ermittelt oder setzt die ID aus der SQL-Datenbank
    /// </summary>
    /// <value>Die ID aus der Datenbank</value>
    [Browsable(false)]
    public virtual int Id
    {
      get
      {
        return id;
      }
      set
      {
        // Raises PropertyChanged on every assignment, even with an unchanged value, and does not
        // touch the dirty flag.
        id = value;
        OnPropertyChanged("Id");
      }
    }

    /// <summary>
    /// Ermittelt ob die ID gesetzt ist
    /// </summary>
    public virtual bool HasId
    {
      get
      {
        // Any value other than -1, including 0, counts as a set ID.
        return Id != NoId;
      }
    }
    #endregion
  }

  public static class IdObjectExtensions {
    /// <summary>
    /// Ermittelt die ID eines Objektes, sofern das Objekt nicht null ist, wenn null ist wird IdObject.NoId (-1) zurückgegeben.
    /// </summary>
    /// <param name="obj">Objekt</param>
    /// <returns>ID des Objektes, wenn das Objekt nicht null ist, wenn null ist wird IdObject.NoId (-1) zurückgegeben.</returns>
    public static int GetIdIfNotNull(this IdObject obj) {
      if (obj != null) {
        return obj.Id;
      }
      return IdObject.NoId;
    }

    /// <summary>
    /// Ermittelt die ID eines Objektes, sofern das Objekt nicht null ist, wenn null ist wird DBNull.Value zurückgegeben.
    /// </summary>
    /// <param name="obj">Objekt</param>
    /// <returns>ID des Objektes, wenn das Objekt nicht null ist, wenn null ist wird DBNull.Value zurückgegeben.</returns>
    public static object GetIdIfNotNullOrDBNull(this IdObject obj) {
      // Returns a boxed int for a parameter value. A non-null object without an ID gives -1, not
      // DBNull.
      if (obj != null) {
        return obj.Id;
      }
      return DBNull.Value;
    }
  }
}
