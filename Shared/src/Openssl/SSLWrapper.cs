/*
 * P/Invoke bindings to the native shim library for TLS or DTLS sessions, PKCS#12 and RSA key
 * creation, certificate queries, packet compression, logging, the calls named mum and DNS
 * rewriting. It also holds the error codes reported on connect. shim_connect returns an opaque
 * IntPtr handle that the read, write, packet and protocol-version calls take, and shim_disconnect
 * takes that same handle to end the session. Connect failures come back through the out
 * OpenSslError parameter.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;

namespace Shared.Openssl
{
	public static class OpenSslWrapper
	{
		private const string DLLNAME = "shim";

		/// <summary>
		/// Info and Debug are aliases of Level1 and Level2. Passing the named members to
		/// set_log_callback therefore sends only -1, 1 or 2.
		/// </summary>
		public enum ShimLogLevel
		{
			NoLog = -1,
			Level1 = 1,
			Level2 = 2,
			Info = Level1,
			Debug = Level2
		}

		[DllImport(DLLNAME)]
		public static extern IntPtr shim_connect(string hostname, string ip, int port, int timeout, bool tunnel, bool dtls, string clientP12, string caCertificate, string spaMode, string spaName, string spaKey, string clientVersion, out OpenSslError errorCode);

		[DllImport(DLLNAME)]
		public static extern void shim_disconnect(IntPtr b);

		[DllImport(DLLNAME)]
		public static extern int shim_fd_read(int fd, byte[] buf, int len, int timeout);

		/// <summary>
		/// len must not exceed buf.Length, because the native side receives only a pointer to the
		/// array and cannot see its bounds. The same holds for shim_write, shim_fd_read and
		/// shim_read_packet.
		/// </summary>
		[DllImport(DLLNAME)]
		public static extern int shim_read(IntPtr b, byte[] buf, int len, int timeout);

		[DllImport(DLLNAME)]
		public static extern int shim_write(IntPtr b, byte[] buf, int len, int timeout = 0);

		[DllImport(DLLNAME)]
		public static extern string shim_pkcs12_create(string clientCertificate, string clientPrivateKey);

		[DllImport(DLLNAME)]
		public static extern string shim_rsa_keygen(int keySize);

		[DllImport(DLLNAME)]
		public static extern string shim_get_certificate_info(string certificate, int infotype);

		/// <summary>
		/// Native code calls back through this delegate, so the instance passed to set_log_callback
		/// must stay referenced on the managed side. If the garbage collector reclaims it, the
		/// native function pointer dangles.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void LogCallback(string output);

		[DllImport(DLLNAME)]
		public static extern void set_log_callback([MarshalAs(UnmanagedType.FunctionPtr)] LogCallback callbackPointer, ShimLogLevel logLevel);

		[DllImport(DLLNAME)]
		public static extern string shim_get_ssl_version();

		[DllImport(DLLNAME)]
		public static extern int shim_read_packet(IntPtr b, byte[] buf, int len, int timeout);
	
		/// <summary>
		/// inpos offsets into inbuf and inlen bounds the read, while outlen caps how much may be
		/// written to outbuf. shim_pack mirrors this with outpos on the output side.
		/// </summary>
		[DllImport(DLLNAME)]
		public static extern int shim_unpack(byte compressionAlgorithm, byte[] inbuf, int inpos, int inlen, byte[] outbuf, int outlen);

		[DllImport(DLLNAME)]
		public static extern int shim_pack(byte compressionAlgorithm, byte[] inbuf, int inlen, byte[] outbuf, int outpos, int outlen);

		[DllImport(DLLNAME)]
		public static extern void shim_log_device(string msg);

		[DllImport(DLLNAME)]
		public static extern int shim_get_protocol_version(IntPtr b);

		[DllImport(DLLNAME)]
		public static extern int shim_mum_enable();

		[DllImport(DLLNAME)]
		public static extern int shim_mum_add_mapping(string ip);
		
		[DllImport(DLLNAME)]
		public static extern int shim_mum_remove_mapping();

		/// <summary>
		/// Creates a native DNS rewrite context. Pass it to the request and reply calls, then
		/// release it with shim_dns_rewrite_destroy.
		/// </summary>
		[DllImport(DLLNAME)]
		public static extern IntPtr shim_dns_rewrite_create(string dns_servers, string search_domains);

		[DllImport(DLLNAME)]
		public static extern void shim_dns_rewrite_request(IntPtr ctx, byte[] pkt, int pktlen);

		[DllImport(DLLNAME)]
		public static extern void shim_dns_rewrite_reply(IntPtr ctx, byte[] pkt, int pktlen);

		[DllImport(DLLNAME)]
		public static extern void shim_dns_rewrite_destroy(IntPtr ctx);
	}

	[Flags]
	public enum SslErrorCode
	{
		NO_ERROR = 0,
		ERR_CONNECT_GENERIC_ERROR = 1,
		ERR_CONNECT_DECODE_ERROR = 2,
		ERR_CONNECT_SSL_ERROR = 3,
		ERR_CONNECT_CLIENT_CERT_ERROR = 4,
		ERR_CONNECT_CA_CERT_ERROR = 5,
		ERR_CONNECT_NAME_ERROR = 6,
		ERR_CONNECT_TIMEOUT_ERROR = 7,
		ERR_CONNECT_SPA_ERROR = 8,
		/// <summary>
		/// ERR_NONE shares value zero with NO_ERROR, so formatting the value may print either name.
		/// </summary>
		ERR_NONE = NO_ERROR,
		ERR_CONNECT_LOOKUP_FAILED = 9,
		ERR_CONNECT_CERT_VERIFY_FAILED = 10,
		VERIFY_ERROR = 11,
		AUTHENTICATION_FAILED = 12,
		AUTHENTICATION_REVOKED = 13
	}
}
