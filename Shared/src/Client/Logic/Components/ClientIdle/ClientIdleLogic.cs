/*
 * Raises OnTrigger once the system has been idle at least as long as the controller's inactivity
 * setting. Process is meant to be called repeatedly with the current time; the internal Timeout
 * limits how often the idle check actually runs. A setting of zero or less disables the check, and
 * _triggerSent ensures the trigger fires at most once per instance.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.DeviceClaims.Interfaces;


namespace Shared.Client.Logic.Components.ClientIdle
{
    public class ClientIdleLogic : IClientIdleLogic
    {
        private readonly ControllerApi _controllerApi;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly Timeout _idleTimeout = new Timeout((TimePassed)5, Timeout.Behavior.Normal);
        private bool _triggerSent;

        public event TriggerDelegate OnTrigger; 

        public ClientIdleLogic(ControllerApi controllerApi, ISystemInformationProvider systemInformationProvider)
        {
            _controllerApi = controllerApi;
            _systemInformationProvider = systemInformationProvider;
        }

        public void Process(Time currentTime)
        {
            if (_controllerApi.InactivityTimeoutMinutes <= 0 || !_idleTimeout.HasTimedOut(currentTime))
            {
                return;
            }

            // The setting is in minutes and is multiplied by 60 before comparison: with 15
            // minutes, the trigger needs SystemIdleTime of 900 or more.
            if (_systemInformationProvider.SystemIdleTime >= _controllerApi.InactivityTimeoutMinutes * 60 && !_triggerSent)
            {
                // Set before invoking, and never cleared here, so later passes never raise the
                // event again.
                _triggerSent = true;

                OnTrigger?.Invoke();
            }
        }
    }
}
