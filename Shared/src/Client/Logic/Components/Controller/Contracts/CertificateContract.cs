/*
 * Describes a certificate as the controller sends it. Every field except Version is a plain
 * string: validity dates, serial, issuer, subject and key stay unparsed, and the certificate is
 * given both in its own field and as PEM.
 */
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class CertificateContract
    {
        [DataMember(Name = "version")]
        public int Version { get; set; }
        [DataMember(Name = "serial")]
        public string Serial { get; set; }
        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }
        [DataMember(Name = "validFrom")]
        public string ValidFrom { get; set; }
        [DataMember(Name = "validTo")]
        public string ValidTo { get; set; }
        [DataMember(Name = "subject")]
        public string Subject { get; set; }
        [DataMember(Name = "subjectPublicKey")]
        public string SubjectPublicKey { get; set; }
        [DataMember(Name = "certificate")]
        public string Certificate { get; set; }
        [DataMember(Name = "certificatePem")]
        public string CertificatePem { get; set; }

        /// <summary>
        /// Writes every member, including the full Certificate and CertificatePem text, so the log
        /// line grows with the certificate size.
        /// </summary>
        public override string ToString()=>
            $"{nameof(Version)}: {Version}, {nameof(Serial)}: {Serial}, {nameof(Issuer)}: {Issuer}, " +
            $"{nameof(ValidFrom)}: {ValidFrom}, {nameof(ValidTo)}: {ValidTo}, {nameof(Subject)}: {Subject}, " +
            $"{nameof(SubjectPublicKey)}: {SubjectPublicKey}, {nameof(Certificate)}: {Certificate}, {nameof(CertificatePem)}: {CertificatePem}";
    }
}
