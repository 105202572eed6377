using System.ComponentModel;

namespace Zalnetec.Library.Configuration
{
    /// <summary>
    /// Definiert eine konfigurations-template das Aktualisierungs-Funktionalität zur verfügung stellt
    /// </summary>
    public abstract class ConfigurationBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Wird ausgelöst wenn sich eine Eigenschaft geändert hatte
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Löst das <see cref="PropertyChanged"/> Event aus
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Raised on the caller's thread. There is no check that the value changed, so every
            // call raises the event.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Überprüft ob die Konfiguration valide ist
        /// </summary>
        public virtual void Validate()
        {

        }
    }
}
