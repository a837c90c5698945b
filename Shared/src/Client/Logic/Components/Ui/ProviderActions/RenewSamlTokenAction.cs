/*
 * A renew user action for a SAML token with a fixed id and type; ToString shows only its name.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions {
    public class RenewSamlTokenAction : RenewUserAction {
        private const string FixedId = "renew-saml";

        public RenewSamlTokenAction(string name) : base(FixedId, name) {
        }

        public override string ToString() {
            return $"Name: {Name}";
        }

        public override string Type => "renewSaml";
    }
}
