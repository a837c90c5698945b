using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using Shared.Base.Stream.Interfaces;
using Shared.Service.Interfaces;

namespace Windows.Shared.Pipe
{
    /// <summary>
    /// Creates a named pipe server open to the given access rules, and optionally to one user only.
    /// </summary>
    public class PipeServerFactory : IServiceServerCommunicationFactory
    {
        private readonly string _pipeName;
        private readonly List<PipeAccessRule> _accessRules;
        private readonly string _debugName;
        private readonly string _allowedUser;

        public static PipeAccessRule AdminAccessRule =>
            new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);

        public static PipeAccessRule UserAccessRule =>
            new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);

        /// <param name="allowedUser">"DOMAIN\name" of the only user let in, or null for anyone the rules allow.</param>
        public PipeServerFactory(string pipeName, List<PipeAccessRule> accessRules, string debugName, string allowedUser)
        {
            _pipeName = pipeName;
            _accessRules = accessRules;
            _debugName = debugName;
            _allowedUser = allowedUser;
        }

        public PipeServerFactory(string pipeName, PipeAccessRule accessRule, string debugName)
            : this(pipeName, new List<PipeAccessRule> { accessRule }, debugName, null)
        {
        }

        public ICommunicationServer Create(bool start = true)
        {
            var server = new PipeServer(_pipeName, _accessRules, _debugName, _allowedUser);
            if (start)
            {
                server.Start();
            }
            return server;
        }
    }
}
