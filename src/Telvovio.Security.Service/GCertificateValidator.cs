// Náhrada knihovny výrobce Telvovio.Security.Service, kterou engine používá: jen členy, které engine volá.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Telvovio.Security.Service
{
    #region Overeni certifikatu
    public enum GCertificateValidity
    {
        Valid = 0,
        Invalid = 1
    }

    /// <summary>
    /// Nastaveni kontroly odvolani pro retezec certifikatu
    /// </summary>
    public class GVerifyCertConfig
    {
        /// <summary>
        /// By default revocation is not checked at all, so the flag has no effect until SetDotNet
        /// sets another mode.
        /// </summary>
        public X509RevocationFlag RevocationFlag = X509RevocationFlag.EndCertificateOnly;
        public X509RevocationMode RevocationMode = X509RevocationMode.NoCheck;

        public void SetDotNet(X509RevocationFlag eFlag, X509RevocationMode eMode)
        {
            RevocationFlag = eFlag;
            RevocationMode = eMode;
        }
    }

    public class GVerifyCertResult
    {
        /// <summary>
        /// Starts as Invalid, so a result becomes Valid only when the chain builds.
        /// </summary>
        public GCertificateValidity Validity = GCertificateValidity.Invalid;
        /// <summary>
        /// duvod neplatnosti, null kdyz je certifikat platny
        /// </summary>
        public X509ChainStatusFlags? InvalidityReason;
        public string ReasonText = string.Empty;
    }

    public class GCertificateValidator
    {
        /// <summary>
        /// Sestavi retezec certifikatu k danemu casu a overi ho
        /// </summary>
        public GVerifyCertResult VerifyByPKI(GCertificateInfoDTO oInfo, DateTime dVerifyAt, GVerifyCertConfig oConfig)
        {
            GVerifyCertResult res = new GVerifyCertResult();
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationFlag = oConfig.RevocationFlag;
            chain.ChainPolicy.RevocationMode = oConfig.RevocationMode;
            // Validity periods are checked at dVerifyAt instead of at the current time, so a
            // certificate that has since expired can still pass for an earlier moment.
            chain.ChainPolicy.VerificationTime = dVerifyAt;
            // Build runs on the inner X509Certificate2, so the wrapper must hold a certificate.
            if (chain.Build(oInfo.Certificate.Certificate))
            {
                res.Validity = GCertificateValidity.Valid;
            }
            else
            {
                // Starts from NoError (zero) and ORs in the status of every chain problem, so
                // several faults show up together, e.g. NotTimeValid | Revoked.
                X509ChainStatusFlags eFlags = X509ChainStatusFlags.NoError;
                foreach (X509ChainStatus st in chain.ChainStatus)
                {
                    eFlags |= st.Status;
                    res.ReasonText += st.StatusInformation.Trim() + " ";
                }
                res.InvalidityReason = eFlags;
                res.ReasonText = res.ReasonText.Trim();
            }
            return res;
        }
    }
    #endregion
}
