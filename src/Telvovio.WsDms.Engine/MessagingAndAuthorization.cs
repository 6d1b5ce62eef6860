/*
 * Sends event messages to configured consumers and checks login material for the engine. GMsgQueue
 * reads the messaging switch and consumer list from a GCurrentConfig built by Create, then hands
 * the event to GMessaging once per consumer. GAuthProvider verifies either a Base64 signed
 * envelope or a client SSL certificate. Each step runs only while the earlier ones succeeded, and
 * a failure records its message in ErrorString. Certificates are validated through the PKI at the
 * current time with the caller's revocation flag and mode.
 */
using System;
using Telvovio.WsDms.Common;

namespace Telvovio.WsDms.Engine
{
    #region Messaging
    // messaging
    public class GMsgQueue
    {
        /// <summary>
        /// Does nothing unless messaging is on and the consumer list is non-blank. The list is
        /// split on semicolons without trimming entries, so "a; b;" calls WriteMsg with "a", " b"
        /// and an empty string, in that order. Every call gets the same event and parameters.
        /// </summary>
        public static void Send(GCurrentConfig CurrentConfig, string MsgEvent, params GMessageParam[] msgPrms)
        {
            if (CurrentConfig.MainMessagingEnabled)
            {
                string sqq = CurrentConfig.MainMessagesComsumers.Trim();
                if (sqq.Length > 0)
                {
                    string[] pp = sqq.Split(';');
                    if (pp != null)
                    {
                        foreach (string sItem in pp)
                        {
                            GMessaging.WriteMsg(sItem, MsgEvent, msgPrms);
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region Authorization helper
    public class GAuthProvider
    {
        /// <summary>
        /// Returns true only when the data is non-empty Base64, the decoded envelope verifies, it
        /// carries at least one certificate and every certificate is valid. On success maincert is
        /// the first certificate and VerifiedData is the signed content decoded as UTF-8. On
        /// failure both keep the empty values set at the start.
        /// </summary>
        public bool Verifi(
            string LoginData, System.Security.Cryptography.X509Certificates.X509RevocationFlag RevocationFlag,
            System.Security.Cryptography.X509Certificates.X509RevocationMode RevocationMode,
            out string VerifiedData, out Telvovio.Security.Service.GCertificate maincert, out string ErrorString)
        {
            // All out parameters get their defaults first, so every return path leaves them
            // assigned.
            VerifiedData = string.Empty;
            maincert = null;
            ErrorString = string.Empty;
            bool bRet = true;
            byte[] bcs = null;
            byte[] verifiedcs = null;
            Telvovio.Security.Service.GCertificate[] certs = null;
            Telvovio.Security.Service.GTimeStampInfo[] arTs = null;

            if (bRet)
            {
                bRet = LoginData != null;
                if (!bRet) ErrorString = "Vstupní data mají hodnotu null.";

            }
            if (bRet)
            {
                bRet = LoginData.Length > 0;
                if (!bRet) ErrorString = "Vstupní data mají nulovou délku.";
            }
            if (bRet)
            {
                try
                {
                    // Malformed input, such as illegal characters or a bad length, makes the
                    // decoder throw. The catch turns that exception into an error message instead
                    // of letting it escape.
                    bcs = Convert.FromBase64String(LoginData);
                }
                catch (Exception ex)
                {
                    bRet = false;
                    ErrorString = "Chyba při dekódování z Base64 " + ex.Message;
                }
            }
            Telvovio.Security.Service.GSecServiceCommon.HashAlgEnum teHashAlg = Telvovio.Security.Service.GSecServiceCommon.HashAlgEnum.HAH_NOT_SET;
            DateTime tdDatumPodpisu;
            int iError;

            if (bRet)
            {
                Telvovio.Security.Service.GSignature gs = new Telvovio.Security.Service.GSignature();
                // The verifier's numeric error code is put into the message in brackets, so
                // failures can be told apart by code.
                bRet = gs.Verify(bcs, null, true, out verifiedcs, out certs, out arTs, out teHashAlg, out tdDatumPodpisu, out iError);
                if (!bRet) ErrorString = "Nepodařilo se ověřit podepsanou obálku. [" + iError.ToString() + "]";
            }
            if (bRet)
            {
                bRet = certs != null && certs.Length > 0;
                if (!bRet) ErrorString = "Nepodařilo se přečíst certifikáty z obálky.";
            }
            if (bRet)
            {
                Telvovio.Security.Service.GCertificateValidator cv = new Telvovio.Security.Service.GCertificateValidator();
                Telvovio.Security.Service.GVerifyCertConfig gvr = new Telvovio.Security.Service.GVerifyCertConfig();
                gvr.SetDotNet(RevocationFlag, RevocationMode);
                // The loop does not stop at the first invalid certificate. With several invalid
                // ones, bRet stays false and ErrorString describes the last one checked.
                foreach (Telvovio.Security.Service.GCertificate cert in certs)
                {
                    Telvovio.Security.Service.GVerifyCertResult res = cv.VerifyByPKI(new Telvovio.Security.Service.GCertificateInfoDTO(cert), DateTime.Now, gvr);
                    if (res.Validity != Telvovio.Security.Service.GCertificateValidity.Valid)
                    {
                        bRet = false;
                        ErrorString = "Nepodařilo se ověřit certifikát [ " +
                                cert.Subject + " ]\r\n" +
                                (res.InvalidityReason == null ? " ? " : res.InvalidityReason.ToString()) + "-" +
                                res.ReasonText;
                    }
                }
            }
            if (bRet)
            {
                maincert = certs[0];
                VerifiedData = System.Text.Encoding.UTF8.GetString(verifiedcs);
            }
            return bRet;
        }
        /// <summary>
        /// Applies the same PKI validation as Verifi to a single certificate. maincert is created
        /// before validation, so it is returned even when the check fails or reading the raw data
        /// throws.
        /// </summary>
        public bool VerifiSSLCert(System.Web.HttpClientCertificate certificate,
            System.Security.Cryptography.X509Certificates.X509RevocationFlag RevocationFlag,
            System.Security.Cryptography.X509Certificates.X509RevocationMode RevocationMode,
            out Telvovio.Security.Service.GCertificate maincert, out string ErrorString)
        {
            maincert = null;
            ErrorString = string.Empty;
            bool bRet = true;
            maincert = null;
            if (bRet)
            {
                bRet = certificate != null;
                if (!bRet) ErrorString = "Certifikát má hodnotu null.";
            }
            if (bRet)
            {
                try
                {
                    maincert = new Telvovio.Security.Service.GCertificate();
                    // The raw bytes come from the current HTTP request's client certificate. With
                    // no current HTTP context this access throws, and the catch below reports it.
                    maincert.RawData = System.Web.HttpContext.Current.Request.ClientCertificate.Certificate;
                }
                catch(Exception ex)
                {
                    bRet = false;
                    ErrorString = "Chyba při čtení certifikátu (ex=" + ex.Message + ").";
                }
            }
            if (bRet)
            {
                Telvovio.Security.Service.GCertificateValidator cv = new Telvovio.Security.Service.GCertificateValidator();
                Telvovio.Security.Service.GVerifyCertConfig gvr = new Telvovio.Security.Service.GVerifyCertConfig();
                gvr.SetDotNet(RevocationFlag, RevocationMode);
                Telvovio.Security.Service.GVerifyCertResult res = cv.VerifyByPKI(new Telvovio.Security.Service.GCertificateInfoDTO(maincert), DateTime.Now, gvr);
                if (res.Validity != Telvovio.Security.Service.GCertificateValidity.Valid)
                {
                    bRet = false;
                    ErrorString = "Nepodařilo se ověřit certifikát [ " +
                            maincert.Subject + " ]\r\n" +
                            (res.InvalidityReason == null ? " ? " : res.InvalidityReason.ToString()) + "-" +
                            res.ReasonText;
                }
            }
            return bRet;
        }
    }
    #endregion
}
