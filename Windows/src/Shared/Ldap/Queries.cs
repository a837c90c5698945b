/*
 * Reports whether LDAP reaches a domain by opening a domain PrincipalContext and checking that it
 * names a connected server; errors give false instead of throwing.
 */
using System;
using System.DirectoryServices.AccountManagement;
using Shared.Debug;


namespace Windows.Shared.Ldap
{
    public static class Queries
    {
        public static bool IsConnected(string domain)
        {
            try
            {
                Log.Debug($"Query if LDAP is connected to domain '{domain}'");
                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    Log.Debug($"Connected to '{principalContext.ConnectedServer}'");

                    return !string.IsNullOrEmpty(principalContext.ConnectedServer);
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as an unreachable domain, are only logged; control then falls
                // through to false.
                Log.Warn($"Failed to check for connected server '{e.Message}'");
            }

            return false;
        }
    }
}
