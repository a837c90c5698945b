/*
 * Chooses the message shown when OTP authentication fails.
 */
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerOtp
    {

		
        public static string GetOtpErrorMessage(bool isPush, bool isFIDO2, bool isGlobal)
		{
			var errorMessage = DisplayMessages.InvalidOtp;

			// A failure that is not global always gives InternalError, whatever the push and FIDO2
			// flags are. A global failure gives InvalidOtp unless it was push or FIDO2.
			if (!isGlobal)
			{
				errorMessage = DisplayMessages.InternalError;
			}
			else if (isPush || isFIDO2)
			{
				errorMessage = DisplayMessages.AdditionalAuthenticationFailed;
			}

			return errorMessage;
		}




    }


}
