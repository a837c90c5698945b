using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Shared.Openssl;
using Shared.Openssl.Exceptions;
using Tests.Support;
using Xunit;

namespace Tests.Openssl
{
    public class ShimTests
    {
        private static readonly TestPki Pki = new TestPki();

        [Fact]
        public void ConnectsToAServerTheGivenCaSignedAndExchangesData()
        {
            var port = Pki.StartEchoServer();
            using (var socket = new OpenSslSocket(new Uri($"https://localhost:{port}"), Pki.CaPem, null, 30, "test"))
            {
                socket.Connect("127.0.0.1");
                socket.Send(Encoding.UTF8.GetBytes("over tls"));

                Assert.Equal("over tls", Encoding.UTF8.GetString(socket.Read()));
            }
        }

        [Fact]
        public void ServerFromAnotherCaOrForAnotherNameIsRefused()
        {
            var otherCa = new TestPki("Other CA");
            var port = Pki.StartEchoServer();
            using (var socket = new OpenSslSocket(new Uri($"https://localhost:{port}"), otherCa.CaPem, null, 5, "test"))
            {
                Assert.Throws<CertificateInvalidException>(() => socket.Connect("127.0.0.1"));
            }

            port = Pki.StartEchoServer();
            using (var socket = new OpenSslSocket(new Uri($"https://controller.test:{port}"), Pki.CaPem, null, 5, "test"))
            {
                Assert.Throws<CertificateHostnameNotMatchedException>(() => socket.Connect("127.0.0.1"));
            }
        }

        [Fact]
        public void KeyPairAndPkcs12FromTheShimAreReadByDotNet()
        {
            var keys = OpenSslWrapper.shim_rsa_keygen(2048).Split(',');
            Assert.Contains("PRIVATE KEY", keys[0]);
            Assert.Contains("PUBLIC KEY", keys[1]);
            File.WriteAllText(Path.Combine(Pki.Folder, "client.key"), keys[0]);
            var certificatePem = Pki.OpenSsl("req -new -x509 -key client.key -days 5 -subj /CN=client");

            var p12 = OpenSslWrapper.shim_pkcs12_create(certificatePem, keys[0]);
            var certificate = new X509Certificate2(Convert.FromBase64String(p12), "");

            Assert.True(certificate.HasPrivateKey);
            Assert.Equal("CN=client", certificate.Subject);
        }

        [Fact]
        public void CertificateInformationMatchesDotNetAndPackingRoundTrips()
        {
            var pem = Pki.CaPem;
            var der = Convert.FromBase64String(string.Concat(pem.Split('\n').Where(line => !line.StartsWith("-----"))));
            string Hex(byte[] hash) => BitConverter.ToString(hash).Replace("-", "");

            Assert.Equal(Hex(SHA256.Create().ComputeHash(der)), OpenSslWrapper.shim_get_certificate_info(pem, 3));
            Assert.Equal(Hex(SHA1.Create().ComputeHash(der)), OpenSslWrapper.shim_get_certificate_info(pem, 2));
            Assert.Equal("CN=Test CA", OpenSslWrapper.shim_get_certificate_info(pem, 0));

            var text = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("{\"jsonrpc\":\"2.0\"}", 20)));
            var packed = new byte[text.Length + 10];
            var packedLength = OpenSslWrapper.shim_pack(2, text, text.Length, packed, 10, text.Length);
            Assert.InRange(packedLength, 1, text.Length - 1);
            var unpacked = new byte[text.Length * 2];
            var unpackedLength = OpenSslWrapper.shim_unpack(2, packed, 10, packedLength, unpacked, unpacked.Length);
            Assert.Equal(text, unpacked.Take(unpackedLength).ToArray());
        }
    }
}
