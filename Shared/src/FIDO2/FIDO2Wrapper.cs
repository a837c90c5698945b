/*
 * Binds FIDO2 register and authenticate calls from the native shim library, and adds an async
 * contract and a set of error codes. Each native call takes a request string and returns a result
 * string, with the error reported through an out parameter. IFIDO2Communication offers the same
 * two operations as Tasks that yield a FIDO2Result.
 */
using System;
using System.Runtime.InteropServices;

namespace Shared.FIDO2
{
	public static class FIDO2Wrapper
	{
		/// <summary>
		/// This is the same library name OpenSslWrapper uses, so both classes bind one native
		/// module.
		/// </summary>
		private const string DLLNAME = "shim";

		[DllImport(DLLNAME)]
		public static extern string shim_fido2_register(string request, out FIDO2Error errorCode);

		[DllImport(DLLNAME)]
		public static extern string shim_fido2_authenticate(string request, out FIDO2Error errorCode);


	}

	public interface IFIDO2Communication
	{
		System.Threading.Tasks.Task<FIDO2Result> Register(string request);

		System.Threading.Tasks.Task<FIDO2Result> Authenticate(string request);
	}

	[Flags]
	public enum FIDO2ErrorCode
	{
        NO_ERROR = 0,
		FIDO_ERR_TX = -1,
		FIDO_ERR_RX = -2,
		/// <summary>
		/// Values here mix hex and decimal, and all share one numeric space: 34 is 0x22, 47 is
		/// 0x2F, 48 is 0x30 and 0x31 is 49. Check both forms before adding a new value.
		/// </summary>
		PIN_INVALID = 0x31,
		FIDO_ERR_INVALID_CREDENTIAL = 34,
		FIDO_ERR_NO_CREDENTIALS = 0x2e, // CTAP_STATUS_CODE_CTAP2_ERR_NO_CREDENTIALS
		FIDO_ERR_OPERATION_DENIED = 0x27, // CTAP_STATUS_CODE_CTAP2_ERR_OPERATION_DENIED
		FIDO_ERR_USER_ACTION_TIMEOUT = 47, // CTAP_STATUS_CODE_CTAP2_ERR_USER_ACTION_TIMEOUT	
		FIDO_ERR_NOT_ALLOWED = 48, // CTAP_STATUS_CODE_CTAP2_ERR_NOT_ALLOWED
		FIDO_ERR_PIN_REQUIRED = 0x36, // CTAP_STATUS_CODE_CTAP2_ERR_PIN_REQUIRED
		FIDO_ERR_ACTION_TIMEOUT = 0x3A  // CTAP_STATUS_CODE_CTAP2_ERR_ACTION_TIMEOUT
	}
}
