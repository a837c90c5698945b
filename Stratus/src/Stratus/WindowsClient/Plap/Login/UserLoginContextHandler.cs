using System;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Debug;
using Stratus.WindowsClient.Plap.Login.Interfaces;
using Stratus.WindowsClient.Plap.RpcService.Interfaces;
using Windows.Shared.UserSessionInfo;

namespace Stratus.WindowsClient.Plap.Login
{
    /// <summary>
    /// Handles PLAP login and logout, and takes care of setting up the user context to run the
    /// stand alone client as the logged in user.
    /// </summary>
    public class UserLoginContextHandler : IPlapSessionConsumer
    {
        public string? PlapUser { get; private set; }
        public bool UserPlapSessionIsActive { get; private set; }

        private readonly IActionCenterConsumer _actionCenter;
        private readonly IUserLoginContextFactory _userLoginContextFactory;
        private readonly ISettingsManager _settingsManager;
        private UserLoginContext? _userLoginContext;

        public UserLoginContextHandler(IActionCenterConsumer actionCenter, IUserLoginContextFactory userLoginContextFactory, ISettingsManager settingsManager)
        {
            _actionCenter = actionCenter;
            _userLoginContextFactory = userLoginContextFactory;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// A new user has logged in
        /// </summary>
        /// <param name="user">The user that logged in</param>
        public void NewSessionUser(WindowsUser user)
        {
            var newUser = user.CreateUserString();
            Log.Debug($"New session as user '{newUser}', with expected user as '{PlapUser}'.");

            // Only the session of the user announced by LoggedInPlapUser gets a context; other
            // users' sessions are ignored, and a null PlapUser never matches a user string.
            if (string.Equals(PlapUser, newUser, StringComparison.OrdinalIgnoreCase))
            {
                Log.Info($"Creating new login context for user '{user.Name}.'");
                // Leaving service mode is what lets device claims run impersonated as this user
                // and lets device scripts run.
                _settingsManager.IsService = false;
                _actionCenter.SetDisplayName(user.Name);
                _userLoginContext = _userLoginContextFactory.Create(user);

                // Blocks this thread until the user process has started or failed.
                if (_userLoginContext.Run().Result)
                {
                    Log.Info("User process successfully started.");
                    UserPlapSessionIsActive = true;
                }
                else
                {
                    Log.Error("User process could not be started.");
                    // On failure the context is disposed but the field still holds it, so a later
                    // RemoveLoginContext disposes it again.
                    _userLoginContext.Dispose();
                    UserPlapSessionIsActive = false;
                }
            }
        }

        /// <summary>
        /// A session user has removed its session
        /// </summary>
        /// <param name="user">The user that logged out</param>
        public void RemovedSessionUser(WindowsUser user)
        {
            var removedUser = user.CreateUserString();
            Log.Debug($"Session removal detected for '{removedUser}', with expected user '{PlapUser}'");

            // Sessions of other users leave the context, the PLAP user and service mode as they
            // are.
            if (string.Equals(PlapUser, removedUser, StringComparison.OrdinalIgnoreCase))
            {
                Log.Info("The currently logged in PLAP user has logged out");
                UserPlapSessionIsActive = false;
                RemoveLoginContext();
            }
        }

        /// <summary>
        /// Plap login, should be mainly used to expect the logged in user in the session handler
        /// </summary>
        /// <param name="username">The username that logged in through PLAP</param>
        /// <param name="domain">The domain that logged in through PLAP</param>
        public void LoggedInPlapUser(string username, string domain)
        {
            var newPlapUser = WindowsUser.CreateUserString(username, domain);
            Log.Info($"User has logged in to EvsaTix from PLAP as '{newPlapUser}'");

            // A second login without a logout first tears down the previous user's context, so
            // only one user context exists at a time.
            if (_userLoginContext != null)
            {
                Log.Info("New login on PLAP, remove current context");
                RemoveLoginContext();
            }

            // Set after RemoveLoginContext, which clears PlapUser, so the new user survives the
            // cleanup.
            PlapUser = newPlapUser;
        }

        /// <summary>
        /// Plap logout, clean up the current login context
        /// </summary>
        public void LoggedOutPlapUser()
        {
            Log.Info("User has requested logout from EvsaTix using PLAP");
            RemoveLoginContext();
        }

        /// <summary>
        /// Undoes NewSessionUser and LoggedInPlapUser together: disposes the context, forgets the
        /// expected user, logs out and goes back to service mode.
        /// </summary>
        private void RemoveLoginContext()
        {
            _userLoginContext?.Dispose();
            _userLoginContext = null;
            PlapUser = null;
            _actionCenter.Logout();
            _settingsManager.IsService = true;
        }
    }
}
