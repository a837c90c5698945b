/*
 * A renew user action with a fixed id and type renewCredentials, carrying a password that the
 * caller sets.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions {
    public class RenewCredentialsAction : RenewUserAction {
        private const string FixedId = "renew-credentials";

        public RenewCredentialsAction(string name) : base(FixedId, name) { }
        public string Password { get; set; }

        public override string Type => "renewCredentials";
    }
}
