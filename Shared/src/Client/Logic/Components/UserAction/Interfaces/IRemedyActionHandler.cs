/*
 * Remedy steps for a user action: validating an entered password, validating an OTP, initializing
 * an OTP seed, and looking up an identity provider by ID; outcomes come back as bools with out
 * values, or through the ref canceled flag.
 */
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;
using System;

namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    public interface IRemedyActionHandler
    {
        bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage);
        void ValidateOtp(IdentityProvider identityProvider, OtpRequestInformation info, ref bool canceled);
        bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId, out IOtpSeed otpSeed);
        IdentityProvider FetchIdentityProviderById(Guid id);
    }
}
