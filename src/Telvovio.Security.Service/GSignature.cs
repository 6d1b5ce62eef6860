// Náhrada knihovny výrobce Telvovio.Security.Service, kterou engine používá: jen členy, které engine volá.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Telvovio.Security.Service
{
    #region GSignature
    /// <summary>
    /// Overeni podepsane obalky CMS/PKCS#7
    /// </summary>
    public class GSignature
    {
        #region Konstanty
        /// <summary>
        /// Values of Error: 1 when the envelope cannot be decoded or has no signer, 2 when the
        /// signature check fails, and 0 on success.
        /// </summary>
        public const int C_ERR_DECODE = 1;
        public const int C_ERR_SIGNATURE = 2;
        #endregion

        /// <summary>
        /// Dekoduje obalku s pripojenym obsahem a overi podpis (engine predava DetachedContent null).
        /// Vraci obsah, certifikaty (podepisujici prvni) a cas podpisu z podepsanych atributu.
        /// </summary>
        public bool Verify(byte[] Signed, byte[] DetachedContent, bool VerifySignatureOnly, out byte[] Content, out GCertificate[] Certificates,
            out GTimeStampInfo[] TimeStamps, out GSecServiceCommon.HashAlgEnum HashAlg, out DateTime SigningTime, out int Error)
        {
            Content = null;
            Certificates = null;
            // TimeStamps is always an empty array and HashAlg always stays HAH_NOT_SET.
            TimeStamps = new GTimeStampInfo[0];
            HashAlg = GSecServiceCommon.HashAlgEnum.HAH_NOT_SET;
            SigningTime = DateTime.MinValue;
            Error = 0;
            bool bOK = true;
            SignedCms cms = new SignedCms();
            if (bOK)
            {
                try
                {
                    cms.Decode(Signed);
                    // An envelope that decodes but has no signer is reported as a decode error.
                    bOK = cms.SignerInfos.Count > 0;
                }
                catch (CryptographicException)
                {
                    bOK = false;
                }
                if (!bOK) Error = C_ERR_DECODE;
            }
            if (bOK)
            {
                try
                {
                    // With true, only the signature values are checked; with false, SignedCms also
                    // validates the signer certificates, and failure throws
                    // CryptographicException.
                    cms.CheckSignature(VerifySignatureOnly);
                }
                catch (CryptographicException)
                {
                    bOK = false;
                    Error = C_ERR_SIGNATURE;
                }
            }
            if (bOK)
            {
                // Only the first signer is read, even when the envelope has several.
                SignerInfo si = cms.SignerInfos[0];
                List<GCertificate> lCerts = new List<GCertificate>();
                lCerts.Add(new GCertificate(si.Certificate));
                foreach (X509Certificate2 oCert in cms.Certificates)
                {
                    // The signer certificate goes first, and the rest of the envelope's
                    // certificate bag follows; comparing thumbprints keeps the signer from
                    // appearing twice.
                    if (oCert.Thumbprint != si.Certificate.Thumbprint)
                    {
                        lCerts.Add(new GCertificate(oCert));
                    }
                }
                Certificates = lCerts.ToArray();
                foreach (CryptographicAttributeObject oAttr in si.SignedAttributes)
                {
                    foreach (AsnEncodedData oValue in oAttr.Values)
                    {
                        // SigningTime stays DateTime.MinValue when there is no signing-time
                        // attribute; if there are several, the last one read wins.
                        if (oValue is Pkcs9SigningTime)
                        {
                            SigningTime = ((Pkcs9SigningTime)oValue).SigningTime;
                        }
                    }
                }
                // The encapsulated content, returned only when both decoding and the signature
                // check succeed.
                Content = cms.ContentInfo.Content;
            }
            return bOK;
        }
    }
    #endregion
}
