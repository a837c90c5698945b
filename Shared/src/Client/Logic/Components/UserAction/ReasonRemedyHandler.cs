/*
 * Asks the user for a reason and records it as a claim. Consume builds a ReasonAction from a
 * RemedyReason. Process passes a non-empty answer to the untrusted-claims handler under the
 * remedy's claim suffix, then shows success feedback.
 */
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Reason-specific implementaion for remedies
    /// </summary>
    public class ReasonRemedyHandler : UserActionLifeCycleHandler
    {
        /// <summary>
        /// Receives the reason claims; it is supplied at construction and used only in Process.
        /// </summary>
        private readonly IUntrustedClaimsHandler _claimsHandler;

        /// <summary>
        /// UserActionConsumer constructor
        /// </summary>
        public ReasonRemedyHandler(UserActionLifeCycleLogic logic, IUntrustedClaimsHandler claimsHandler) : base(logic)
        {
            _claimsHandler = claimsHandler;
        }

        public override void Consume(Interfaces.IConsumable action, Types.ConsumableProperties props)
        {
            if (!(action is ControlChannel.Types.RemedyReason remedyReason))
            {
                return;
            }

            var remedyProps = remedyReason.RemedyProperties;
            var userAction = new ReasonAction(remedyReason.ActionIdentifier, 
                                              remedyProps.ClaimSuffix, 
                                              remedyReason.Message, 
                                              remedyProps.DisplayName);
            RequestAction(userAction, props);
        }
        
        public override void Process(IUserAction action)
        {
            if (!(action is ReasonAction reasonAction))
            {
                return;
            }

            // A null or empty reason is not accepted. The prompt is requested again without an
            // error message, and no claim is added.
            if (string.IsNullOrEmpty(reasonAction.Reason))
            {
                Logic.RequestNewInput(reasonAction);
                return;
            }

            _claimsHandler.AddReasonClaim(reasonAction.ClaimsSuffix, reasonAction.Reason);
            ShowSuccessfulFeedback(action);
        }
    }
}
