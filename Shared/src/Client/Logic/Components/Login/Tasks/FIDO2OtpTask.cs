/*
 * A PushOtpTask subtype that adds no members, so only its type sets it apart.
 */
namespace Shared.Client.Logic.Components.Login.Tasks
{
    public class FIDO2OtpTask : PushOtpTask
    {
        public FIDO2OtpTask()
        {
        }
    }
}
