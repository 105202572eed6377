/*
 * Stores one login account (server, customer, username, password and an encrypted-password flag)
 * as a StateObject. Each setter hands the old and new value to SetDirty before overwriting the
 * field, then raises a change notification. GetUser and GetCustomer split a username written as
 * user@tenant into its parts. When there is no '@', they fall back to the whole username and to
 * the Customer property.
 */
using Zalnetec.Library.Data;
using System;

namespace zalnetec.awm.Configuration
{
    public class PrisatraCustomerAccount : StateObject, IComparable<PrisatraCustomerAccount>
    {
        private string server = string.Empty;
        public string Server
        {
            get { return server; }
            set
            {
                SetDirty(server, value);
                server = value;
                OnPropertyChanged(nameof(Server));
            }
        }

        private string customer = string.Empty;
        /// <summary>
        /// Gets or sets the customer name.
        /// </summary>
        /// <value>
        /// The customer.
        /// </value>
        public string Customer
        {
            get { return customer; }
            set
            {
                SetDirty(customer, value);
                customer = value;
                OnPropertyChanged(nameof(Customer));
            }
        }
        public string GetCustomer()
        {
            if (Username.Contains("@"))
            {
                // With more than one '@', only the second part is used: "a@b@c" gives "b".
                return Username.Split('@')[1];
            }

            return Customer;
        }
        public string GetUser()
        {
            if (Username.Contains("@"))
            {
                // For "user@tenant" this returns "user"; without an '@' the whole username is
                // returned.
                return Username.Split('@')[0];
            }
            return Username;
        }

        private string username = string.Empty;
        public string Username
        {
            get { return username; }
            set
            {
                SetDirty(username, value);
                username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        private bool hasEncryptedPassword;
        public bool HasEncryptedPassword
        {
            get { return hasEncryptedPassword; }
            set
            {
                SetDirty(hasEncryptedPassword, value);
                hasEncryptedPassword = value;
                OnPropertyChanged(nameof(HasEncryptedPassword));
            }
        }

        private string password = string.Empty;
        public string Password
        {
            get { return password; }
            set
            {
                SetDirty(password, value);
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public override string ToString()
        {
            // Uses the Customer property, not GetCustomer, so a username of "user@tenant" with
            // Customer "x" prints "user@tenant@x".
            return $"{Username}@{Customer}";
        }

        public int CompareTo(PrisatraCustomerAccount other)
        {
            // Orders by server first and then username, using one culture-sensitive comparison of
            // the concatenated strings; other must not be null.
            return (Server + Username).CompareTo(other.Server + other.Username);
        }
    }
}
