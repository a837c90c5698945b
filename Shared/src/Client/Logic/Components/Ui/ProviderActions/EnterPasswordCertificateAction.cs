/*
 * User action that asks for a password to unlock a certificate, carrying the remedy details and a
 * callback that produces the signed data.
 */
using System;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordCertificateAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        /// <summary>
        /// The callback is only stored here; whoever handles the action invokes it.
        /// </summary>
        public Func<SignedData> CreateSignedDataFunction { get; }

        /// <summary>
        /// remedyProperties must not be null, because its DisplayName is read before the
        /// constructor body runs.
        /// </summary>
        public EnterPasswordCertificateAction(string id, string message, RemedyProperties remedyProperties,
            Func<SignedData> createSignedDataFunction) :
            base(id, message, remedyProperties.DisplayName)
        {
            RemedyProperties = remedyProperties;
            CreateSignedDataFunction = createSignedDataFunction;
        }

        public override string Type => "enterPasswordCertificate";
    }
}
