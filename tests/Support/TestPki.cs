using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Tests.Support
{
    /// <summary>
    /// Certificates made for a test with the openssl command: a CA and a server certificate it
    /// signs for localhost and 127.0.0.1.
    /// </summary>
    public class TestPki
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "stratus-tests-" + Guid.NewGuid().ToString("N"));

        public TestPki(string caName = "Test CA")
        {
            Directory.CreateDirectory(Folder);
            OpenSsl($"req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 30 -subj \"/CN={caName}\" -addext basicConstraints=critical,CA:TRUE");
            OpenSsl("req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj /CN=localhost");
            File.WriteAllText(Path.Combine(Folder, "ext"), "subjectAltName=IP:127.0.0.1,DNS:localhost\n");
            OpenSsl("x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out server.pem -days 10 -extfile ext");
            OpenSsl("pkcs12 -export -in server.pem -inkey server.key -out server.p12 -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
        }

        public string CaPem => File.ReadAllText(Path.Combine(Folder, "ca.pem"));

        public X509Certificate2 ServerCertificate => new X509Certificate2(Path.Combine(Folder, "server.p12"), "");

        public string OpenSsl(string arguments)
        {
            return Run("openssl", arguments);
        }

        /// <summary>
        /// A copy of a program signed (Authenticode, with osslsigncode) by a certificate made for
        /// the signer's name.
        /// </summary>
        public string Sign(string programPath, string signer)
        {
            if (!File.Exists(Path.Combine(Folder, signer + ".pem")))
            {
                OpenSsl($"req -x509 -newkey rsa:2048 -nodes -keyout {signer}.key -out {signer}.pem -days 5 -subj /CN={signer}");
            }
            var signed = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".exe");
            Run("osslsigncode", $"sign -certs {signer}.pem -key {signer}.key -in \"{programPath}\" -out \"{signed}\"");
            return signed;
        }

        public string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                var errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{program} {arguments} failed: {errors}");
                }
                return output;
            }
        }

        /// <summary>
        /// An HTTPS server on 127.0.0.1 for one kept-alive connection: each request (head and
        /// body) goes to answer, whose text is sent back as the whole response.
        /// </summary>
        public int StartHttpsServer(Func<string, string, string> answer)
        {
            return StartTlsServer(tls =>
            {
                var reader = new StreamReader(tls, System.Text.Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var head = line + "\n";
                    var length = 0;
                    while ((line = reader.ReadLine()) != "")
                    {
                        head += line + "\n";
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            length = int.Parse(line.Substring(15).Trim());
                        }
                    }
                    var body = new char[length];
                    for (var read = 0; read < length;)
                    {
                        read += reader.Read(body, read, length - read);
                    }
                    var response = System.Text.Encoding.UTF8.GetBytes(answer(head, new string(body)));
                    tls.Write(response, 0, response.Length);
                }
            });
        }

        /// <summary>
        /// A TLS server on 127.0.0.1 that answers each connection by echoing what it reads.
        /// </summary>
        public int StartEchoServer()
        {
            return StartTlsServer(tls =>
            {
                var buffer = new byte[4096];
                int count;
                while ((count = tls.Read(buffer, 0, buffer.Length)) > 0)
                {
                    tls.Write(buffer, 0, count);
                }
            });
        }

        /// <summary>
        /// A TLS server on 127.0.0.1 with the server certificate, for one connection, which serve
        /// handles once the handshake is done; the result is its port.
        /// </summary>
        private int StartTlsServer(Action<SslStream> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var certificate = ServerCertificate;
            new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var tls = new SslStream(client.GetStream()))
                {
                    try
                    {
                        tls.AuthenticateAsServer(certificate);
                        serve(tls);
                    }
                    catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException)
                    {
                    }
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
    }
}
