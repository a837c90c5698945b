namespace Shared.Client.Tokens
{
    public class Credentials
    {
        public Credentials()
        {
        }

        public Credentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Logged: names the user only.
        /// </summary>
        public override string ToString() => $"{nameof(Username)}: {Username}";
    }
}
