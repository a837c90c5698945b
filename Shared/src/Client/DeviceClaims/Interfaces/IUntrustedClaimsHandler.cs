/*
 * Collects device claims and publishes them through the inherited UntrustedClaimsToken and its
 * update event.
 */
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Provider.Interfaces;
using System;
using System.Collections.Generic;

namespace Shared.Client.DeviceClaims.Interfaces
{
    public interface IUntrustedClaimsHandler : IUntrustedClaimsTokenConsumer
    {
        void AddReasonClaim(string claimSuffix, string value);
        
        /// <summary>
        /// The caller supplies the download step as a function from a sequence of strings to script
        /// file contracts, alongside the on-demand claims and script checksums.
        /// </summary>
        void RunDeviceClaimsUpdate(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums, Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction);
        
        void StartScheduledDeviceClaimUpdate();

        void CleanUp();
    }
}
