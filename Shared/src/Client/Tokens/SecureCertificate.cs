using System;
using System.Runtime.Serialization;
using System.Text;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// A user certificate kept by the platform (certificate store, smart card). The private key
    /// never leaves the platform: signing and reading the certificate go through Platform.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SecureCertificate
    {
        /// <summary>
        /// The platform's signing back end; without one, certificate login is not supported.
        /// </summary>
        public static ISignableSecureCertificate Platform { get; set; }

        /// <summary>The certificate's thumbprint.</summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }

        [DataMember(Name = "subjectAlternativeName")]
        public string SubjectAlternativeName { get; set; }

        [DataMember(Name = "requiresPin")]
        public bool RequiresPin { get; set; }

        /// <summary>
        /// The time the login proof signs, in UTC.
        /// </summary>
        public byte[] GetUtcTime()
        {
            return Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
        }

        public byte[] SignData(byte[] data)
        {
            var signature = Signer.SignSecureCertificateData(this, data, out var requiresPin);
            RequiresPin = requiresPin;
            return signature;
        }

        public byte[] FetchDer()
        {
            return Signer.FetchSecureCertificateDer(this);
        }

        private static ISignableSecureCertificate Signer => Platform ?? throw new NotImplementedException("No certificate platform.");

        public override string ToString() => $"{Name} ({Id}) issued by {Issuer}";
    }
}
