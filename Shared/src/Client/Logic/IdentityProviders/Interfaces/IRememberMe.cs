/*
 * Lets callers set a remember-me flag; it is write-only.
 */
namespace Shared.Client.Logic.IdentityProviders.Interfaces
{
    public interface IRememberMe
    {
        bool RememberMe { set; }
    }
}
