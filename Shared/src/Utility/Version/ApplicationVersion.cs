using System.Reflection;

namespace Shared.Utility.Version
{
    public class ApplicationVersion
    {
        public ApplicationVersion(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }

        /*
         * We need a property here to override the behaviour, otherwise we need to pull quite a few
         * dependencies to get .Version.dll to build.
         * The client has a custom version handler that can override what is actually returned (by using different
         * IAppVersionFetchers) so that it won't be dependent upon what is set in the assembly.
         */
        public static IAppVersionFetcher VersionFetcher { set; get; }

        public override string ToString()
        {
            return Name + " " + Version;
        }

        /// <summary>
        /// An installed VersionFetcher always wins. Without an entry assembly, a fixed fallback
        /// name and "0.0.0" are returned.
        /// </summary>
        public static ApplicationVersion Current()
        {
            if (VersionFetcher != null)
            {
                return VersionFetcher.Version();
            }

            var assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                return new ApplicationVersion("EvsaTix SDP Service", "0.0.0");
            }

            var name = assembly.FullName;
            var attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            // Null when the assembly has no informational version attribute.
            var version = attribute?.InformationalVersion;

            return new ApplicationVersion(name, version);
        }
    }
}
