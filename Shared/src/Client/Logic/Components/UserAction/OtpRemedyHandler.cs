/*
 * Handles OTP remedies sent over the control channel. Consume turns a RemedyOtp into an OtpAction.
 * InitiateAction then prepares an OTP seed for the action's provider before the action is shown,
 * and removes the action if that fails. The seed's data is put into the message, and the seed sets
 * up the action with this handler. Process later sends push actions to HandlePushResult and typed
 * codes to HandleOtpResult, which validates them and handles a RADIUS re-initialisation by
 * preparing a new seed.
 */
using System.Threading;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// OTP-specific implementaion for remedies
    /// </summary>
    public partial class OtpRemedyHandler : UserActionLifeCycleHandler
    {
        /// <summary>
        /// UserActionConsumer constructor
        /// </summary>
        public OtpRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
        {
        }

        /// <summary>
        /// Replaces the base behaviour of showing the action at once. An action whose seed cannot
        /// be initialised is treated like a user cancel: it is logged, removed and its identifier
        /// released.
        /// </summary>
        protected override void InitiateAction(IUserAction action)
        {
            if (!InitializeOtpSeed(action as OtpAction))
            {
                RemoveCancelledAction(action);
            }
        }

        public override void Consume(Interfaces.IConsumable action, Types.ConsumableProperties props)
        {
            if (action is ControlChannel.Types.RemedyOtp remedyOtp)
            {
                var otpAction = new OtpAction(remedyOtp.ActionIdentifier, remedyOtp.Message, remedyOtp.RemedyProperties);
                RequestAction(otpAction, props);
            }
        }

        private bool InitializeOtpSeed(OtpAction action)
        {
            if (Logic.InitializeOtpSeed(action.RemedyProperties.ProviderId, out var otpSeed))
            {
                // The placeholder is replaced in OriginalMessage, not Message, so a second call
                // after a RADIUS re-initialisation starts from the untouched text.
                action.Message = RadiusChallenge.ReplaceRadiusMessagePlaceholder(action.OriginalMessage, otpSeed);
                otpSeed.InitializeAction(action, this);
                return true;
            }

            return false;
        }

        internal void RequestNewInput(OtpAction action)
        {
            // Passes on the action's own Processing flag, which the FIDO2 and push paths set
            // before calling this.
            Logic.RequestNewInput(action, action.Processing);
        }

        internal void RequestOtpSeedInformationAction(SecretOtp otpSeed, OtpAction otpNormalAction)
        {
            // Both the user's answer and a cancel of the info prompt remove it and show the OTP
            // prompt again, so the info prompt can never end the OTP remedy.
            var otpSeedInformation = otpSeed.ToInfoAction(otpNormalAction.Message);

            otpSeedInformation.OnUserInput += () =>
                                              {
                                                  Logic.RemoveRequest(otpSeedInformation);
                                                  Logic.RequestNewInput(otpNormalAction);
                                              };
            otpSeedInformation.OnCancel += () =>
                                           {
                                               Debug.Log.Info("OTP Seed action with message '" + otpSeedInformation.Message + "' has been cancelled by the user.");
                                               Logic.RemoveRequest(otpSeedInformation);
                                               Logic.RequestNewInput(otpNormalAction);
                                           };

            Logic.RequestNewInput(otpSeedInformation);
        }

        private void HandleOtpResult(OtpAction action)
        {
            // Built from the typed Otp and the RadiusState kept on the action; all three flags are
            // false here, unlike in the push and FIDO2 requests.
            var otpRequest = new OtpRequestInformation(action.RemedyProperties,
                                                       action.Otp,
                                                       action.RadiusState,
                                                       action.Timeout,
                                                       false, false, 
                                                       false);
            try
            {
                // Nothing here sets this flag; it exists only because ValidateOtp takes it by ref.
                var validateCanceled = false;
                Logic.ValidateOtp(otpRequest, ref validateCanceled);
                ShowSuccessfulFeedback(action);
            }
            catch (ErrorMessageException e)
            {
                action.ErrorMessage = e.UiError.IfGlobalOtherwiseLocalError();
                action.ExtraErrorMessage = e.UiError.ExtraMessage;
                Logic.RequestNewInput(action);
            }
            catch (RadiusReinitializeException e)
            {
                action.ExtraErrorMessage = e.ExtraMessage;
                // The action stays open either way. If a fresh seed is obtained, the message is
                // rebuilt and the user is asked to enter the code again; otherwise an internal
                // error is shown.
                if (InitializeOtpSeed(action))
                {
                    action.ErrorMessage = new ErrorMessage(DisplayMessages.RadiusReEnter);
                }
                else
                {
                    action.ErrorMessage = new ErrorMessage(DisplayMessages.InternalError);
                }

                Logic.RequestNewInput(action);
            }
        }

        public override void Process(IUserAction action)
        {
            if (action is OtpAction otpAction)
            {
                // FIDO2 actions need nothing here because their own task validates the result and
                // shows feedback. Every other OtpAction carries a typed code.
                if (otpAction.Push)
                {
                    HandlePushResult(otpAction);
                }
                else if(!otpAction.FIDO2)
                {
                    HandleOtpResult(otpAction);
                }
            }
        }
    }
}
