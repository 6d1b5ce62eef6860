// Náhrada knihovny výrobce Telvovio.Security.Service, kterou engine používá: jen členy, které engine volá.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Telvovio.Security.Service
{
    #region GCrypSupport
    /// <summary>
    /// Sifrovani verejnym klicem certifikatu
    /// </summary>
    public class GCrypSupport
    {
        public enum CryptAlgorithmEnum
        {
            /// <summary>
            /// RSA, PKCS#1 v1.5
            /// </summary>
            Rsa204899 = 1
        }

        /// <summary>
        /// The settings object is not read.
        /// </summary>
        public GCrypSupport(object oSettings)
        {
        }

        /// <summary>
        /// Reports failure through the bool and Message instead of throwing; the out values are
        /// reset first, so a failure leaves Crypted null and CryptedSize 0.
        /// </summary>
        public bool Encrypt(byte[] Plain, GCertificate Cert, CryptAlgorithmEnum eAlg, out byte[] Crypted, out int CryptedSize, out string Message)
        {
            Crypted = null;
            CryptedSize = 0;
            Message = string.Empty;
            try
            {
                // GetRSAPublicKey returns null for a non-RSA key; the Encrypt call then throws,
                // and the catch turns that into false.
                using (RSA rsa = Cert.Certificate.GetRSAPublicKey())
                {
                    // PKCS#1 v1.5 padding limits the input to the key size in bytes minus 11, e.g.
                    // 245 bytes for a 2048-bit key; longer input throws and ends up in Message.
                    Crypted = rsa.Encrypt(Plain, RSAEncryptionPadding.Pkcs1);
                }
                CryptedSize = Crypted.Length;
                return true;
            }
            catch (Exception ex)
            {
                Message = "Chyba při šifrování : " + ex.Message;
                return false;
            }
        }
    }
    #endregion
}
