/*
 * User action for a second-factor step: a typed code, a push approval or a FIDO2 check. It can
 * carry enrolment data and running push or FIDO2 tasks. ActionCenter.CleanUp cancels those tasks
 * through StopTask.
 */
using System.Collections.Generic;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using System.Threading;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class OtpAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        /// <summary>
        /// Keeps the message passed at construction, apart from the Message held by the base.
        /// </summary>
        public string OriginalMessage { get; }

        public string Secret { get; set; }
        public string Barcode { get; set; }
        public string OtpUrl { get; set; }
        public string RadiusState { get; set; }
        /// <summary>
        /// Carried as a plain int; no unit is applied in this class.
        /// </summary>
        public int Timeout { get; set; }
        public bool Push { get; set; }
        public bool FIDO2 { get; set; }
        public bool SendPassword { get; set; }
        public PushOtpTask PushTask { get; set; }
        public string ExtraErrorMessage { get; set; }
        public FIDO2OtpTask FIDO2Task { get; set; }
        public string Otp { get; set; }

        public OtpAction(string id, string message, RemedyProperties remedyProperties) :
            base(id, message, remedyProperties.DisplayName)
        {
            RemedyProperties = remedyProperties;
            OriginalMessage = message;
        }

        public override string ToString()
        {
            return $"Message: {Message}, RemedyProperties: {RemedyProperties}, RadiusState: {RadiusState}";
        }

        public override List<ErrorMessage> GetErrorMessages()
        {
            // Reports only the action's own ErrorMessage, as a list of zero or one entries. A null
            // or empty message gives an empty list, and ExtraErrorMessage is never included.
            return ErrorMessage.CreateErrorMessagesList(ErrorMessage);
        }

        public override void RemoveErrorMessages()
        {
            base.RemoveErrorMessages();
            // Clears the extra error as well as the base errors, so a retry starts with no stale
            // text.
            ExtraErrorMessage = null;
        }

        /// <summary>
        /// Sets cancel flags only; each task is expected to check its flag.
        /// </summary>
        public void StopTask()
        {
            if (PushTask != null)
            {
                PushTask.Canceled = true;
            }
            if (FIDO2Task != null)
            {
                FIDO2Task.Canceled = true;
            }
        }

        /// <summary>
        /// FIDO2 wins over Push. For example, with FIDO2 and Push both true the type is "mfaFido2",
        /// and with both false it is "mfaCode".
        /// </summary>
        public override string Type => FIDO2 ? "mfaFido2" : Push ? "mfaPush" : "mfaCode";
    }
}
