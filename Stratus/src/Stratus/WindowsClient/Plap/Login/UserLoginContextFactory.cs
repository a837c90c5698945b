/*
 * Creates one UserLoginContext per Windows user, passing along the listener factory and the UI and
 * service paths fixed at construction, so the contexts differ only by user.
 */
using Stratus.WindowsClient.Plap.Factory;
using Stratus.WindowsClient.Plap.Login.Interfaces;
using Windows.Shared.UserSessionInfo;

namespace Stratus.WindowsClient.Plap.Login
{
    public class UserLoginContextFactory : IUserLoginContextFactory
    {
        private readonly PlapPipeServiceListenerFactory _listenerFactory;
        private readonly string _uiPath;
        private readonly string _servicePath;
        
        public UserLoginContextFactory(PlapPipeServiceListenerFactory listenerFactory, string uiPath, string servicePath)
        {
            _listenerFactory = listenerFactory;
            _uiPath = uiPath;
            _servicePath = servicePath;
        }

        /// <summary>
        /// Each call returns a new context that has not been run; disposing it is up to the caller.
        /// </summary>
        public UserLoginContext Create(WindowsUser user)
        {
            return new UserLoginContext(_listenerFactory, _uiPath, _servicePath, user);
        }
    }
}
