using System.Security.Principal;

namespace Stratus.WindowsClient.SystemInformation
{
    public static class WindowsPrincipalHelper
    {
        public static bool IsCurrentUserAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
