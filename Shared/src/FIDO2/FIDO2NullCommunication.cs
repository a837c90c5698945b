/*
 * Implements the FIDO2 interface for platforms without security-key support: registration and
 * authentication both return a task that faults with an unsupported-platform message.
 */
using System.Threading.Tasks;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;

namespace Shared.FIDO2
{
    public class FIDO2NullCommunication : IFIDO2Communication
    {
        public Task<FIDO2Result> Register(string request)
        {
            // The request is ignored, and awaiting the task rethrows this ErrorMessageException.
            return Task<FIDO2Result>.Factory.StartNew(() => { throw new ErrorMessageException(DisplayMessages.FIDO2UnsupportedPlatform, false); }, TaskCreationOptions.LongRunning);
        }

        public Task<FIDO2Result> Authenticate(string request)
        {
            return Task<FIDO2Result>.Factory.StartNew(() => { throw new ErrorMessageException(DisplayMessages.FIDO2UnsupportedPlatform, false); }, TaskCreationOptions.LongRunning);
        }
    }
}
