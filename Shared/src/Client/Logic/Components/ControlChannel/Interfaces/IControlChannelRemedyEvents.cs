/*
 * Declares the events a control channel raises for remedies and token changes, each with its own
 * delegate taking one payload object. IControlChannelEvents extends this interface with a closed
 * event, and IControlChannelClient implements both, so subscribers attach here to react to
 * messages, OTP and password prompts, reasons, renewals, revocations, removed sessions and app
 * updates.
 */
using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    public interface IControlChannelRemedyEvents
    {
        event DisplayMessageDelegate OnDisplayMessage;
        event OtpAuthenticationDelegate OnOtpAuth;
        event RenewPasswordDelegate OnEnterPassword;
        event ReasonDelegate OnReason;
        event TokenRenewalDelegate OnTokenRenewal;
        event TokenRevocationDelegate OnTokenRevocation;
        event SessionRemovedDelegate OnSessionRemoved;
        event AppUpdateDelegate OnAppUpdate;
    }

    public delegate void DisplayMessageDelegate(RemedyDisplayMessage remedyDisplayMessage);
    public delegate void OtpAuthenticationDelegate(RemedyOtp remedyOtp);
    public delegate void RenewPasswordDelegate(RemedyEnterPassword enterPassword);
    public delegate void ReasonDelegate(RemedyReason remedyReason);
    public delegate void TokenRenewalDelegate(TokenRenewal tokenRenewal);
    public delegate void TokenRevocationDelegate(TokenRevocation tokenRevocation);
    public delegate void SessionRemovedDelegate(SessionRemoved reason);
    public delegate void AppUpdateDelegate(Contracts.AppsContract apps);
}
