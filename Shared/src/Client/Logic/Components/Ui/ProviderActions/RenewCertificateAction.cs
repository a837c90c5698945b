/*
 * Renew action for a certificate with a fixed Id. As a RenewUserAction it is removed from
 * UserActionToId when ActionCenter removes it.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewCertificateAction : RenewUserAction
    {
        private const string FixedId = "renew-certificate";

        public RenewCertificateAction(string name) :
            base(FixedId, name)
        {
        }

        public override string ToString()
        {
            return $"Name: {Name}";
        }

        public override string Type => "renewCertificate";
    }
}
