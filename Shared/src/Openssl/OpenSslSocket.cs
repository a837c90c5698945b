/*
 * Implements ICommunication over a TLS connection held as a native handle from the OpenSslWrapper
 * shim. Connect picks the host or address to dial, decides which value goes to the shim as target
 * address and which as host name, and turns SPA on when a SpaConfig is given. It stores the
 * returned handle, and HandleException converts a zero handle into an exception mapped from the
 * error code. Send and Read need a live handle. A short write or a non-positive read disposes the
 * handle before throwing, so the caller has to call Connect again. Dispose runs under a lock and
 * does nothing once the handle is zero.
 */
using System;
using System.Net;
using System.Threading;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Spa;
using Shared.Debug;
using Shared.Openssl.Exceptions;

namespace Shared.Openssl
{
    /// <summary>
    /// Filled by shim_connect through its out parameter; only error_code is read.
    /// </summary>
    public struct OpenSslError
    {
        public SslErrorCode error_code { get; set; }
    }

    public class OpenSslSocket : ICommunication
    {
        private readonly Uri _url;
        private readonly string _validationCertificate;
        private readonly SpaConfig _spa;
        private readonly int _timeout;
        /// <summary>
        /// Native connection handle. IntPtr.Zero means never connected, failed or disposed, and
        /// Send, Read and Connect each check it first.
        /// </summary>
        private IntPtr _czHandle;
        private readonly string _debugName;

        public OpenSslSocket(Uri url, string validationCertificate,
            SpaConfig spa,
            int? timeout = null,
            string debugName = "")
        {
            _debugName = debugName;
            _url = url;
            _validationCertificate = validationCertificate;
            _spa = spa;
            // The default timeout is 10. It is passed unchanged to the shim's connect and write
            // calls, and Read adds extraTimeout to it.
            _timeout = timeout ?? 10;
        }

        public void Connect(string ipAddress = null)
        {
            // Connecting again on a live handle throws rather than replacing it; the caller must
            // Dispose first.
            if (_czHandle != IntPtr.Zero)
            {
                Log.Debug(DebugInformation() + " : Connect: Connecting on a already used czHandle");
                throw new InvalidOperationException("There is already existing handle.");
            }
            string target_address = "";
            string orig_hostname = _url.Host;
            // An explicit ipAddress takes priority. Otherwise the lookup result is used, and a
            // failed lookup or a null Host ends in DnsNotResolvedException.
            string hostname = ipAddress ?? Utility.Url.UrlLookup.Lookup(_url)?.Host;
            if (hostname == null)
            {
                throw new DnsNotResolvedException("Failed to resolve hostname.");
            }
            // fix IPv6 hostname format
            if (hostname.Contains(":"))
            {
                // IPv6 addresses get brackets, for example "::1" becomes "[::1]". Uri.Host returns
                // IPv6 in bracketed form, so the comparison with _url.Host below still matches.
                hostname = "[" + hostname + "]";
            }
            /**
             * If IP -> hostname then we have to supply the hostname to the shim to set the SNI (Server Name Indication)
             * for SSL. The target_address must always be an IP address.
             */
            // If not called with any ipAddress (default)
            // or called with the original hostname (for recursive connect from lookup at OpenVpnSetup),
            // don't set target_address
            if (hostname != _url.Host)
            {
                if (!_url.Host.Contains(":") && !IPAddress.TryParse(_url.Host, out _))
                {
                    target_address = _url.Host;
                }
                orig_hostname = hostname;
            }
            // Brackets are stripped again so the shim receives a bare address, for example "[::1]"
            // becomes "::1".
            orig_hostname = orig_hostname.Replace("[", "").Replace("]", "");
            Log.Info("Trying to connect '" + target_address + "/" + orig_hostname + "' with SPA key name '" + _spa?.Name + "'.");
            // SPA uses "udp-tcp" only when a SpaConfig is present. Without one, the key name and
            // key below are passed as null.
            string spaMethod = _spa == null ? "none" : "udp-tcp";

            // ReSharper disable once InvalidXmlDocComment
            _czHandle = OpenSslWrapper.shim_connect(
                target_address,      // target_address
                orig_hostname,       // hostname
                _url.Port,           // port
                _timeout,            // timeout
                false,               // block
                false,               // auth_failed
                null,                // proxy_url
                _validationCertificate, // cafile
                spaMethod,           // spa_method
                _spa?.Name,          // spa_pwd_name
                _spa?.Key,            // spa_pwd
                null,                // spa_nat_access_url
                out var error        //[out] On return, this contains details about the error, if any occurred.
            );

            // The handle is stored before the check, so a failed attempt leaves it at zero and
            // Connect may be tried again.
            HandleException(_czHandle, error);
        }

        /// <summary>
        /// A zero handle throws the exception mapped from error_code; any other handle is only
        /// logged as connected.
        /// </summary>
        private void HandleException(IntPtr handle, OpenSslError error)
        {
            if (handle == IntPtr.Zero)
            {
                Log.Debug(DebugInformation() + " : Connect: Connection failed");
                throw error.error_code.ToException();
            }

            Log.Debug(DebugInformation() + " : Connect: Connected " + _debugName);
        }

        public void Send(byte[] data)
        {
            if (_czHandle == IntPtr.Zero)
            {
                Log.Debug(DebugInformation() + " : Send: Tried to send on a closed socket");
                throw new OpenSslConnectException("Socket is not connected.");
            }

            // Dumping the payload is done only when dump logging is on, because it decodes the
            // whole buffer.
            if (Log.IsDumpEnabled)
            {
                string asString = BufferAsString(data);
                Log.Dump($"{DebugInformation()} : Send: octetCount {data.Length}, data: '{asString}'");
            }

            // The whole buffer goes out in one shim_write. Any count other than the full length,
            // whether short or negative, disposes the handle and throws.
            int octetsWritten = OpenSslWrapper.shim_write(_czHandle, data, data.Length, _timeout);
            if (octetsWritten != data.Length)
            {
                Dispose();
                Log.Debug($"{DebugInformation()} : Send: error octetswritten '{octetsWritten}' not equal to data.Length '{data.Length}'");
                throw new OpenSslConnectException("Connection lost.");
            }
        }

        /// <summary>
        /// Control characters other than \n and \r make the string non-printable; for example,
        /// "a\tb" returns false. An empty string returns true.
        /// </summary>
        private static bool IsPrintableString(string str)
        {
            foreach (char character in str)
            {
                if (Char.IsControl(character) && character != '\n' && character != '\r')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Used only for dump logging. Text that is not printable is logged as Base64 instead.
        /// </summary>
        private static string BufferAsString(byte[] receivedBuffer)
        {
            var str = System.Text.Encoding.UTF8.GetString(receivedBuffer, 0, receivedBuffer.Length);
            return IsPrintableString(str) ? str : Convert.ToBase64String(receivedBuffer);
        }

        public byte[] Read(int extraTimeout = 0)
        {
            if (_czHandle == IntPtr.Zero)
            {
                Log.Debug(DebugInformation() + " : Read: Tried to read on a closed socket.");
                throw new OpenSslConnectException("Socket is not connected.");
            }

            // One read returns at most 16 KiB, so HttpConnection keeps calling Read until the
            // response is complete.
            const int bufferSize = 16 * 1024; // 16 kB
            var receivedBuffer = new byte[bufferSize];
            int octetsRead = OpenSslWrapper.shim_read(_czHandle, receivedBuffer, receivedBuffer.Length, _timeout + extraTimeout);
            // A positive count is copied into an array of exactly that size. A zero or negative
            // count means failure and falls through to dispose.
            if (octetsRead > 0) {
                byte[] data = new byte[octetsRead];
                Array.Copy(receivedBuffer, data, octetsRead);

                if (Log.IsDumpEnabled)
                {
                    string asString = BufferAsString(data);
                    Log.Dump($"{DebugInformation()} : Read: octetCount {octetsRead}, data: '{asString}'");
                }

                return data;
            }

            Dispose(); // Can't recover. (socket() should be called again, for recovering)
            Log.Debug($"{DebugInformation()} : Read: Connection failed: octetsRead '{octetsRead}'. closing...");
            throw new OpenSslConnectException("Connection lost.");
        }

        /// <summary>
        /// Serializes Dispose calls so a handle is passed to shim_disconnect at most once, even
        /// when Send or Read dispose after a failure.
        /// </summary>
        private readonly object _disposeLock = new object();
        /// <summary>
        /// Builds a log prefix from the debug name, host and port, handle value and managed thread
        /// id.
        /// </summary>
        private string DebugInformation()
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;
            return $"{_debugName} {PrintAddress()} H{_czHandle} [[{threadId}]]";
        }

        public void Dispose()
        {
            lock (_disposeLock)
            {
                if (_czHandle != IntPtr.Zero)
                {
                    Log.Debug(DebugInformation() + " : Dispose " + _debugName);
                    OpenSslWrapper.shim_disconnect(_czHandle);
                    _czHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Returns " (host:port)", or an empty string when there is no URL.
        /// </summary>
        private string PrintAddress()
        {
            string url = "";
            if (_url != null)
            {
                url += " (" + _url.Host + ":" + _url.Port + ")";
            }
            return url;
        }
    }

    /// <summary>
    /// A lookup failure and a verification failure both become CertificateInvalidException with
    /// localized text. A name error becomes a host name mismatch, and any other code becomes
    /// OpenSslConnectException.
    /// </summary>
    internal static class SslErrorCodeExtension
    {
        public static Exception ToException(this SslErrorCode errorCode)
        {
            switch (errorCode)
            {
                case SslErrorCode.ERR_CONNECT_LOOKUP_FAILED:
                case SslErrorCode.ERR_CONNECT_CERT_VERIFY_FAILED:
                    return new CertificateInvalidException(I18NHelper.Localize("Exception.InvalidCert"));
                case SslErrorCode.ERR_CONNECT_NAME_ERROR:
                    return new CertificateHostnameNotMatchedException();
                default:
                    return new OpenSslConnectException(I18NHelper.Localize("Exception.ConnectionFail"));
            }
        }
    }
}
