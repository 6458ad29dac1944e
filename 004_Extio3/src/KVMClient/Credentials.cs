namespace KVMClient
{
    /// <summary>
    /// User name and password with which requests to a Unit are authenticated.
    /// </summary>
    public class Credentials
    {
        /// <summary>
        /// Gets or sets the user name; a domain user is given as "DOMAIN\user".
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets new credentials with an empty user name and password, meaning none are needed.
        /// </summary>
        public static Credentials Empty => new Credentials { UserName = string.Empty, Password = string.Empty };
    }
}
