/*
 * Drives profile changes through a queue of unstarted tasks. CreateProfile, SetProfile,
 * RemoveProfile and AcceptUserApproval enqueue their work and return the task's awaiter. Process
 * runs at most one queued task per call, synchronously on the caller's thread, then raises
 * OnSetupUpdated. OnSetupWillBeUpdated fires before a profile change is queued and after
 * RetrieveSetup, while RetrieveSetup and SetDisplayName act at once. In service mode with nothing
 * queued, Process re-reads the setup whenever a retry timeout expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Url;
using Shared.Debug;

namespace Shared.Client.Logic.Profile
{
    public class SetupLogic
    {
        private readonly Setup _currentSetup;
        private readonly ISettingsManager _settingsManager;
        private readonly IControllerLoginApi _controllerLoginApi;

        private readonly Queue<Task> _taskProcessingQueue = new Queue<Task>();

        /// <summary>
        /// Retry timer for service mode; Process re-arms it after each retry, and a successful
        /// CreateProfile resets it.
        /// </summary>
        private readonly Timeout _headlessRetryTimeout;

        public delegate void SetupWillBeUpdated();
        public event SetupWillBeUpdated OnSetupWillBeUpdated;
        public delegate void SetupUpdated();
        public event SetupUpdated OnSetupUpdated;

        public SetupLogic(ISettingsManager settingsManager, ISecureStorage secureStorage, IControllerLoginApi controllerLoginApi)
        {
            _settingsManager = settingsManager;
            _currentSetup = new Setup(settingsManager, secureStorage);
            _controllerLoginApi = controllerLoginApi;
            _headlessRetryTimeout = new TimeoutIncreasing(1, 30, Timeout.Behavior.Inactive);
        }

        /// <summary>
        /// Reloads state and then selects a profile. With no stored profiles it tries migration or
        /// a config-bearing controller URL. Otherwise it uses the id saved in settings, or falls
        /// back to the first stored id when that one is missing and writes the fallback back to
        /// settings.
        /// </summary>
        public Setup RetrieveSetup(Action<Exception> createProfileErrorHandler = null)
        {
            _currentSetup.Preload();
            var profileIds = _currentSetup.ProfileIds;
            var profileId = _settingsManager.Profile;

            if (profileIds.Count == 0)
            {
                InitializeSetup(createProfileErrorHandler);
            }
            else
            {
                if (!profileIds.Contains(profileId))
                {
                    var first = profileIds.First();
                    _settingsManager.Profile = first;
                    profileId = first;
                }
                _currentSetup.SetProfile(profileId);
            }

            OnSetupWillBeUpdated?.Invoke();
            return _currentSetup;
        }

        /// <summary>
        /// When migration succeeds nothing more is done. Otherwise a profile is created only if the
        /// old controller URL carries embedded config, and since CreateProfile only queues work,
        /// the profile appears after a later Process call.
        /// </summary>
        private void InitializeSetup(Action<Exception> createProfileErrorHandler)
        {
            Log.Info("No profiles found. Attempting to migrate from older settings.");
            if (_currentSetup.TryMigrate())
            {
                Log.Info("Nothing to migrate.");
                return;
            }

            Log.Info("Retrieving stored setup.");
            var settingsControllerUrl = _settingsManager.ControllerUrl;

            if (String.IsNullOrEmpty(UrlFormatter.GetUrlConfig(settingsControllerUrl)))
            {
                Log.Info("No setup is stored.");
                return;
            }

            Log.Info("Found stored Controller URL includes config.");

            CreateProfile(settingsControllerUrl.ToString(), createProfileErrorHandler);
        }

        /// <summary>
        /// The approval is applied only when Process runs the queued task; the returned awaiter
        /// completes then.
        /// </summary>
        public TaskAwaiter AcceptUserApproval()
        {
            var task = new Task(() => _currentSetup.AcceptUserApproval());
            _taskProcessingQueue.Enqueue(task);
            return task.GetAwaiter();
        }

        /// <summary>
        /// Runs immediately and throws ErrorMessageException carrying the validation message. A
        /// blank name passes and is stored as given.
        /// </summary>
        public void SetDisplayName(String displayName)
        {
            if (!DisplayNameValidation.Validate(displayName, out string parsedDisplayName, out ErrorMessage errorMessage))
            {
                throw new ErrorMessageException(errorMessage.Message);
            }

            _currentSetup.UpdateDisplayName(parsedDisplayName);
            OnSetupUpdated?.Invoke();
        }

        public Profile FindProfile(Uri controllerUrl, string identityProviderName)
        {
            return _currentSetup.FindProfile(controllerUrl, identityProviderName);
        }

        /// <summary>
        /// The queued work validates the URL and reads its embedded config, has the login API
        /// initialize the controller and resolve a provider, and stores the profile. UrlException
        /// becomes an ErrorMessageException with the user-friendly text, and errorHandler sees both
        /// kinds first. Because Process uses RunSynchronously, these exceptions are captured in the
        /// task and surface through the returned awaiter.
        /// </summary>
        public TaskAwaiter CreateProfile(String url, Action<Exception> errorHandler = null)
        {
            OnSetupWillBeUpdated?.Invoke();

            var task = new Task(() =>
            {
                Log.Info("New Controller URL received.");
                try
                {
                    var controllerUri = UrlFormatter.ValidateControllerUrl(url, out var urlConfigContract);
                    var controllerUrl = new ControllerUrl(controllerUri, urlConfigContract.Spa);

                    _controllerLoginApi.InitializeController(
                        controllerUrl,
                        urlConfigContract.CaFingerprint,
                        urlConfigContract.IdentityProviderName,
                        out var identityProvider,
                        out var newCertificate);

                    // Example: host h1 and provider p1 with no profileName in the link give
                    // "h1-p1".
                    var profileName = urlConfigContract.ProfileName ?? controllerUri.Host + "-" + identityProvider.Name;
                    _currentSetup.StoreProfile(profileName, controllerUrl, identityProvider, newCertificate);
                    _headlessRetryTimeout.Reset();
                }
                catch (UrlException e)
                {
                    errorHandler?.Invoke(e);
                    Log.Info(e.Message);
                    throw new ErrorMessageException(e.UserFriendlyError);
                }
                catch (ErrorMessageException e)
                {
                    errorHandler?.Invoke(e);
                    throw;
                }
            });
            _taskProcessingQueue.Enqueue(task);
            return task.GetAwaiter();
        }

        /// <summary>
        /// The login action is submitted right away, before Process runs the queued switch. The
        /// task cleans up the login API, loads the profile and saves its id in settings.
        /// </summary>
        public TaskAwaiter SetProfile(String profileId, ILoginAction loginAction)
        {
            Log.Info("Changing profile.");
            OnSetupWillBeUpdated?.Invoke();

            var task = new Task(() =>
            {
                _controllerLoginApi.CleanUp();
                _currentSetup.SetProfile(profileId);
                _settingsManager.Profile = profileId;
                Log.Info("Profile changed to " + _currentSetup.SelectedProfile.Name);
            });

            _taskProcessingQueue.Enqueue(task);
            loginAction.SubmitWithLinks(true, false);

            return task.GetAwaiter();
        }

        /// <summary>
        /// After removal the selection is cleared, and RetrieveSetup picks another stored profile
        /// or starts initialization. As in SetProfile, the login action is submitted before the
        /// task runs.
        /// </summary>
        public TaskAwaiter RemoveProfile(string profileId, ILoginAction loginAction)
        {
            OnSetupWillBeUpdated?.Invoke();
            var task = new Task(() =>
            {
                _controllerLoginApi.CleanUp();
                _currentSetup.RemoveProfile(profileId);
                _currentSetup.ClearProfile();
                RetrieveSetup();
            });

            _taskProcessingQueue.Enqueue(task);
            loginAction.SubmitWithLinks(true, false);

            return task.GetAwaiter();
        }

        /**
         * Executes tasks to manipulate setup. Returns true when epr client is ready to login.
         */
        public bool Process(Time currentTime)
        {
            // Only one task runs per call, so several queued changes need several calls, and the
            // final check stays false while any remain.
            if (_taskProcessingQueue.Count > 0)
            {
                _taskProcessingQueue.Dequeue().RunSynchronously();
                OnSetupUpdated?.Invoke();
            }

            else if (_settingsManager.IsService)
            {
                // Between retries the method returns false without looking at Created. On expiry
                // the timeout is re-armed before the setup is re-read.
                if (_headlessRetryTimeout.HasTimedOut(currentTime))
                {
                    _headlessRetryTimeout.ActivateTimeout(currentTime, Timeout.Behavior.Normal);
                    RetrieveSetup();
                }
                else
                {
                    return false;
                }
            }
            // Ready only when nothing is queued and Created holds, meaning approval was given and
            // a profile is selected.
            return _taskProcessingQueue.Count == 0 && _currentSetup.Created;
        }
    }
}
