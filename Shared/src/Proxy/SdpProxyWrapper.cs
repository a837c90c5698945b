/*
 * P/Invoke bindings to the native sdp_proxy library. sdp_proxy_new returns an opaque handle, and
 * every other call here takes it as p. Those calls set the log, error and PAC callbacks, listen
 * hosts and port ranges, gateways with their routes, excluded routes, DNS servers, search domains,
 * the default proxy and the PAC script. sdp_proxy_run then starts the proxy, and sdp_proxy_stop,
 * sdp_proxy_reset and sdp_proxy_free act on the same handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Shared.Proxy
{
	public static class SdpProxyWrapper
	{
		private const string DLLNAME = "sdp_proxy";

		[DllImport(DLLNAME)]
		public static extern IntPtr sdp_proxy_new();

		/// <summary>
		/// Native code calls these callback delegates through function pointers. Each instance
		/// passed to a setter or to sdp_proxy_add_gateway must stay referenced on the managed side
		/// for as long as the handle can call it, or the pointer dangles after garbage collection.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void ProxyLogCallback(string message, Int32 level);

		[DllImport(DLLNAME)]
		public static extern Int64 sdp_proxy_set_logcallback(IntPtr p, [MarshalAs(UnmanagedType.FunctionPtr)] ProxyLogCallback logCallback, Int32 logLevel);


		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void ProxyErrorCallback(string message, IntPtr param);

		[DllImport(DLLNAME)]
		public static extern Int64 sdp_proxy_set_errorcallback(IntPtr p, [MarshalAs(UnmanagedType.FunctionPtr)] ProxyErrorCallback errorCallback, IntPtr errparam);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void ProxyPacCallback(string pacurl);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_set_paccallback(IntPtr p, [MarshalAs(UnmanagedType.FunctionPtr)] ProxyPacCallback pacCallback);

		/// <summary>
		/// port and num describe a range of listen ports. num is an sbyte, so its largest value is
		/// 127, and the same holds for the PAC port range.
		/// </summary>
		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_set_listen_port_range(IntPtr p, UInt16 port, sbyte num);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_set_pac_listen_port_range(IntPtr p, UInt16 port, sbyte num);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_set_listen_host(IntPtr p, string host);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_set_pac_listen_host(IntPtr p, string host);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void VpnCtrlCallback(Int64 id, IntPtr buf, Int32 len, IntPtr param);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void VpnCloseCallback(Int64 id, IntPtr param);

		/// <summary>
		/// Returns a gateway id, which sdp_proxy_del_gateway and the route calls take as gwId. Both
		/// callbacks are delegates that must stay referenced while the gateway exists.
		/// </summary>
		[DllImport(DLLNAME)]
		public static extern Int64 sdp_proxy_add_gateway(IntPtr p, string name, string ipv4, string ipv6, IntPtr connectionHandler, [MarshalAs(UnmanagedType.FunctionPtr)] VpnCtrlCallback vpnCtrlCallback, IntPtr ctrlparam, [MarshalAs(UnmanagedType.FunctionPtr)] VpnCloseCallback vpnCloseCallback, IntPtr closeparam);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_del_gateway(IntPtr p, Int64 gwId);

		/// <summary>
		/// Each call adds a single ip and cidr pair, given as strings, and binds it to one gateway
		/// through gwId. sdp_proxy_del_route and sdp_proxy_add_excluded_route take the same triple.
		/// </summary>
		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_add_route(IntPtr p, string ip, string cidr, Int64 gwId);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_del_route(IntPtr p, string ip, string cidr, Int64 gwId);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_add_dns_server(IntPtr p, string dns);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_add_excluded_route(IntPtr p, string ip, string cidr, Int64 gwId);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_add_dns_search_domain(IntPtr p, string search);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_setup_dns_rewriter(IntPtr p, string dnsServers, string dnsSearchDomains);
		
		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_set_default_proxy(IntPtr p, string defaultProxy);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_set_current_pac_script(IntPtr p, string pacScript);

		/// <summary>
		/// Returns an Int32 status from the native run on the configured handle.
		/// </summary>
		[DllImport(DLLNAME)]
		public static extern Int32 sdp_proxy_run(IntPtr p);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_stop(IntPtr p);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_free(IntPtr p);

		[DllImport(DLLNAME)]
		public static extern void sdp_proxy_reset(IntPtr p);
	}
}
