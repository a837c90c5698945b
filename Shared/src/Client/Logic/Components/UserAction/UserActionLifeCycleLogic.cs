/*
 * Routes remedy consumables and queued user actions through a fixed, ordered chain of handlers,
 * and gives those handlers access to the action center and remedy services. Consume passes each
 * consumable to every handler under a shared lock. EnqueueAction fills a queue from which each
 * Process call takes one action, clears its errors, re-requests its input and hands it to every
 * handler. Action identifiers are checked and released against the action center's UserActionToId
 * map while that map is locked. Releasing a registered action notifies the end listener installed
 * by CreateUserInteraction.
 */
using System;
using System.Collections.Generic;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.IdentityProviders;
using Shared.Debug;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.UserAction
{
    public class UserActionLifeCycleLogic : IRemedyConsumer, IUserActionInteractionProvider
    {
        readonly IActionCenterProvider _actionCenterProvider;
        readonly IdentityProvider _identityProvider;
        readonly IRemedyActionHandler _remedyActionHandler;
        /// <summary>
        /// Filled by EnqueueAction and drained at most one entry per Process call.
        /// </summary>
        private readonly Queue<IUserAction> _actionProcessingQueue;
        private readonly List<UserActionLifeCycleHandler> _handlers;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        /// <summary>
        /// Serialises handler Consume calls across threads.
        /// </summary>
        readonly object _consumeLock = new object();

        public IFIDO2Communication FIDO2Communication { get; }
        /// <summary>
        /// Installed by CreateUserInteraction and notified at most once, when a registered action
        /// is released.
        /// </summary>
        private IUserActionEndListener _userActionEndListener;

        public UserActionLifeCycleLogic(IdentityProvider identityProvider, IActionCenterProvider actionCenterProvider,
            IRemedyActionHandler remedyActionHandler, IUntrustedClaimsHandler untrustedClaimsHandler,
            ProviderHandlerFactory providerHandlerFactory, IFIDO2Communication fido2Communication)
        {
            _identityProvider = identityProvider;
            _remedyActionHandler = remedyActionHandler;
            _actionCenterProvider = actionCenterProvider;
            _actionProcessingQueue = new Queue<IUserAction>();
            _providerHandlerFactory = providerHandlerFactory;
            FIDO2Communication = fido2Communication;

            // Order is important!
            var otpRemedyHandler = new OtpRemedyHandler(this);
            var displayMessageRemedyHandler = new DisplayMessageRemedyHandler(this);
            var reasonRemedyHandler = new ReasonRemedyHandler(this, untrustedClaimsHandler);
            var passwordRemedyHandler = new PasswordRemedyHandler(this);
            var passwordWarningRemedyHandler = new PasswordWarningRemedyHandler(this);
            var motdHandler = new MOTDHandler(this);
            var unsupportedShortcutHandler = new UnsupportedShortcutHandler(this);

            // Both Consume and Process walk this list front to back, so the order here is the
            // order in which the handlers see everything.
            _handlers = new List<UserActionLifeCycleHandler>
            {
                otpRemedyHandler,
                displayMessageRemedyHandler,
                reasonRemedyHandler,
                passwordRemedyHandler,
                passwordWarningRemedyHandler,
                motdHandler,
                unsupportedShortcutHandler,
            };
        }

        public void CreateUserInteraction(IConsumable userActionConsumable,
            IUserActionEndListener userActionListener,
            ConsumableProperties props)
        {
            // Consumption runs before the new listener is installed, so a release triggered while
            // consuming reaches the previous listener, if any, and not this one.
            Consume(userActionConsumable, props);
            lock (_actionCenterProvider.UserActionToId)
            {
                // The map's monitor is re-entrant, so the nested lock in TryRemoveExisting does
                // not block; the previous listener is dropped without being notified.
                TryRemoveExisting();
                _userActionEndListener = userActionListener;
            }
        }

        public void TryRemoveExisting()
        {
            lock (_actionCenterProvider.UserActionToId)
            {
                _userActionEndListener = null;
            }
        }

        private void FinishUserActionListener()
        {
            // Cleared after the call so that a listener fires at most once.
            _userActionEndListener?.UserActionFinished();
            _userActionEndListener = null;
        }

        public void Consume(IEnumerable<IConsumable> consumables, ConsumableProperties props = null)
        {
            // A null sequence is ignored; the same props go to every consumable.
            if (consumables == null)
                return;
            foreach (var consumable in consumables)
                Consume(consumable, props);
        }

        public void Consume(IConsumable action)
        {
            Consume(action, null);
        }

        public void Consume(IConsumable action, ConsumableProperties props)
        {
            // The lock is taken per handler rather than around the loop, so consumables from two
            // threads can interleave between handlers.
            foreach (var handler in _handlers)
                lock (_consumeLock)
                {
                    handler.Consume(action, props);
                }
        }

        public void Process()
        {
            // An empty queue makes the call a no-op.
            if (_actionProcessingQueue.Count > 0)
            {
                var action = _actionProcessingQueue.Dequeue();
                // Errors are cleared and input is re-requested before any handler sees the action.
                RemoveError(action);

                Log.Debug(action.GetType().Name + ": " + action);
                foreach (var handler in _handlers)
                {
                    handler.Process(action);
                }
            }
        }

        private void RemoveError(IAction action)
        {
            action.RemoveErrorMessages();
            _actionCenterProvider.RequestNewInput(action);
        }

        public bool LockActionIdentifier(string id, out IUserAction existingUserAction)
        {
            lock (_actionCenterProvider.UserActionToId)
            {
                // Returns false with the mapped action when the id is already in use, else true;
                // this method adds nothing to the map itself.
                if (_actionCenterProvider.UserActionToId.GetObjectFromId(id, out existingUserAction))
                {
                    return false;
                }

                return true;
            }
        }

        public void ReleaseActionIdentifier(IUserAction action)
        {
            lock (_actionCenterProvider.UserActionToId)
            {
                // An action missing from the map is ignored, and the end listener is left
                // untouched.
                if (!_actionCenterProvider.UserActionToId.ObjectExists(action))
                    return;
                // The listener is notified before the mapping is deleted, both while the map is
                // locked.
                FinishUserActionListener();
                _actionCenterProvider.UserActionToId.DeleteObject(action);
            }
        }

        public void EnqueueAction(IUserAction action)
        {
            _actionProcessingQueue.Enqueue(action);
        }

        /// <summary>
        /// Leaving processing at its default of false clears a flag set earlier, for example by the
        /// push or FIDO2 seeds; actions that are not IUserAction are forwarded unchanged.
        /// </summary>
        public void RequestNewInput(IAction action, bool processing = false)
        {
            // we are abusing the Processing prop for this path
            if (action is IUserAction userAction)
                userAction.Processing = processing;
            _actionCenterProvider.RequestNewInput(action);
        }

        public void RemoveRequest(IAction action)
        {
            _actionCenterProvider.RemoveRequest(action, false);
        }

        public ProviderHandler CreateProviderHandlerFromProvider(IdentityProvider provider)
        {
            return _providerHandlerFactory.CreateProviderHandler(_actionCenterProvider, provider);
        }

        public ProviderHandler CreateProviderHandler(Guid providerId)
        {
            IdentityProvider provider;
            // Guid.Empty selects this instance's own identity provider instead of a lookup.
            if (providerId != Guid.Empty)
                provider = _remedyActionHandler.FetchIdentityProviderById(providerId);
            else
                provider = _identityProvider;

            // A failed lookup is logged and yields null, so callers must cope with a missing
            // handler.
            if (provider == null)
            {
                Log.Error(string.Format("Unable to retrieve identity provider with providerId: {0}", providerId));
                return null;
            }

            return CreateProviderHandlerFromProvider(provider);
        }

        public void ValidateOtp(OtpRequestInformation otpInfo, ref bool canceled)
        {
            // Validation uses this instance's identity provider, and canceled is passed on by
            // reference.
            _remedyActionHandler.ValidateOtp(_identityProvider, otpInfo, ref canceled);
        }

        public bool InitializeOtpSeed(Guid providerId, out IOtpSeed otpSeed)
        {
            // The provider id is passed on together with this instance's own identity provider.
            return _remedyActionHandler.InitializeOtpSeed(_identityProvider, providerId, out otpSeed);
        }

        public bool ValidateEnterPassword(EnterPasswordInfo enterPasswordInfo, out Ui.Types.ErrorMessage errorMessage)
        {
            // Unlike the OTP calls, no identity provider is passed here.
            return _remedyActionHandler.ValidateEnterPassword(enterPasswordInfo, out errorMessage);
        }
    }
}
