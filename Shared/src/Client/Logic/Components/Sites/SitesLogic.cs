/*
 * Keeps one SiteLogic per site id in step with site statuses reported from outside.
 * SynchronizeSites marks the component Working, disposes and drops logics whose ids vanished, and
 * creates logics for new ids. It then hands every logic its status, runs Process for the
 * non-disconnected ones in parallel tasks, and marks the component Idle only if every logic
 * reports Idle. GetSites and ClientAppSourceProviders read the same dictionary. Dispose disposes
 * all logics in parallel, bounded by the logout timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Sites.Types;
using Site = Shared.Client.Vpn.Site;
using Shared.Debug;
using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Sites
{
    public class SitesLogic : IClientAppSourcesProvider
    {
        /// <summary>
        /// Keyed by site id; after SynchronizeSites its keys equal the latest status keys.
        /// </summary>
        readonly Dictionary<string, SiteLogic> _siteLogics = new Dictionary<string, SiteLogic>();
        readonly IGatewayLogicFactory _gatewayLogicFactory;
        readonly int _logoutTimeout;
        public LogicStatus Status { get; private set; }

        /// <summary>
        /// ToList takes a snapshot, so later adds or removals in SynchronizeSites don't change a
        /// sequence already returned.
        /// </summary>
        public IEnumerable<IClientAppSourceProvider> ClientAppSourceProviders => _siteLogics.Values.Select(logic => logic.ClientAppSource).ToList();

        public SitesLogic(IGatewayLogicFactory gatewayLogicFactory, int logoutTimeout) {
            _gatewayLogicFactory = gatewayLogicFactory;
            _logoutTimeout = logoutTimeout;
        }

        public List<Site> GetSites(bool vpnConnected) {
            return _siteLogics?.Select((pair, i) => new Site(pair.Value.SiteId) {
                Connected = vpnConnected && pair.Value?.Status == LogicStatus.Idle,
                ConnectedGateway = pair.Value.ConnectedGateWay
            }).ToList();
        }

        public void Dispose()
        {
            Log.Debug($"Dispose all {_siteLogics.Count} siteLogics");
            // Tasks are created unstarted; StartAndWaitForTasks starts them all before waiting.
            var disposeTasks = _siteLogics.Select(siteLogic => new Task(() => { siteLogic.Value.Dispose(); })).ToList();
            StartAndWaitForTasks(disposeTasks, _logoutTimeout);
        }

        public void SynchronizeSites(Types.Sites sites, Time currentTime)
        {
            Status = LogicStatus.Working;
            var siteIds = sites.Statuses.Keys.ToList();

            // Example: with logics for a and b and incoming keys b and c, a is disposed and
            // removed, c is added, then b and c get their statuses.
            var deletedSiteIds = FindDeletedSiteLogics(siteIds);
            foreach(var siteId in deletedSiteIds)
            {
                if(_siteLogics.ContainsKey(siteId))
                {
                    Log.Debug($"Remove sitelogic with id '{siteId}'");
                    _siteLogics[siteId].Dispose();
                    _siteLogics.Remove(siteId);
                }
            }

            var newSiteIds = FindNewSites(siteIds);
            foreach (var siteId in newSiteIds) {
                Log.Debug($"Add sitelogic with id '{siteId}'");
                _siteLogics[siteId] = new SiteLogic(siteId, _gatewayLogicFactory);
            }

            ProcessSites(currentTime, sites.Statuses);
            // If any logic is still Working, Status stays Working from the first line; with no
            // sites All is true and Status becomes Idle.
            if (AreAllSiteLogicsIdle()) Status = LogicStatus.Idle;
        }

        void ProcessSites(Time currentTime, IReadOnlyDictionary<string, SiteStatus> siteStatuses) {
            var processTasks = new List<Task>();

            foreach (var pair in _siteLogics) {
                var siteLogic = pair.Value;
                var siteId = siteLogic.SiteId;
                // Every key of _siteLogics is in siteStatuses here, because removals and additions
                // ran first. The status is set even for disconnected sites so that their Status
                // reads the new state.
                siteLogic.SiteStatus = siteStatuses[siteId];
                if(siteStatuses[siteId].SiteState == SiteState.Disconnected) continue;

                var task = new Task(() => siteLogic.Process(currentTime));
                processTasks.Add(task);
            }

            StartAndWaitForTasks(processTasks);
        }

        /// <summary>
        /// A timeout of -1 waits without limit; with a positive value WaitAll returns after that
        /// many milliseconds while unfinished tasks keep running. Only the first inner exception of
        /// a failure is logged, and nothing is rethrown.
        /// </summary>
        private static void StartAndWaitForTasks(List<Task> tasks, int timeout = -1) {
            foreach (var task in tasks) {
                task.Start();
            }
            try {
                Task.WaitAll(tasks.ToArray(), timeout);
            }
            catch (AggregateException e) {
                Log.Error(
                    $"[StartAndWaitForTasks: AggregateException of type '{e.InnerException?.GetType()}' with message '{e.InnerException?.Message}' and stacktrace '{e.InnerException?.StackTrace}']");
            }
        }

        bool AreAllSiteLogicsIdle() {
            return _siteLogics.Values.All(siteLogic => siteLogic.Status == LogicStatus.Idle);
        }

        List<string> FindNewSites(IList<string> siteIds) {
            if (siteIds == null) return new List<string>();
            return siteIds.Where(siteId => !_siteLogics.ContainsKey(siteId)).ToList();
        }

        List<string> FindDeletedSiteLogics(IList<string> siteIds) {
            if (siteIds == null) return new List<string>();
            return _siteLogics.Select(sitePair => sitePair.Value.SiteId).Where(siteId => !siteIds.Contains(siteId)).ToList();
        }
    }
}
