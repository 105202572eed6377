using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Zalnetec.Library.Data
{
  /// <summary>
  /// The event field is marked NonSerialized, so after binary deserialization the object has no
  /// subscribers.
  /// </summary>
  [Serializable]
  public abstract class PropertyChangedNotifier : INotifyPropertyChanged
  {

    #region Events

    /// <summary>
    /// Tritt auf wenn sich ein Wert seitens put_ Methode ändert
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Properties

    public PropertyChangedNotifier()
    {
      IsPropertyChangedNotificationEnabled = true;
    }

    /// <summary>
    /// Ermittelt oder setzt ob die Klasse das Eventhandler-Event "PropertyChanged" auslöst, IsPropertyChanged muss true sein.
    /// </summary>
    [XmlIgnore]
    public virtual bool IsPropertyChangedNotificationEnabled { get; set; }

    #endregion Properties

    #region Eventhändler

    /// <summary>
    /// Löst bei einer Wertänderung eines Members über eine Put Methode das PropertyChanged Event aus.
    /// </summary>
    /// <param name="propertyName">Der Name der Property, welche geändert wurde.</param>
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
      // Nothing is raised while notifications are disabled. When propertyName is omitted,
      // CallerMemberName supplies the name of the calling member.
      if (PropertyChanged != null && IsPropertyChangedNotificationEnabled)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion Eventhändler

  }
}
