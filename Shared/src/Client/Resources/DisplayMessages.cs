namespace Shared.Client.Resources
{
    /// <summary>
    /// The messages the client shows, in the current language.
    /// </summary>
    public static class DisplayMessages
    {
        public static string AdditionalAuthenticationFailed => I18NHelper.Localize("DisplayMessages.AdditionalAuthenticationFailed");
        public static string ApiIncompatibleError => I18NHelper.Localize("DisplayMessages.ApiIncompatibleError");
        public static string CertificateFailed => I18NHelper.Localize("DisplayMessages.CertificateFailed");
        public static string CertificateNotFound => I18NHelper.Localize("DisplayMessages.CertificateNotFound");
        public static string CertificateNotSupported => I18NHelper.Localize("DisplayMessages.CertificateNotSupported");
        public static string CertificateSignError => I18NHelper.Localize("DisplayMessages.CertificateSignError");
        public static string ClientUpdateServiceError => I18NHelper.Localize("DisplayMessages.ClientUpdateServiceError");
        public static string ClientUpdateStartError => I18NHelper.Localize("DisplayMessages.ClientUpdateStartError");
        public static string ControllerConnectionError => I18NHelper.Localize("DisplayMessages.ControllerConnectionError");
        public static string DefaultOnBoardingOtpMessage => I18NHelper.Localize("DisplayMessages.DefaultOnBoardingOtpMessage");
        public static string DefaultOnBoardingOtpPushMessage => I18NHelper.Localize("DisplayMessages.DefaultOnBoardingOtpPushMessage");
        public static string DisplayNameNoSpecialChar => I18NHelper.Localize("DisplayMessages.DisplayNameNoSpecialChar");
        public static string FIDO2IncorrectKeyError => I18NHelper.Localize("DisplayMessages.FIDO2IncorrectKeyError");
        public static string FIDO2UnlockKeyError => I18NHelper.Localize("DisplayMessages.FIDO2UnlockKeyError");
        public static string FIDO2UnsupportedPlatform => I18NHelper.Localize("DisplayMessages.FIDO2UnsupportedPlatform");
        public static string InternalError => I18NHelper.Localize("DisplayMessages.InternalError");
        public static string InvalidCertificateError => I18NHelper.Localize("DisplayMessages.InvalidCertificateError");
        public static string InvalidIdentityProvider => I18NHelper.Localize("DisplayMessages.InvalidIdentityProvider");
        public static string InvalidOtp => I18NHelper.Localize("DisplayMessages.InvalidOtp");
        public static string InvalidPassword => I18NHelper.Localize("DisplayMessages.InvalidPassword");
        public static string JsonRpcBadUriFormat => I18NHelper.Localize("DisplayMessages.JsonRpcBadUriFormat");
        public static string JsonRpcErrorInternalError => I18NHelper.Localize("DisplayMessages.JsonRpcErrorInternalError");
        public static string JsonRpcErrorNotImplemented => I18NHelper.Localize("DisplayMessages.JsonRpcErrorNotImplemented");
        public static string JsonRpcErrorRequestFailed => I18NHelper.Localize("DisplayMessages.JsonRpcErrorRequestFailed");
        public static string JsonRpcErrorTimeout => I18NHelper.Localize("DisplayMessages.JsonRpcErrorTimeout");
        public static string JsonRpcLoginStateInvalid => I18NHelper.Localize("DisplayMessages.JsonRpcLoginStateInvalid");
        public static string JsonRpcMimeStateInvalid => I18NHelper.Localize("DisplayMessages.JsonRpcMimeStateInvalid");
        public static string JsonRpcUaRequestNotFound => I18NHelper.Localize("DisplayMessages.JsonRpcUaRequestNotFound");
        public static string LicenseError => I18NHelper.Localize("DisplayMessages.LicenseError");
        public static string LoginFailed => I18NHelper.Localize("DisplayMessages.LoginFailed");
        public static string NoEntitlementToken => I18NHelper.Localize("DisplayMessages.NoEntitlementToken");
        public static string NotAController => I18NHelper.Localize("DisplayMessages.NotAController");
        public static string OnBoardingFailedError => I18NHelper.Localize("DisplayMessages.OnBoardingFailedError");
        public static string OnBoardingRequired => I18NHelper.Localize("DisplayMessages.OnBoardingRequired");
        public static string PleaseContactYourAdministrator => I18NHelper.Localize("DisplayMessages.PleaseContactYourAdministrator");
        public static string ProcessFailedToStart => I18NHelper.Localize("DisplayMessages.ProcessFailedToStart");
        public static string RadiusReEnter => I18NHelper.Localize("DisplayMessages.RadiusReEnter");
        public static string SamlFailed => I18NHelper.Localize("DisplayMessages.SamlFailed");
    }
}
