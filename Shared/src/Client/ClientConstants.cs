/*
 * Constants shared by client code; const values are copied into the assemblies that reference
 * them, so those assemblies must be rebuilt after a change.
 */
namespace Shared.Client
{
    public static class ClientConstants
    {
        public const string ProductName = "EvsaTix SDP";
        public const string HelpUrl = "https://sdphelp.evsatix.example/userguide/v5.1/";
        public const string SiteConfigStaticId = "staticid";
        public const int LeftSpaLength = 4;
        public const string SpaPlaceHolder = "...";
    }
}
