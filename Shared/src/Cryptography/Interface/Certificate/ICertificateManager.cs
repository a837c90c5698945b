/*
 * Splits certificate handling into read, store and remove roles keyed by a string alias, and
 * ICertificateManager joins all three with Wipe. Certificates travel as raw byte arrays, and P12
 * bundles carry a password: it encrypts the bundle on read and decrypts it on store.
 */
using System.Collections.Generic;

namespace Shared.Cryptography.Interface.Certificate
{
	public interface IReadCertificate
	{
		byte[] GetCertificate(string alias);

		byte[] GetP12(string alias, string encryptPassword);
		List<System.Security.Cryptography.X509Certificates.X509Certificate2> FindAuthenticationCertificates(bool useLocalComputer = false); // intentionally not using 'using'
	}

	public interface IStoreCertificate
	{
		void StoreCertificate(string alias, byte[] certificate);
		void StoreP12(string alias, byte[] p12, string decryptPassword);
		/// <summary>
		/// Unlike StoreP12, the caller passes no alias here and instead gets a string back.
		/// </summary>
		string StoreAuthenticationP12(byte[] p12, string decryptPassword);
	}

	public interface IRemoveCertificate
	{
		void RemoveCertificate(string alias);
	}

	public interface ICertificateManager : IReadCertificate, IStoreCertificate, IRemoveCertificate
	{
		void Wipe();
	}
}
