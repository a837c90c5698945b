/*
 * Subtype of ProviderNotSupportedException, so the catch in ServiceUiHandler handles it too.
 */
namespace Shared.Service.Exceptions
{
    public class OnboardingProviderNotSupportedException : ProviderNotSupportedException
    {
        public OnboardingProviderNotSupportedException(string message) : base(message) {}
    }
}
