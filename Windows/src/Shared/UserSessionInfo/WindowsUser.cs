namespace Windows.Shared.UserSessionInfo
{
    /// <summary>
    /// The user of a Windows session.
    /// </summary>
    public class WindowsUser
    {
        public WindowsUser(string name, string domain)
        {
            Name = name;
            Domain = domain;
        }

        public string Name { get; }
        public string Domain { get; }

        /// <summary>
        /// "DOMAIN\name", as CreateUserString(name, domain) makes it.
        /// </summary>
        public string CreateUserString()
        {
            return CreateUserString(Name, Domain);
        }

        public static string CreateUserString(string user, string domain)
        {
            return domain + "\\" + user;
        }
    }
}
