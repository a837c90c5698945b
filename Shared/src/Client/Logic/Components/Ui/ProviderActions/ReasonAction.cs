/*
 * User action that asks the user for a reason, tied to a claims suffix.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class ReasonAction : UserAction
    {
        public string ClaimsSuffix { get; }

        /// <summary>
        /// Left empty at construction and filled in with the user's answer.
        /// </summary>
        public string Reason { get; set; }

        public ReasonAction(string id, string claimsSuffix, string message, string source) :
            base(id, message, source)
        {
            ClaimsSuffix = claimsSuffix;
        }

        public override string ToString()
        {
            return $"ClaimsSuffix: {ClaimsSuffix}, Message: {Message}, Reason: {Reason}";
        }

        public override string Type => "reason";
    }
}
