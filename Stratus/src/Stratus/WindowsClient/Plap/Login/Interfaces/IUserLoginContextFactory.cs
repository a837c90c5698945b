using Windows.Shared.UserSessionInfo;

namespace Stratus.WindowsClient.Plap.Login.Interfaces
{
    public interface IUserLoginContextFactory
    {
        /// <summary>
        /// Builds the login context for the given Windows user.
        /// </summary>
        UserLoginContext Create(WindowsUser user);
    }
}
