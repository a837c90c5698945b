/*
 * Answers JSON-RPC calls: update hands its path to the shared Installer and replies with
 * RunFromPath's result, so false means the request was refused; on_error reports are ignored.
 */
using Shared.Communication.JsonRpc.Interfaces;

namespace Windows.Updater.Service
{
    public class ClientJsonRpcService : IJsonRpcService
    {
        private readonly Installer _installer;
        
        public ClientJsonRpcService(Installer installer)
        {
            _installer = installer;
        }
        public void on_error(long code, string message)
        {
        }
        
        public bool update(string path)
        {
            return _installer.RunFromPath(path);
        }
    }
}
