/*
 * Lets Json.NET read an IdentityProvider by checking its "type" field and deserializing into the
 * matching subclass. Writing is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Client.Logic.IdentityProviders
{
    public class IdentityProviderConverter : JsonConverter
    {
        public override bool CanRead => true;

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IdentityProvider);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);

            // Matching is exact and case-sensitive, unlike CreateDefaultProviderFromType, which
            // lowercases. The accepted values are the strings each subclass returns from Type.
            switch (jObject["type"].Value<string>())
            {
                case "CredentialProvider":
                    return jObject.ToObject<CredentialProvider>(serializer);
                case "CertificateProvider":
                    return jObject.ToObject<CertificateProvider>(serializer);
                case "SamlProvider":
                    return jObject.ToObject<SamlProvider>(serializer);
            }
            // Any other type value stops reading with a NotSupportedException that names the
            // value.
            throw new NotSupportedException($"Identity provider type '{jObject["type"].Value<string>()}' is not supported.");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // CanWrite is false, so Json.NET does not use this converter for writing.
            throw new NotSupportedException();
        }
    }
}
