/*
 * Defines the kinds of control channel action, the reasons a disconnect can carry, and a base
 * interface that tags each action with its kind.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    public enum ControlChannelType
    {
        DisplayMessage,
        Otp,
        OtpWithError,
        OtpWithSeed,
        Reason,
        RenewPassword,
        Renewal,
        Revocation,
        SessionRemoved
    }

    public enum DisconnectReason
    {
        General,
        ApiIncompatible,
        InternalServerError,
        Unknown
    }

    public interface IControlChannelAction
    {
        ControlChannelType Type { get; }
    }
}
