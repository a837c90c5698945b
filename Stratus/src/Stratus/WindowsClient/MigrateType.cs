namespace Stratus.WindowsClient
{
    /// <summary>
    /// Tells which migration stage runs; the client passes Application.
    /// </summary>
    public enum MigrateType
    {
        /// <summary>
        /// The Migration on EvsaTix.exe level (proxy/client).
        /// </summary>
        Application,
        /// <summary>
        /// Migrations on system side: driver/helper.
        /// </summary>
        System
    }
}
