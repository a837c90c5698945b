namespace Stratus.WindowsClient.Plap.RpcService.Interfaces
{
    public interface IPlapSessionConsumer
    {
        /// <summary>
        /// Holds the user of the active PLAP session.
        /// </summary>
        string PlapUser { get; }
        bool UserPlapSessionIsActive { get; }
        void LoggedInPlapUser(string username, string domain);
        void LoggedOutPlapUser();
    }
}
