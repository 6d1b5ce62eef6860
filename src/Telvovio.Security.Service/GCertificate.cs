// Náhrada knihovny výrobce Telvovio.Security.Service, kterou engine používá: jen členy, které engine volá.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Telvovio.Security.Service
{
    #region GCertificate
    /// <summary>
    /// Certifikat X.509 (DER)
    /// </summary>
    public class GCertificate
    {
        /// <summary>
        /// Null until set through the second constructor or RawData; Subject, SerialNumber and
        /// Thumbprint read it without a check, so one of these must be set first.
        /// </summary>
        private X509Certificate2 moCert;

        public GCertificate()
        {
        }

        public GCertificate(X509Certificate2 oCert)
        {
            moCert = oCert;
        }

        #region Public properties
        public byte[] RawData
        {
            get { return moCert == null ? null : moCert.RawData; }
            // Replaces the wrapped certificate with a new one parsed from the given bytes; the
            // getter returns null while none is set.
            set { moCert = new X509Certificate2(value); }
        }

        public string Subject
        {
            get { return moCert.Subject; }
        }

        public string SerialNumber
        {
            get { return moCert.SerialNumber; }
        }

        public string Thumbprint
        {
            get { return moCert.Thumbprint; }
        }

        /// <summary>
        /// Gives GCertificateValidator and GCrypSupport in this assembly direct access to the
        /// X509Certificate2 for chain building and RSA encryption.
        /// </summary>
        internal X509Certificate2 Certificate
        {
            get { return moCert; }
        }
        #endregion
    }

    public class GCertificateInfoDTO
    {
        public GCertificateInfoDTO(GCertificate oCert)
        {
            Certificate = oCert;
        }

        public GCertificate Certificate { get; private set; }
    }

    /// <summary>
    /// Casove razitko podpisu
    /// </summary>
    public class GTimeStampInfo
    {
    }

    public class GSecServiceCommon
    {
        public enum HashAlgEnum
        {
            /// <summary>
            /// Only member; GSignature.Verify always reports this value.
            /// </summary>
            HAH_NOT_SET = 0
        }
    }
    #endregion
}
