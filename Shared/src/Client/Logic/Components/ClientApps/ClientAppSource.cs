/*
 * Holds one source's latest client app list and a dirty flag that the consumer clears when it
 * takes the list. Assigning ClientApps or changing IsOnline sets SourceChanged. ConsumeClientApps
 * resets the flag and returns the stored list itself. A poller can therefore skip any source that
 * has not changed since its last read.
 */
using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps
{
    public class ClientAppSource : IClientAppSourceProvider
    {
        public string Id { get; }
        public bool SourceChanged { get; private set; }

        private readonly object _sourceChangeLock = new object();
        private bool _isOnline;

        public bool IsOnline
        {
            get => _isOnline;
            set
            {
                if (_isOnline != value)
                {
                    SourceChanged = true;
                }
                _isOnline = value;
            }
        }


        private List<ClientApp> _clientApps;

        public List<ClientApp> ClientApps
        {
            set
            {
                // The lock keeps setting the flag and swapping the list together. Without it, a
                // concurrent ConsumeClientApps could clear the flag for a list it never returned.
                lock (_sourceChangeLock)
                {
                    SourceChanged = true;
                    _clientApps = value;
                }
            }
        }

        public ClientAppSource(string id)
        {
            Id = id;
            _clientApps = null;
        }
        
        public List<ClientApp> ConsumeClientApps()
        {
            lock (_sourceChangeLock)
            {
                SourceChanged = false;
                return _clientApps;
            }
        }

        public void Clear()
        {
            _clientApps?.Clear();
        }
    }
}
