/*
 * Runs FIDO2 registration and authentication against a USB security key through native wrapper
 * calls. Each call runs on its own long-running task, so the blocking device call stays off the
 * caller's thread. The wrapper's output string and error structure are packed into a FIDO2Result.
 * Any exception from the call is logged and replaced with a generic internal-error message.
 */
using System.Threading.Tasks;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.FIDO2
{
    public class FIDO2OverUSBCommunication : IFIDO2Communication
    {
        public Task<FIDO2Result> Register(string request)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // A device-level failure arrives through the out error rather than as an
                    // exception, and is passed on unchanged in the result.
                    var result = FIDO2Wrapper.shim_fido2_register(request, out var error);
                    return new FIDO2Result(result, error);
                }
                catch
                {
                    Log.Error("Error occured when communicating with the security key.");
                    throw new ErrorMessageException(DisplayMessages.InternalError, false);
                }
            }, TaskCreationOptions.LongRunning);
        }

        public Task<FIDO2Result> Authenticate(string request)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    var result = FIDO2Wrapper.shim_fido2_authenticate(request, out var error);
                    return new FIDO2Result(result, error);
                }
                catch
                {
                    Log.Error("Error occured when communicating with the security key.");
                    throw new ErrorMessageException(DisplayMessages.InternalError, false);
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
