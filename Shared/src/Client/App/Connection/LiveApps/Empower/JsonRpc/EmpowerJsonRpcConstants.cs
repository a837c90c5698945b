namespace Shared.Client.App.Connection.LiveApps.Empower.JsonRpc
{
    public static class EmpowerJsonRpcConstants
    {
        /// <summary>
        /// The time in milliseconds that the live app is going to wait for the UI to respond a JsonRpc call.
        /// If the UI does not respond during that time the JsonRpc call is going to fail.
        /// </summary>
        public const int JsonRpcTimeout = 30000;

        /// <summary>
        /// Timeout to wait for UserActionResponses.
        /// </summary>
        public const int WaitActionTimeout = 10000;
    }
}
