/*
 * One remedy step of a client app. RemedyType parses Type, and only remedies marked Active are
 * offered for user interaction.
 */
namespace Shared.Client.Logic.Components.ClientApps.Types
{
    public struct ClientAppRemedy
    {
        public string Type { get; }
        public bool Active { get; }
        public ClientAppRemedyParams Params { get; }

        public ClientAppRemedy(string type, bool active, ClientAppRemedyParams appRemedyParams)
        {
            Type = type;
            Active = active;
            Params = appRemedyParams;
        }
    }
}
