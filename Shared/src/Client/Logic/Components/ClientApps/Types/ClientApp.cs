/*
 * Immutable snapshot of one client app as a source delivered it: its Id, display name, status,
 * launch data and remedies. ToString gives the form used in debug logs, for example 'mail' -
 * Remedy for an app with Id mail in Remedy status.
 */
using System;
using System.Collections.Generic;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    public struct ClientApp
    {
        public string Id { get; }
        public string DisplayName { get; }
        public ClientAppStatus Status { get; }
        public ClientAppData Data { get; }
        public List<ClientAppRemedy> Remedies { get; }

        public ClientApp(string id, string displayName, ClientAppStatus status, ClientAppData data, List<ClientAppRemedy> remedies)
        {
            Id = id;
            DisplayName = displayName;
            Status = status;
            Data = data;
            Remedies = remedies;
        }

        public override string ToString()
        {
            return "'" + Id + "' - "+ Enum.GetName(typeof(ClientAppStatus), Status);
        }
    }
}
