/*
 * Mutable state shared by LoginLogic and every handler during one login: the controller URL and
 * identity provider used for init, device info, and the onboarding OTP seed and message filled in
 * when the controller asks for onboarding. It also carries consumables and whether the stored
 * password replaces the typed one.
 */
using System.Collections.Generic;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Login
{
    public class LoginData
    {
        public DeviceInfo DeviceInfo { get; set; }

        public ControllerUrl ControllerUrl { get; set; }

        public IdentityProvider IdentityProvider { get; set; }

        public IOtpSeed OnBoardingOtpSeed { get; set; }

        public string OnBoardingOtpMessage { get; set; }

        public List<IConsumable> Consumables { get; set; }

        public bool UseStoredCredentials { get; set; }
    }
}
