using System.Collections.Generic;
using System.Linq;
using CredentialManagement;

namespace Stratus.WindowsClient.SettingsManagement
{
    /// <summary>
    /// Secrets kept in the Windows credential storage, each under "prefix" + name, so that the
    /// user's client ("EvsaTixSDP:") and the services ("EvsaTixService:") keep theirs apart.
    /// </summary>
    public class Keychain
    {
        public Keychain(string targetPrefix)
        {
            TargetPrefix = targetPrefix;
        }

        public string TargetPrefix { get; }

        public void Store(string name, string username, string secret)
        {
            using (var credential = new Credential
                   {
                       Target = TargetPrefix + name,
                       Username = username,
                       Password = secret,
                       PersistanceType = PersistanceType.LocalComputer,
                       Type = CredentialType.Generic
                   })
            {
                credential.Save();
            }
        }

        /// <summary>
        /// False when nothing is stored under the name.
        /// </summary>
        public bool Fetch(string name, out string username, out string secret)
        {
            using (var credential = new Credential { Target = TargetPrefix + name })
            {
                var found = credential.Load();
                username = found ? credential.Username : null;
                secret = found ? credential.Password : null;
                return found;
            }
        }

        public string Fetch(string name)
        {
            return Fetch(name, out _, out var secret) ? secret : null;
        }

        public void Remove(string name)
        {
            using (var credential = new Credential { Target = TargetPrefix + name })
            {
                credential.Delete();
            }
        }

        /// <summary>
        /// The names stored that start with the given text.
        /// </summary>
        public List<string> Names(string startingWith = "")
        {
            using (var credentials = new CredentialSet(TargetPrefix + startingWith + "*"))
            {
                return credentials.Load().Select(credential => credential.Target.Substring(TargetPrefix.Length)).ToList();
            }
        }

        public void RemoveAll()
        {
            Names().ForEach(Remove);
        }
    }
}
