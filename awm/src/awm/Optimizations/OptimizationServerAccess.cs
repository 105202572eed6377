/*
 * Holds the credentials and address for reaching an optimization server as an IdObject. Each
 * property setter raises a change notification, even when the value is unchanged. Port starts at
 * OptimizationServerConfiguration.SERVER_PORT and the strings start empty, so a new instance fails
 * Validate at the username check. ToString gives a compact user@host:port label.
 */
using Zalnetec.Library.Data;
using System;

namespace zalnetec.awm.Optimizations
{
    [Serializable]
    public class OptimizationServerAccess : IdObject
    {
        #region Fields

        private string username = "";
        private string password = "";
        private string hostname = "";
        private int port = OptimizationServerConfiguration.SERVER_PORT;

        #endregion

        #region Properties

        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                OnPropertyChanged("Username");
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }

        public string Hostname
        {
            get { return hostname; }
            set
            {
                hostname = value;
                OnPropertyChanged("Hostname");
            }
        }

        public int Port
        {
            get { return port; }
            set
            {
                port = value;
                OnPropertyChanged("Port");
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Example: user "admin", host "srv1" and the default port give "admin@srv1:9001"; the
            // password is not included.
            return $"{Username}@{Hostname}:{Port}";
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Standard Constructor
        /// </summary>

        public OptimizationServerAccess()
        {
        }
        
        #endregion
        #region Methods

        /// <summary>
        /// Ueberprueft, ob alle noetigen Attribute gesetzt sind
        /// </summary>

        public void Validate()
        {
            // The checks run in this order and stop at the first failure, so each call reports at
            // most one problem. Null and empty strings are rejected, but whitespace-only values
            // pass.
            if (string.IsNullOrEmpty(Username))
            {
                throw new Zalnetec.Library.ValidationException("Der Serverzugriff benötigt einen Benutzernamen");
            }

            if (string.IsNullOrEmpty(Password))
            {
                throw new Zalnetec.Library.ValidationException("Der Serverzugriff benötigt ein Passwort");
            }

            if (string.IsNullOrEmpty(Hostname))
            {
                throw new Zalnetec.Library.ValidationException("Der Serverzugriff hat keinen Servernamen");
            }

            // Only zero is rejected; a negative or out-of-range port passes this check.
            if (Port == 0)
            {
                throw new Zalnetec.Library.ValidationException("Der Serverzugriff benötigt einen Port");
            }
        }

        #endregion
    }
}
