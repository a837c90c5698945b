/*
 * Windows service host that keeps the Session registry in step with user logons and logoffs. A
 * logon adds a new session and reports its user to UserLoginContextHandler. A logoff removes the
 * session and reports the removed user. Every notification, handled or not, then goes to the base
 * class.
 */
using System.ServiceProcess;
using Shared.Debug;
using Shared.Service.Interfaces;
using Stratus.WindowsClient.Plap.Login;
using Windows.Shared.Service;
using Windows.Shared.UserSessionInfo;

namespace Stratus.WindowsClient.Plap
{
    public class PlapWindowsService : WindowsService
    {
        private readonly UserLoginContextHandler _userLoginContextHandler;

        public PlapWindowsService(ISystemService systemService, UserLoginContextHandler userLoginContextHandler) : base(systemService)
        {
            _userLoginContextHandler = userLoginContextHandler;
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Log.Debug($"On Session change {changeDescription.SessionId}");

            // User logged in manually or automatically (auto-logon).
            if (changeDescription.Reason == SessionChangeReason.SessionLogon)
            {
                SessionLogon(changeDescription.SessionId);
            }
            else if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
            {
                SessionLogoff(changeDescription.SessionId);
            }

            // Runs for every reason, after any logon or logoff handling above.
            base.OnSessionChange(changeDescription);
        }

        private void SessionLogon(int sessionId)
        {
            // A session id already present is not added again, so a repeated logon for the same id
            // gives only one NewSessionUser call.
            var user = Session.Get(sessionId);
            if (user != null)
            {
                Log.Debug($"User with sessionId '{sessionId}' already exists as '{user.Name}'");
                return;
            }

            user = Session.Add(sessionId);
            // Session.Add can yield null; then the handler is not told and only a warning is
            // logged.
            if (user != null)
            {
                Log.Info($"New user '{user.Name}' found with sessionId '{sessionId}'");
                _userLoginContextHandler.NewSessionUser(user);
            }
            else
            {
                Log.Warn($"Failed to add '{sessionId}'");
            }
        }

        private void SessionLogoff(int sessionId)
        {
            // The user is looked up before Remove so the object is still in hand for the log line
            // and the handler; Remove runs whether or not a user was found.
            var user = Session.Get(sessionId);
            Session.Remove(sessionId);

            if (user == null)
            {
                Log.Warn($"User with sessionId '{sessionId}' doesn't exist but was removed");
                return;
            }

            Log.Info($"Removing user '{user.Name}' with sessionId '{sessionId}'");
            _userLoginContextHandler.RemovedSessionUser(user);
        }
    }
}
