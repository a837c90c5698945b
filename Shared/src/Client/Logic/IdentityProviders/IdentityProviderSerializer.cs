using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Shared.Debug;

namespace Shared.Client.Logic.IdentityProviders
{
    public partial class IdentityProviderSerializer
    {
        /// <summary>
        /// Writes the object graph with BinaryFormatter, leaving out NonSerialized fields such as
        /// CredentialProvider's credentials. ToArray still returns the buffer after Close on a
        /// MemoryStream.
        /// </summary>
        public byte[] Serialize(IdentityProvider provider)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            binaryFormatter.Serialize(memoryStream, provider);
            memoryStream.Close();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Returns null for null input and on any failure, after logging a warning. The binder
        /// limits resolved types to this assembly plus the legacy names below.
        /// </summary>
        public IdentityProvider Deserialize(byte[] provider)
        {
            if (provider == null)
            {
                return null;
            }

            try
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                MemoryStream memoryStream = new MemoryStream(provider);
                binaryFormatter.Binder = new DeserializationBinder();
                IdentityProvider provider2 = (IdentityProvider)binaryFormatter.Deserialize(memoryStream);
                memoryStream.Close();
                return provider2;
            }
            catch (Exception e)
            {
                Log.Warn($"could not deserialize stored provider with exception '{e.Message}'");
                return null;
            }
        }

        /// <summary>
        /// This is a patch for the serializer, which was used in pre-GA versions of Shared. After
        /// the GA, we renamed the base namespace of Shared from "Shared.Client.Base" to merely
        /// "Shared.Client". This made it necessary to add a method that rebinds any type having
        /// the old naming, and resolving that type again based on the new naming. Prior to this
        /// method being added to the codebase, those deserialized versions of the identity provider
        /// would be null contents. 
        /// </summary>
        public static Type RebindType(string typeName)
        {
            switch (typeName)
            {
                // Backward Compatiblity
                case "Shared.Client.Base.Types.Tokens.CredentialProvider":
                    return typeof(CredentialProvider);
                case "Shared.Client.Base.Types.Tokens.SamlProvider":
                    return typeof(SamlProvider);
                case "Shared.Client.Base.Types.Tokens.IdentityProvider":
                    return typeof(IdentityProvider);
                case "Shared.Client.Base.Types.Tokens.ProviderType":
                    return typeof(ProviderType_BackwardCompatiblity);
                case "Shared.Client.Types.Provider.CredentialProvider":
                    return typeof(CredentialProvider);
                case "Shared.Client.Types.Provider.SamlProvider":
                    return typeof(SamlProvider);
                case "Shared.Client.Types.Provider.ProviderType":
                    return typeof(ProviderType_BackwardCompatiblity);
            }

            // Unmatched names resolve only against the executing assembly; an unknown name gives
            // null.
            return Assembly.GetExecutingAssembly().GetType(typeName);
        }

        private sealed class DeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The stored assembly name is ignored; only the type name is matched.
                Type type = RebindType(typeName);
                if (type == null)
                {
                    // Throwing here makes Deserialize log and return null instead of binding an
                    // unknown type.
                    throw new SerializationException($"Unexpected type '{typeName}' in stored provider.");
                }
                return type;
            }
        }
    }
}
