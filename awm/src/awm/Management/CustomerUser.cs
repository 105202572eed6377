namespace zalnetec.awm.Management
{
    /// <summary>
    /// Die Klasse stellt einen Benutzer für das Awm - System dar.
    /// </summary>
    public class CustomerUser
    {
        /// <summary>
        /// Only the user name is held here; no customer or password is stored.
        /// </summary>
        public string Username { get; set; }
    }
}
