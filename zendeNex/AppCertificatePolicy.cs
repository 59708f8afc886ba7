using System.Net;

namespace zendeNex
{
	/// <summary>
	/// Summary description for AppCertificatePolicy.
	/// </summary>
	public class AppCertificatePolicy : System.Net.ICertificatePolicy
	{
		public enum CertificateProblem : long
		{
			CertEXPIRED						= 0x800B0101L,  // A certificate has expired or is not yet valid.
			CertVALIDITYPERIODNESTING		= 0x800B0102L,  // The validity periods of the certification chain do not nest correctly.
			CertROLE						= 0x800B0103L,  // A certificate is being used for a purpose other than the ones specified by its CA.
			CertPATHLENCONST				= 0x800B0104L,  // A CA's basic constraints do not allow a certificate path of this length.
			CertCRITICAL					= 0x800B0105L,  // A certificate contains an unknown extension that is marked 'critical.'
			CertPURPOSE						= 0x800B0106L,  // A certificate is being used for a purpose that its CA does not support.
			CertISSUERCHAINING				= 0x800B0107L,  // A parent of a given certificate did not issue that child certificate.
			CertMALFORMED					= 0x800B0108L,  // A certificate is missing or has an empty value for an important field.
			CertUNTRUSTEDROOT				= 0x800B0109L,  // A certificate chain to a root certificate does not end in that certificate.
			CertCHAINING					= 0x800B010AL,  // A certificate chain could not be built to a trusted root authority.
			CertREVOKED						= 0x800B010CL,  // A certificate is revoked by its certificate authority.
			CertUNTRUSTEDTESTROOT			= 0x800B010DL, // The certification chain terminates in a test (nonproduction) root certificate.
			CertREVOCATION_FAILURE			= 0x800B010EL, // 2148204814 : Revocation information could not be found for one or more of the certificates in the certificate chain.
			CertCN_NO_MATCH					= 0x800B010FL, // 2148204815 : No matches for the certificate name.
			CertWRONG_USAGE					= 0x800B0110L, // 2148204816 : The key cannot be used for a specific action.This return code indicates that the passed key either cannot or should not be used to verify the passed certificate chain.
			CertUNTRUSTEDCA					= 0x800B0112L  // A certificate was explicitly marked as untrusted by the end-user.
		}
		/// <summary>
		/// Every certificate problem is logged, but only problem 0 (no error) is accepted.
		/// </summary>
		public bool CheckValidationResult( ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate cert, WebRequest request, int problem )
		{
			// Casting through uint keeps the high-bit HRESULT codes positive, so they match the
			// long enum values. Codes not in the enum print as a number.
			CertificateProblem theProblem = (CertificateProblem)(uint)problem;

			AppGlobal.LogDebug("Certificate problem with the server: '" + theProblem.ToString() + "'");

			// Only accept certificates that pass the default validation
			return (problem == 0);
		}
	}
}
